/*
 * Maps three fixed-length binary record layouts onto typed fields, each as a header class and a
 * detail class: the E layout (192 bytes), the X layout (150 bytes) and the plain layout (53
 * bytes). Each object owns a byte buffer `iobuff` sized by `reclen`, and each get/set pair reads
 * or writes one value at a fixed offset in that buffer. String, float, short, int and date
 * conversions are delegated to MSUtility.MStools. None of these classes does any I/O: `iobuff` is
 * public so whole records can be copied in or out directly, and getters only reflect whatever
 * bytes are currently there.
 */
using System;

namespace MSFileLayout
{
	#region Public class: EMasterHeader
	public class EMasterHeader
	{
        /// <summary>
        /// Raw record bytes; every accessor indexes into this array, so its length must stay at
        /// least `reclen`.
        /// </summary>
        public byte[] iobuff;
        /// <summary>
        /// Record length in bytes, used only to size and clear `iobuff` in the constructor;
        /// changing it later does not resize the buffer.
        /// </summary>
        public byte reclen = 192;

        /// <summary>
        /// Builds a zeroed 192-byte header, sets the two single-byte counters at offsets 0 and 2 to
        /// zero, and fills the text field at offset 53 with a fixed notice.
        /// </summary>
        public EMasterHeader()
        {
            iobuff = new byte[reclen];

            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }

            setTRN(0);
            setHRU(0);
            setCopyright("Copyright (C) 1992-2001 Equis International");

        }

        ~EMasterHeader()
        {
        }


        public byte getTRN()
        {
            return iobuff[0];
        }

        public void setTRN(byte val)
        {
            iobuff[0] = val;
        }

        public byte getHRU()
        {
            return iobuff[2];
        }

        public void setHRU(byte val)
        {
            iobuff[2] = val;
        }


        public float getUnknown()
        {
            // Decodes the 4 bytes at offset 49 with the MB float helper, unlike the detail
            // record's dates, which go through getFloat.
            return MSUtility.MStools.getMBFloat(iobuff,49);
        }

  
        public string getCopyright()
        {
            // The text field spans offsets 53 through 190, which leaves the last byte of the
            // 192-byte buffer outside it.
            return MSUtility.MStools.readASCIIString(iobuff,53,138);
        }

        public void setCopyright(string copyright)
        {
            MSUtility.MStools.writeASCIZString(iobuff,53,138,copyright);
        }

	}
	#endregion
	
	#region Public class: EMasterDetail
	public class EMasterDetail
	{
        public byte[] iobuff;
        public byte reclen = 192;

        /// <summary>
        /// Detail records are built empty; a caller sets each field, or overwrites `iobuff` with
        /// bytes read elsewhere.
        /// </summary>
        public EMasterDetail()
        {
            iobuff = new byte[reclen];
            initialize();

        }

        ~EMasterDetail()
        {

        }

        /// <summary>
        /// Zeroes the whole buffer so one object can be reused for another record without leaving
        /// fields from the previous one.
        /// </summary>
        public void initialize()
        {
            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }
        }

        /// <summary>
        /// Turns bytes 0 and 1 into a two-character string, one char per byte; for example, bytes
        /// 65 and 66 give "AB".
        /// </summary>
        public string getASC()
        {
            System.Text.StringBuilder asc = new System.Text.StringBuilder(2);
            asc.Append((char)iobuff[0]);
            asc.Append((char)iobuff[1]);
            return asc.ToString();
        }

        /// <summary>
        /// The string must have at least two characters or indexing throws; a char above 255 loses
        /// its high bits in the byte cast under the default unchecked context.
        /// </summary>
        public void setASC(string ASC)
        {
            iobuff[0] = (byte)ASC[0];
            iobuff[1] = (byte)ASC[1];
        }

        public string getFileNumber()
        {
            // Returns the byte as decimal text, so a stored 7 comes back as "7".
            return Convert.ToString(iobuff[2]);
        }

        public void setFileNumber(byte fileNumber)
        {
            iobuff[2] = fileNumber;
        }

        public byte getNumberOfFields()
        {
            return iobuff[6];
        }

        public void setNumberOfFields(byte numberOfFields)
        {
            iobuff[6] = numberOfFields;
        }

        /// <summary>
        /// Writes the fixed value 255 into byte 7; this method takes no argument and does not read
        /// the byte back.
        /// </summary>
        public void setReserved1()
        {
            iobuff[7] = 255;
        }

        public byte getAF()
        {
            return iobuff[8];
        }

        public void setAF(byte AF)
        {
            iobuff[8] = AF;
        }

        public byte getRS()
        {
            return iobuff[9];
        }

        public void setRS(byte RS)
        {
            iobuff[9] = RS;
        }

        public string getSymbol()
        {
            // The symbol field covers offsets 11 through 24.
            return MSUtility.MStools.readASCIIString(iobuff,11,14);
        }

        public void setSymbol(string symbol)
        {
            MSUtility.MStools.writeASCIZString(iobuff,11,14,symbol);
        }

        /// <summary>
        /// A nonzero first byte at offset 139 means the long name field is in use, so that field is
        /// read; otherwise the 16-byte field at offset 32 is used.
        /// </summary>
        public string getFileName()
        {
            if (iobuff[139] > 0)
            {
                return MSUtility.MStools.readASCIIString(iobuff,139,45);
            }
            else
            {
                return MSUtility.MStools.readASCIIString(iobuff,32,16);
            }
        }

        /// <summary>
        /// The name always goes into the 16-byte field. A 20-character name is also written to the
        /// 45-byte field at 139, which getFileName then prefers. A 10-character name instead
        /// rewrites that field with an empty string so that an earlier long name is not kept.
        /// </summary>
        public void setFileName(string fileName)
        {
            MSUtility.MStools.writeASCIZString(iobuff,32,16,fileName);
            if (fileName.Length > 16)
            {
                MSUtility.MStools.writeASCIZString(iobuff,139,45,fileName);
            }
            else
            {
                MSUtility.MStools.writeASCIZString(iobuff,139,45,"");
            }
        }

        public char getTimeFrame()
        {
            return (char)iobuff[60];
        }

        public void setTimeFrame(char timeFrame)
        {
            iobuff[60] = (byte) timeFrame;
        }

        public byte getTimeInterval()
        {
            return iobuff[62];
        }

        public void setTimeInterval(byte timeInterval)
        {
            iobuff[62] = timeInterval;
        }

        public System.DateTime getFirstDate()
        {
            // The stored float is cast to int before conversion, so any fractional part is
            // dropped; the four date-style fields sit at offsets 64, 68, 72 and 76.
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,64));
        }

        public void setFirstDate(System.DateTime firstDate)
        {
            MSUtility.MStools.setFloat(iobuff,64,MSUtility.MStools.fromDate(firstDate));
        }

        public System.DateTime getBegTradeTime()
        {
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,68));
        }

        public void setBegTradeTime(System.DateTime begTradeTime)
        {
            MSUtility.MStools.setFloat(iobuff,68,MSUtility.MStools.fromDate(begTradeTime));
        }

        public System.DateTime getLastDate()
        {
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,72));
        }

        public void setLastDate(System.DateTime lastDate)
        {
            MSUtility.MStools.setFloat(iobuff,72,MSUtility.MStools.fromDate(lastDate));
        }

        public System.DateTime getEndTradeTime()
        {
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,76));
        }

        public void setEndTradeTime(System.DateTime endTradeTime)
        {
            MSUtility.MStools.setFloat(iobuff,76,MSUtility.MStools.fromDate(endTradeTime));
        }

        public System.DateTime getStartTimeRange()
        {
            // Same layout as the dates, but converted with the time helpers rather than the date
            // helpers; the two time fields sit at offsets 80 and 84.
            return MSUtility.MStools.toTime((int)MSUtility.MStools.getFloat(iobuff,80));
        }

        public void setStartTimeRange(System.DateTime startTimeRange)
        {
            MSUtility.MStools.setFloat(iobuff,80,MSUtility.MStools.fromTime(startTimeRange));
        }

        public System.DateTime getEndTimeRange()
        {
            return MSUtility.MStools.toTime((int)MSUtility.MStools.getFloat(iobuff,84));
        }

        public void setEndTimeRange(System.DateTime endTimeRange)
        {
            MSUtility.MStools.setFloat(iobuff,84,MSUtility.MStools.fromTime(endTimeRange));
        }

        public float getSpace()
        {
            // Reads a 4-byte int at offset 125 and widens it to the float return type.
            return MSUtility.MStools.getInt(iobuff,125);
        }

        public void setSpace(int space)
        {
            MSUtility.MStools.setInt(iobuff,125,space);
        }

        /// <summary>
        /// Reads the 45-byte field at 139 directly, without the fallback that getFileName applies.
        /// </summary>
        public string getLongFileName()
        {
            return MSUtility.MStools.readASCIIString(iobuff,139,45);
        }
	}
	#endregion

    #region Public class: XMasterHeader
    public class XMasterHeader
    {
        public byte[] iobuff;
        public byte reclen = 150;

        /// <summary>
        /// Builds a zeroed 150-byte header and writes the same fixed notice as the E header, here
        /// into a 128-byte field starting at offset 22.
        /// </summary>
        public XMasterHeader()
        {
            iobuff = new byte[reclen];

            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }

            setTRN(0);
            setHRU(0);
            setCopyright("Copyright (C) 1992-2001 Equis International");

        }

        ~XMasterHeader()
        {
        }



        /// <summary>
        /// The X header keeps its two counters as 16-bit values at offsets 10 and 14, where the E
        /// header uses single bytes at offsets 0 and 2.
        /// </summary>
        public short getTRN()
        {
            return MSUtility.MStools.getShort(iobuff,10);
        }

        public void setTRN(short val)
        {
            MSUtility.MStools.setShort(iobuff,10,val);
        }

        public short getHRU()
        {
            return MSUtility.MStools.getShort(iobuff,14);
        }

        public void setHRU(short val)
        {
            MSUtility.MStools.setShort(iobuff,14,val);
        }
        
        public string getCopyright()
        {
            // Covers offsets 22 through 149, which runs exactly to the end of the 150-byte buffer.
            return MSUtility.MStools.readASCIIString(iobuff,22,128);
        }

        public void setCopyright(string copyright)
        {
            MSUtility.MStools.writeASCIZString(iobuff,22,128,copyright);
        }

    }
    #endregion

    #region Public class: XMasterDetail
    public class XMasterDetail
    {
        public byte[] iobuff;
        public byte reclen = 150;

        public XMasterDetail()
        {
            iobuff = new byte[reclen];
            initialize();

        }

        ~XMasterDetail()
        {

        }

        public void initialize()
        {
            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }
        }

        public string getSymbol()
        {
            // The symbol field occupies offsets 1 through 15 and the file name field occupies
            // offsets 16 through 61, so the two fields do not overlap.
            return MSUtility.MStools.readASCIIString(iobuff,1,15);
        }

        public void setSymbol(string symbol)
        {
            MSUtility.MStools.writeASCIZString(iobuff,1,15,symbol);
        }

        public string getFileName()
        {
            return MSUtility.MStools.readASCIIString(iobuff,16,46);
        }

        public void setFileName(string fileName)
        {
            MSUtility.MStools.writeASCIZString(iobuff,16,46,fileName);
        }

        public string getFileNumber()
        {
            // Reads a 16-bit value at offset 65 and returns it as decimal text.
            return Convert.ToString(MSUtility.MStools.getShort(iobuff,65));
        }

        public void setFileNumber(short fileNumber)
        {
            MSUtility.MStools.setShort(iobuff,65,fileNumber);
        }

        public System.DateTime getFirstDate()
        {
            // Dates are stored with getFloat/setFloat at offsets 104 and 116, and any fractional
            // part is dropped by the int cast.
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,104));
        }

        public void setFirstDate(System.DateTime firstDate)
        {
            MSUtility.MStools.setFloat(iobuff,104,MSUtility.MStools.fromDate(firstDate));
        }

        public System.DateTime getLastDate()
        {
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getFloat(iobuff,116));
        }

        public void setLastDate(System.DateTime lastDate)
        {
            MSUtility.MStools.setFloat(iobuff,116,MSUtility.MStools.fromDate(lastDate));
        }
    }
    #endregion

	#region Public class: MasterHeader
	public class MasterHeader
	{
        public byte[] iobuff;
        public byte reclen = 53;

        /// <summary>
        /// Unlike the E and X headers, this 53-byte header writes no text field; only the bytes at
        /// offsets 0 and 2 are set, both to zero.
        /// </summary>
        public MasterHeader()
        {
            iobuff = new byte[reclen];

            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }

            setTRF(0);
            setHRU(0);

        }

        ~MasterHeader()
        {

        }


        public byte getTRF()
        {
            return iobuff[0];
        }

        public void setTRF(byte val)
        {
            iobuff[0] = val;
        }

        public byte getHRU()
        {
            return iobuff[2];
        }

        public void setHRU(byte val)
        {
            iobuff[2] = val;
        }


        public float getUnknown()
        {
            // Decodes the MB float at offset 49, which takes bytes 49 through 52, the last four of
            // the 53-byte record.
            return MSUtility.MStools.getMBFloat(iobuff,49);
        }
    
	}
	#endregion

	#region Public class: MasterDetail
	public class MasterDetail
	{
        public byte[] iobuff;
        public byte reclen = 53;

        public MasterDetail()
        {
            iobuff = new byte[reclen];
            initialize();

        }

        ~MasterDetail()
        {

        }

        public void initialize()
        {
            for (int i = 0;i < reclen;i++)
            {
                iobuff[i] = 0;
            }
        }

        public byte getId()
        {
            return iobuff[0];
        }

        public void setId(byte val)
        {
            iobuff[0] = val;
        }

        public short getFileType()
        {
            // Combines the two bytes low byte first: after setfileType, 101 + (0 << 8) gives 101.
            return (short)(iobuff[1] + (iobuff[2] << 8));
        }

        /// <summary>
        /// Always writes the value 101 as a low byte and a zero high byte; there is no argument.
        /// </summary>
        public void setfileType()
        {
            iobuff[1] = 101; 			//LSB
            iobuff[2] = 0;				//MSB
        }

        public byte getRecLen()
        {
            return iobuff[3];
        }

        public void setRecLen(byte val)
        {
            iobuff[3] = val;
        }

        public byte getNumberOfFields()
        {
            return iobuff[4];
        }

        public void setNumberOfFields(byte val)
        {
            iobuff[4] = val;
        }

        public int getReserved1()
        {
            // Reads offsets 5 and 6 low byte first and returns the value as an int.
            return (iobuff[5] + (iobuff[6] << 8));
        }

        public void setReserved1()
        {
            iobuff[5] = 0;
            iobuff[6] = 0;
        }

        public string getFileName()
        {
            return MSUtility.MStools.readASCIIString(iobuff,7,16);
        }

        public void setFileName(string filename)
        {
            // This layout writes names with writeASCIIString, whereas the E and X layouts use
            // writeASCIZString.
            MSUtility.MStools.writeASCIIString(iobuff,7,16,filename);
        }

        public byte getReserved2()
        {
            return iobuff[23];
        }

        public void setReserved2()
        {
            iobuff[23] = 0;
        }

        public byte getVerFlag()
        {
            return iobuff[24];
        }

        public void setVerFlag()
        {
            iobuff[24] = 0;
        }

        public System.DateTime getFirstDate()
        {
            // Unlike the E and X detail records, the dates here use the MB float helpers, at
            // offsets 25 and 29, before the int cast and date conversion.
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getMBFloat(iobuff,25));
        }

        public void setFirstDate(System.DateTime firstDate)
        {
            MSUtility.MStools.putMBFloat(iobuff,25,MSUtility.MStools.fromDate(firstDate));
        }

        public System.DateTime getLastDate()
        {
            return MSUtility.MStools.toDate((int)MSUtility.MStools.getMBFloat(iobuff,29));
        }

        public void setLastDate(System.DateTime lastDate)
        {
            MSUtility.MStools.putMBFloat(iobuff,29,MSUtility.MStools.fromDate(lastDate));
        }

        public char getTimeFrame()
        {
            return (char)iobuff[33];
        }

        public void setTimeFrame(char timeFrame)
        {
            iobuff[33] = (byte) timeFrame;
        }

        /// <summary>
        /// Reads a little-endian 16-bit value at offsets 34 and 35; setTimeInterval can only clear
        /// it to zero.
        /// </summary>
        public short getTimeInterval()
        {
            return (short)(iobuff[34] + (iobuff[35] << 8));
        }

        public void setTimeInterval()
        {
            iobuff[34] = 0;
            iobuff[35] = 0;
        }

        public string getSymbol()
        {
            return MSUtility.MStools.readASCIIString(iobuff,36,14);
        }

        public void setSymbol(string symbol)
        {
            // The symbol field spans offsets 36 through 49, just before the fixed byte at 50.
            MSUtility.MStools.writeASCIIString(iobuff,36,14,symbol);
        }

        public byte getReserved3()
        {
            return iobuff[50];
        }

        /// <summary>
        /// Writes 32, the ASCII space character, into byte 50; setReserved4 does the same for byte
        /// 52.
        /// </summary>
        public void setReserved3()
        {
            iobuff[50] = 32;
        }

        public byte getAF()
        {
            return iobuff[51];
        }

        /// <summary>
        /// Offset 51 lies between the two space-filled bytes at 50 and 52.
        /// </summary>
        public void setAF(byte af)
        {
            iobuff[51] = af;
        }

        public byte getReserved4()
        {
            return iobuff[52];
        }

        public void setReserved4()
        {
            iobuff[52] = 32;
        }
    }
	#endregion

}
