/*
 * Maps fixed-length binary records to typed values and back. DataHeader reads and writes two
 * 16-bit counts at the start of its buffer. DataDetail decodes and encodes one record: a date, an
 * optional time, and price, volume and open-interest fields. Both types size a public iobuff at
 * four bytes per field, after checking the field count against a time-frame code: 'I' allows 6–8
 * fields and any other character allows 5–7. Callers move raw bytes in and out through iobuff, and
 * every accessor reads or writes that buffer in place using MSUtility.MStools conversion helpers.
 */
using System;
using System.Text;

namespace MSFileLayout {
    /// <summary>
    /// Header record of reclen bytes; the accessors here touch only bytes 0 to 3, and the rest
    /// stays zero from the constructor.
    /// </summary>
    public class DataHeader {

        /// <summary>
        /// Public so callers can load or copy out the raw header; after construction its length
        /// equals reclen.
        /// </summary>
        public byte[] iobuff;
        /// <summary>
        /// The initial 28 is replaced in the constructor, so reclen always ends up as four times
        /// the validated field count.
        /// </summary>
        public int reclen = 28;
        private byte numberOfFields;
        
        private char timeFrame;

        /// <summary>
        /// Throws before allocating when the count is outside the range for the time frame. For
        /// example, x = 8 with t = 'D' fails because non-'I' frames allow at most 7, while x = 8
        /// with t = 'I' gives reclen 32.
        /// </summary>
        public DataHeader(byte x, char t) {
            numberOfFields = x;
            timeFrame = t;
            // Only an uppercase 'I' selects the larger range, because that layout carries an extra
            // time field.
            if (timeFrame == 'I') {
                if (numberOfFields < 6 || numberOfFields > 8)
                    throw (new Exception("Invalid number of fields " + numberOfFields));
            } else {
                if (numberOfFields < 5 || numberOfFields > 7)
                    throw (new Exception("Invalid number of fields " + numberOfFields));
            }
            // Four bytes per field, so 5 fields give 20 bytes and 8 fields give 32.
            reclen = 4 * numberOfFields;
            iobuff = new byte[reclen];
            for (int i = 0; i < reclen; i++)
                iobuff[i] = 0;
        }

        ~DataHeader() {
            ;
        }

        /// <summary>
        /// Combines bytes 0 and 1 with the low byte first: 0x10 and 0x02 give 0x0210 = 528. The
        /// cast to short wraps sums of 32768 or more to negative values.
        /// </summary>
        public short getMaxRec() {
            return ((short)(iobuff[0] + (iobuff[1] << 8)));
        }

        /// <summary>
        /// BitConverter.GetBytes uses host byte order, so these two bytes match getMaxRec's
        /// low-byte-first reading on little-endian machines.
        /// </summary>
        public void setMaxRec(short maxRec) {
            Byte[] x = BitConverter.GetBytes(maxRec);
            iobuff[0] = x[0];
            iobuff[1] = x[1];
        }

        /// <summary>
        /// Bytes 2 and 3 hold this count; setLastRec writes the same two bytes through the paired
        /// MStools helper.
        /// </summary>
        public short getLastRec() {
            return (MSUtility.MStools.getShort(iobuff, 2));
        }

        public void setLastRec(short lastRec) {
            MSUtility.MStools.setShort(iobuff, 2, lastRec);
        }

    }

    /// <summary>
    /// One record of 4-byte fields whose offsets each accessor picks from timeFrame and
    /// numberOfFields. With 'I', date and time sit at 0 and 4, and an open field at 8 exists only
    /// for 7 or 8 fields. Otherwise only the date precedes an open field at 4, which exists only
    /// for 6 or 7 fields. Open interest is the last field and is present only at the largest count.
    /// </summary>
    public class DataDetail {

        /// <summary>
        /// The constructor does not fill this; accessors decode whatever a caller has placed here,
        /// so it must hold a full record of reclen bytes before any getter is used.
        /// </summary>
        public byte[] iobuff;
        public int reclen = 28;
        private byte numberOfFields;
        private char timeFrame;

        /// <summary>
        /// Same range check as DataHeader: 'I' accepts 6–8 fields, and any other character,
        /// including lowercase 'i', accepts 5–7.
        /// </summary>
        public DataDetail(byte i, char t) {
            numberOfFields = i;
            timeFrame = t;
            if (timeFrame == 'I') {
                if (numberOfFields < 6 || numberOfFields > 8)
                    throw (new Exception("Invalid number of fields " + numberOfFields));
            } else {
                if (numberOfFields < 5 || numberOfFields > 7)
                    throw (new Exception("Invalid number of fields " + numberOfFields));
            }
            reclen = 4 * numberOfFields;
            iobuff = new byte[reclen];
        }
        
        ~DataDetail() {
            ;
        }

        /// <summary>
        /// For 'I' the date field and the time field are each truncated to int, then merged from
        /// year down to second, so the result has no milliseconds. Other frames return only the
        /// date from offset 0.
        /// </summary>
        public DateTime getDateTime() {
            if (timeFrame == 'I') {
                DateTime d = MSUtility.MStools.toDate((int)MSUtility.MStools.getMBFloat(iobuff, 0));
                DateTime t = MSUtility.MStools.toTime((int)MSUtility.MStools.getMBFloat(iobuff, 4));
                return (new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second));
            } else {
                DateTime d = MSUtility.MStools.toDate((int)MSUtility.MStools.getMBFloat(iobuff, 0));
                return (d);
            }
        }

        /// <summary>
        /// Reads offset 0 for every time frame, since every layout starts with the date.
        /// </summary>
        public DateTime getDate() {
            return (MSUtility.MStools.toDate((int)MSUtility.MStools.getMBFloat(iobuff, 0)));
        }
        
        /// <summary>
        /// Writes offset 0 for any time frame and leaves the time field untouched.
        /// </summary>
        public void setDate(DateTime d) {
            MSUtility.MStools.putMBFloat(iobuff, 0, MSUtility.MStools.fromDate(d));
        }

        /// <summary>
        /// For non-'I' frames this returns new DateTime(1, 1, 1), equal to DateTime.MinValue, as a
        /// marker for the missing time field; setTime throws instead.
        /// </summary>
        public DateTime getTime() {
            if (timeFrame == 'I') {
                return (MSUtility.MStools.toTime((int)MSUtility.MStools.getMBFloat(iobuff, 4)));
            } else {
                return (new DateTime(1, 1, 1));
            }
        }

        /// <summary>
        /// Throws for non-'I' frames because those layouts have no time slot; offset 4 there
        /// belongs to open or high.
        /// </summary>
        public void setTime(DateTime t) {
            if (timeFrame == 'I') {
                MSUtility.MStools.putMBFloat(iobuff, 4, MSUtility.MStools.fromTime(t));
            } else {
                throw (new Exception("Time undefined for this security"));
            }
        }

        /// <summary>
        /// Returns 0.0 when the layout has no open field (6 fields for 'I', 5 otherwise), so a
        /// stored zero cannot be told apart from an absent field. The default cases cannot be
        /// reached while numberOfFields is set only by the validated constructor.
        /// </summary>
        public Double getOpen() {
            if (timeFrame == 'I') {
                switch(numberOfFields) {
                    case 6:
                        return (0.0);
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    default:
                        throw (new Exception("Error unhandled number of fields "+Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        return (0.0);
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 4));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 4));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }
        
        /// <summary>
        /// Narrowing to float keeps about seven significant digits, so 123456789.0 becomes
        /// 123456792f before it is stored.
        /// </summary>
        public void setOpen(double open) {
            setOpen((float)open);
        }

        /// <summary>
        /// Unlike getOpen, a layout with no open field matches no case, and the call stores nothing
        /// without raising an exception.
        /// </summary>
        public void setOpen(float open) {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 8, open);
                        break;
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 8, open);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 4, open);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 4, open);
                        break;
                }
            }
        }

        /// <summary>
        /// High is the first price field when open is absent: offset 8 for 6-field 'I' records,
        /// right after time, and 4 for 5-field others. It moves up by 4 when an open field precedes
        /// it.
        /// </summary>
        public Double getHigh() {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        return (MSUtility.MStools.getMBDouble(iobuff, 4));
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }
        
        public void setHigh(double high) {
            setHigh((float)high);
        }

        /// <summary>
        /// Offsets mirror getHigh case by case, so a value set here reads back through getHigh for
        /// the same layout.
        /// </summary>
        public void setHigh(float high) {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 8, high);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 12, high);
                        break;
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 12, high);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        MSUtility.MStools.putMBFloat(iobuff, 4, high);
                        break;
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 8, high);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 8, high);
                        break;
                }
            }
        }

        /// <summary>
        /// Low sits 4 bytes after high in every layout; a 7-field 'I' record, for example, puts
        /// high at 12 and low at 16.
        /// </summary>
        public Double getLow() {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields){
                    case 5:
                        return (MSUtility.MStools.getMBDouble(iobuff, 8));
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }
        
        public void setLow(double low) {
            setLow((float)low);
        }
        
        /// <summary>
        /// Uses the same offsets as getLow; a layout not listed would write nothing.
        /// </summary>
        public void setLow(float low) {
            if (timeFrame == 'I') {
                switch(numberOfFields) {
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 12, low);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 16, low);
                        break;
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 16, low);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        MSUtility.MStools.putMBFloat(iobuff, 8, low);
                        break;
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 12, low);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 12, low);
                        break;
                }
            }
        }

        /// <summary>
        /// Close sits 4 bytes after low: 16 for 6-field 'I' records and 12 for 5-field others, or
        /// 20 and 16 when an open field is present.
        /// </summary>
        public Double getClose() {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 20));
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 20));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        return (MSUtility.MStools.getMBDouble(iobuff, 12));
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }
        
        public void setClose(double close) {
            setClose((float)close);
        }
        
        /// <summary>
        /// Offsets match getClose, so setting and then reading the close uses the same four bytes.
        /// </summary>
        public void setClose(float close) {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 16, close);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 20, close);
                        break;
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 20, close);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        MSUtility.MStools.putMBFloat(iobuff, 12, close);
                        break;
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 16, close);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 16, close);
                        break;
                }
            }
        }

        /// <summary>
        /// Volume follows close. In 6-field 'I' and 6-field other layouts it ends the record at
        /// byte 24; in the larger layouts only open interest follows it.
        /// </summary>
        public Double getVolume() {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 20));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 24));
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 24));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        return (MSUtility.MStools.getMBDouble(iobuff, 16));
                    case 6:
                        return (MSUtility.MStools.getMBDouble(iobuff, 20));
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 20));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }
        public void setVolume(double vol) {
            setVolume((float)vol);
        }
        /// <summary>
        /// Volume is narrowed to float like the other fields, so whole counts above 16777216 may
        /// not be stored exactly.
        /// </summary>
        public void setVolume(float vol) {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 20, vol);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 24, vol);
                        break;
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 24, vol);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        MSUtility.MStools.putMBFloat(iobuff, 16, vol);
                        break;
                    case 6:
                        MSUtility.MStools.putMBFloat(iobuff, 20, vol);
                        break;
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 20, vol);
                        break;
                }
            }
        }

        /// <summary>
        /// Open interest exists only as the final field of the largest layout: offset 28 for
        /// 8-field 'I' records (reclen 32) and 24 for 7-field others (reclen 28). Smaller layouts
        /// read it as 0.0.
        /// </summary>
        public Double getOpenInterest() {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 6:
                        return (0.0);
                    case 7:
                        return (0.0);
                    case 8:
                        return (MSUtility.MStools.getMBDouble(iobuff, 28));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            } else {
                switch (numberOfFields) {
                    case 5:
                        return (0.0);
                    case 6:
                        return (0.0);
                    case 7:
                        return (MSUtility.MStools.getMBDouble(iobuff, 24));
                    default:
                        throw (new Exception("Error unhandled number of fields " + Convert.ToString(numberOfFields)));
                }
            }
        }

        public void setOpenInterest(double oi) {
            setOpenInterest((float)oi);
        }

        /// <summary>
        /// Writes only for the largest layout; otherwise the value is dropped silently, and a later
        /// getOpenInterest returns 0.0.
        /// </summary>
        public void setOpenInterest(float oi) {
            if (timeFrame == 'I') {
                switch (numberOfFields) {
                    case 8:
                        MSUtility.MStools.putMBFloat(iobuff, 28, oi);
                        break;
                }
            } else {
                switch (numberOfFields) {
                    case 7:
                        MSUtility.MStools.putMBFloat(iobuff, 24, oi);
                        break;
                }
            }
        }

    }
}
