/*
 * Maintains a directory-based price database: it creates the MASTER and EMASTER index files, adds,
 * renames and removes security entries in both, and edits each security's Fn.DAT data file and its
 * Fn.DOP field list. AppendSecurity raises the header counters of both indexes, writes matching
 * detail entries, then creates the data file and leaves fsData open read-write on it. The
 * data-record methods share fsData, dataHeader and dataDetail, place records at the header length
 * plus a multiple of the record length, and keep the MaxRec and LastRec counts in the data header
 * current. They finish through UpdateHeaderDates, which copies the first and last record dates
 * back into both index entries. A directory must be opened or created, and a security opened or
 * appended, before any data-record call, because those shared fields are set only there or in the
 * base class.
 */
using System;
using System.Globalization;
using System.IO;
using MSUtility;
using MSFileLayout;

namespace METALIBLib
{
    #region METALIBLib namespace

    public class MLWriterClass : MLCommonClass
    {

        public bool bDateExists = false;
        public bool bIsUsed = false;
        public int iFields = 0;
        public int iLastDate = 0;
        public int iLastTime = 0;
        public string sCopyrightString = "";
        public string sPeriodicity = "";
       

        public MLWriterClass()
        { }

        ~MLWriterClass()
        { }

        /// <summary>
        /// Passes read-write access with FileShare.Read to the base overload, so this writer can
        /// change the index files while other openers are limited to reading.
        /// </summary>
        public void OpenDirectory(string sDir)
        {

            OpenDirectory(sDir, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Each of the three security openers below passes the same read-write access and read-only
        /// sharing to its base overload and differs only in how the security is found.
        /// </summary>
        public void OpenSecurityByFilename(string sFileName)
        {
            OpenSecurityByFilename(sFileName, FileAccess.ReadWrite, (FileShare.Read));
        }

        public void OpenSecurityByName(string sSecurityName)
        {
            OpenSecurityByName(sSecurityName, FileAccess.ReadWrite, (FileShare.Read));
        }

        public void OpenSecurityBySymbol(string sSecuritySymbol)
        {
            OpenSecurityBySymbol(sSecuritySymbol,FileAccess.ReadWrite, (FileShare.Read));
        }

        public void AppendIntradaySecurity(string sSecuritySymbol, string sSecurityName,
                                                                  Interval enmInterval, int iStartTime, int iEndTime)
        {
        }

        /// <summary>
        /// Maps the periodicity enum to the one-letter timeframe code stored in the index entries.
        /// A value outside the four cases matches no branch, so nothing is appended and no
        /// exception is raised.
        /// </summary>
        public void AppendSecurity(string sSecuritySymbol, string sSecurityName,
                                             PERIODICITY Periodicity, DateTime FirstDate)
        {
            switch (Periodicity)
            {
                case PERIODICITY.Intraday:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "I", FirstDate);
                    break;
                case PERIODICITY.Daily:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "D", FirstDate);
                    break;
                case PERIODICITY.Weekly:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "W", FirstDate);
                    break;
                case PERIODICITY.Monthly:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "M", FirstDate);
                    break;
            }
        }

        /// <summary>
        /// Works like the overload above but gives no first date, so the string overload fills in
        /// today's date.
        /// </summary>
        public void AppendSecurity(string sSecuritySymbol, string sSecurityName, 
                                             PERIODICITY Periodicity)
        {
            switch (Periodicity)
            {
                case PERIODICITY.Intraday:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "I");
                    break;
                case PERIODICITY.Daily:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "D");
                    break;
                case PERIODICITY.Weekly:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "W");
                    break;
                case PERIODICITY.Monthly:
                    AppendSecurity(sSecuritySymbol, sSecurityName, "M");
                    break;
            }
        }

        /// <summary>
        /// With no first date given, the first and last dates of the new entry are both set to
        /// DateTime.Today.
        /// </summary>
        public void AppendSecurity(string sSecuritySymbol, string sSecurityName, string sPeriodicity)
        {
            AppendSecurity(sSecuritySymbol, sSecurityName, sPeriodicity, DateTime.Today);   
        }

        /// <summary>
        /// Adds a security in four stages: the EMASTER header and entry, the MASTER header and
        /// entry, the Fn.DOP field list, and an empty Fn.DAT. It then reopens Fn.DAT so the
        /// data-record methods can work on it. The file number n comes from the EMASTER HRU counter
        /// after it is raised.
        /// </summary>
        public void AppendSecurity(string sSecuritySymbol, string sSecurityName, string sPeriodicity, DateTime FirstDate)
        {
            int r;

            // The header is re-read from offset 0, so the counters raised below are the ones on
            // disk and not a copy held in memory from an earlier call.
            fsEMaster.Seek(0, SeekOrigin.Begin);
            r = fsEMaster.Read(emasterHeader.iobuff, 0, emasterHeader.reclen);
            if (r != emasterHeader.reclen)
            {
                throw new MLException("Error reading EMASTER for " + emasterHeader.reclen + " bytes", E.BC_GENERIC);
            }

            // The duplicate-symbol check runs before anything is written, so a rejected symbol
            // leaves both index files unchanged.
            if (bSymbolExists(sSecuritySymbol))
            {
                throw new MLException("Error append Security " + sSecuritySymbol, E.BC_DUPLICATE_RECORD);
            }
            // TRN and HRU are single bytes. Each is tested against 255 before it is raised, so the
            // byte cast cannot wrap: 254 becomes 255, and 255 throws. Both tests come before the
            // header write, so a throw here leaves EMASTER untouched on disk.
            if (emasterHeader.getTRN() < 255)
                emasterHeader.setTRN((byte)(emasterHeader.getTRN() + 1));
            else
            {
                throw new MLException("Error: Too much security files:" + sSecuritySymbol, E.BC_TOO_MUCH_SEC_FILES);
            }
            if (emasterHeader.getHRU() < 255)
                emasterHeader.setHRU((byte)(emasterHeader.getHRU() + 1));
            else
            {
                throw new MLException("Error: Too much security files:" + sSecuritySymbol, E.BC_TOO_MUCH_SEC_FILES);
            }

            fsEMaster.Seek(0, SeekOrigin.Begin);
            fsEMaster.Write(emasterHeader.iobuff, 0, emasterHeader.reclen);

            // The file number is the HRU value just raised. For example, an HRU of 4 becomes 5, so
            // the new entry uses F5.DAT and F5.DOP.
            emasterDetail.initialize();
            emasterDetail.setASC("66");
            emasterDetail.setFileNumber(emasterHeader.getHRU());
            // There are seven fields, matching the seven lines written to the DOP file below. The
            // record size is 4 bytes per field, so 4 * 7 = 28.
            byte iFields = 7;
            emasterDetail.setNumberOfFields(iFields);
            emasterDetail.setReserved1();
            emasterDetail.setAF(32);
            emasterDetail.setRS((byte)(4 * iFields));
            emasterDetail.setSymbol(sSecuritySymbol);
            emasterDetail.setFileName(sSecurityName);
            // Convert.ToChar on a string throws unless the string is exactly one character long,
            // so a periodicity such as "Day" fails here. By then the EMASTER header has already
            // been written.
            emasterDetail.setTimeFrame(Convert.ToChar(sPeriodicity));
            emasterDetail.setFirstDate(FirstDate);
            emasterDetail.setLastDate(FirstDate);

            // The new entry is handed to Insert at the end of EMASTER, after every existing entry.
            fsEMaster.Seek(0, SeekOrigin.End);
            fsEMaster.Insert(emasterDetail.iobuff, 0, emasterDetail.reclen);

            //Update Master file
            fsMaster.Seek(0, SeekOrigin.Begin);
            // From this point EMASTER already holds the new entry and its raised counters, so any
            // throw in the MASTER stage leaves the two index files with different counts.
            r = fsMaster.Read(masterHeader.iobuff, 0, masterHeader.reclen);
            if (r != masterHeader.reclen)
            {
                throw new Exception("Error reading MASTER for " + masterHeader.reclen + " bytes");
            }
            if (masterHeader.getTRF() < 255)
                masterHeader.setTRF((byte)(masterHeader.getTRF() + 1));
            else
            {
                throw new MLException("Error: Too much security files:" + sSecuritySymbol, E.BC_TOO_MUCH_SEC_FILES);
            }
            if (masterHeader.getHRU() < 255)
                masterHeader.setHRU((byte)(masterHeader.getHRU() + 1));
            else
            {
                throw new MLException("Error: Too much security files:" + sSecuritySymbol, E.BC_TOO_MUCH_SEC_FILES);
            }
            fsMaster.Seek(0, SeekOrigin.Begin);
            fsMaster.Write(masterHeader.iobuff, 0, masterHeader.reclen);

            masterDetail.initialize();
            // Every MASTER field that has an EMASTER equivalent is copied from emasterDetail, so
            // both indexes describe the security with the same number, size, name, dates,
            // timeframe and symbol.
            masterDetail.setId(Convert.ToByte(emasterDetail.getFileNumber()));
            masterDetail.setfileType();
            masterDetail.setRecLen(emasterDetail.getRS());
            masterDetail.setNumberOfFields(emasterDetail.getNumberOfFields());
            masterDetail.setReserved1();
            masterDetail.setFileName(emasterDetail.getFileName());
            masterDetail.setReserved2();
            masterDetail.setVerFlag();

            masterDetail.setFirstDate(emasterDetail.getFirstDate());
            masterDetail.setLastDate(emasterDetail.getLastDate());
            masterDetail.setTimeFrame(emasterDetail.getTimeFrame());
            masterDetail.setTimeInterval();
            masterDetail.setSymbol(emasterDetail.getSymbol());
            masterDetail.setReserved3();
            masterDetail.setAF(emasterDetail.getAF());
            masterDetail.setReserved4();

            fsMaster.Seek(0, SeekOrigin.End);
            fsMaster.Insert(masterDetail.iobuff, 0, masterDetail.reclen);

            //Update DOP file
            sDopFileName = sDirectory + "\\F" + emasterDetail.getFileNumber() + ".DOP";

            // StreamWriter with a path replaces any existing file of that name. It writes one line
            // per field, in record order, with the field name in quotes followed by two numbers.
            StreamWriter dopFile = new StreamWriter(sDopFileName);
            dopFile.WriteLine("\"DATE\",0,0");
            dopFile.WriteLine("\"OPEN\",5,5");
            dopFile.WriteLine("\"HIGH\",5,5");
            dopFile.WriteLine("\"LOW\",5,5");
            dopFile.WriteLine("\"CLOSE\",5,5");
            dopFile.WriteLine("\"VOL\",0,0");
            dopFile.WriteLine("\"OI\",0,0");
            dopFile.Close();

            //create data file
            dataHeader = new DataHeader(iFields, Convert.ToChar(sPeriodicity));

            // An empty data file starts with MaxRec 0 and LastRec 1. Every later change in this
            // class moves both by the same amount, so LastRec stays one above MaxRec.
            dataHeader.setMaxRec(0);
            dataHeader.setLastRec(1);

            sMaSecFileName = sDirectory + "\\F" + emasterDetail.getFileNumber() + ".DAT";
            sMaDopFileName = sDirectory + "\\F" + emasterDetail.getFileNumber() + ".DOP";

            if (fsData != null) fsData.Close();
            // Any stream from a previously opened security is closed first. FileMode.CreateNew
            // throws an IOException if Fn.DAT already exists, and by then both index files and the
            // DOP file have been written.
            fsData = new MSFileStream(sMaSecFileName, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
            fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            fsData.Close();

            // The file is created write-only for the header and then reopened read-write, because
            // the append and adjust methods both read and write through this stream.
            fsData = new MSFileStream(sMaSecFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
            // Right after creation the file holds only the header, so both counts are (header
            // length - header length) / 28 = 0.
            iSeRecords = (int)(fsData.Length - dataHeader.reclen) / (4 * emasterDetail.getNumberOfFields());
            iSeRecordsLeft = (int)(fsData.Length - fsData.Position) / (4 * emasterDetail.getNumberOfFields());

            // dataDetail is the shared record buffer. UpdateDataRec and AppendDataRec fill it, and
            // AdjustDataRec reads into it.
            dataDetail = new DataDetail(iFields, Convert.ToChar(sPeriodicity));


            //update File header
            EMasterLocate(sSecurityName);
            ReadMaster();

        }

        /// <summary>
        /// Reads the dates of the first and last records in Fn.DAT and stores them in both index
        /// entries and in iMaFirstDate and iMaLastDate. A file that holds only its header leaves
        /// both dates at the 19800101 default.
        /// </summary>
        private void UpdateHeaderDates()
        {
            fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
            DataDetail dDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());
            
            DateTime dFirst = MStools.toDate(19800101);
            DateTime dLast = MStools.toDate(19800101);

            if (fsData.Length > dataHeader.reclen)
            {
                int r;

                // The read starts right after the header, so this is the oldest record when
                // AppendDataRec has kept the file in date order.
                r = fsData.Read(dDetail.iobuff, 0, dDetail.reclen);
                if (r != dDetail.reclen)
                {
                    throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen + " bytes");
                }
                dFirst = dDetail.getDate();
                fsData.Seek(-1 * dataDetail.reclen, SeekOrigin.End);
                r = fsData.Read(dDetail.iobuff, 0, dDetail.reclen);
                if (r != dDetail.reclen)
                {
                    throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen + " bytes");
                }
                dLast = dDetail.getDate();
                
            }

            // The write goes to the current position of each index stream, so whatever position
            // the preceding locate call leaves decides which entry is overwritten.
            if (EMasterLocate(sMaSecName))
            {
                emasterDetail.setFirstDate(dFirst);
                emasterDetail.setLastDate(dLast);
                fsEMaster.Write(emasterDetail.iobuff, 0, emasterDetail.reclen);
            }
            if (MasterLocate(sMaSecName))
            {
                masterDetail.setFirstDate(dFirst);
                masterDetail.setLastDate(dLast);
                fsMaster.Write(masterDetail.iobuff, 0, masterDetail.reclen);
            }
            // The cached dates are kept as eight-digit yyyyMMdd integers, the same form that
            // GetPrev3Date and AdjustDataRec compare against.
            iMaFirstDate = Convert.ToInt32(dFirst.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            iMaLastDate = Convert.ToInt32(dLast.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
        } 

        /// <summary>
        /// Writes the record at the zero-based row, either overwriting an existing record or adding
        /// one when the row is just past the end. The header dates are then recomputed.
        /// </summary>
        public void UpdateDataRec(int row, int iDate, int iTime, double dOpen, double dHigh, double dLow, double dClose, double dVolume, double dOpenInterest)
        {

            //Assume that it's append and not update if row is the last record
            if (dataHeader.reclen + row * dataDetail.reclen == fsData.Length)
            {

                // Example: with three records, row 3 gives the header length plus three record
                // lengths, which equals the file length, so MaxRec and LastRec rise by one before
                // the write. Rows 0 to 2 overwrite in place and leave the counts alone.
                dataHeader.setMaxRec((short)(dataHeader.getMaxRec() + 1));
                dataHeader.setLastRec((short)(dataHeader.getLastRec() + 1));
                fsData.Seek(0, SeekOrigin.Begin);
                fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            }


            dataDetail.setDate(MStools.toDate(iDate));
            // Only the intraday timeframe 'I' stores a time. For other timeframes iTime is ignored
            // and setTime is not called.
            if (emasterDetail.getTimeFrame() == 'I')
            {
                dataDetail.setTime(MStools.toTime(iTime));            
            }
            dataDetail.setOpen(dOpen);
            dataDetail.setHigh(dHigh);
            dataDetail.setLow(dLow);
            dataDetail.setClose(dClose);
            dataDetail.setVolume(dVolume);
            dataDetail.setOpenInterest(dOpenInterest);
            fsData.Seek(dataHeader.reclen + row * dataDetail.reclen, SeekOrigin.Begin);
            fsData.Write(dataDetail.iobuff, 0, dataDetail.reclen);
            UpdateHeaderDates(); 
        }

        /// <summary>
        /// Calls Delete for one record length at the zero-based row's offset, lowers both header
        /// counts by one and rewrites the header. The counts are not checked against zero first.
        /// </summary>
        public void DeleteDataRec(int row)
        {
            fsData.Seek(dataHeader.reclen + row * dataDetail.reclen, SeekOrigin.Begin);
            fsData.Delete(dataDetail.reclen);
            dataHeader.setMaxRec((short)(dataHeader.getMaxRec() - 1));
            dataHeader.setLastRec((short)(dataHeader.getLastRec() - 1));
            fsData.Seek(0, SeekOrigin.Begin);
            fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            UpdateHeaderDates(); 
        }

        /// <summary>
        /// Removes the newest record, one record length back from the end, and updates the counts
        /// and header dates the same way DeleteDataRec does.
        /// </summary>
        public void DeleteLastDataRec()
        {
            fsData.Seek(-1 * dataDetail.reclen, SeekOrigin.End);
            fsData.Delete(dataDetail.reclen);
            dataHeader.setMaxRec((short)(dataHeader.getMaxRec() - 1));
            dataHeader.setLastRec((short)(dataHeader.getLastRec() - 1));
            fsData.Seek(0, SeekOrigin.Begin);
            fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            UpdateHeaderDates();
        }

        /// <summary>
        /// Resets the data file to the empty state created by AppendSecurity: the counts go back to
        /// 0 and 1 and the length to the header size. As a result, UpdateHeaderDates then stores
        /// the 19800101 default dates.
        /// </summary>
        public void FlushDataRec()
        {
            dataHeader.setMaxRec(0);
            dataHeader.setLastRec(1);
            fsData.SetLength(dataHeader.reclen);
            fsData.Seek(0, SeekOrigin.Begin);
            fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
            UpdateHeaderDates(); 
        }
        
        /// <summary>
        /// Returns the date of the third record from the end as yyyyMMdd. For example, with five
        /// records it reads the record at zero-based index 2. With fewer than three records it
        /// returns the cached iMaFirstDate instead.
        /// </summary>
        public int GetPrev3Date()
        {
            //Work Backwards to get LDate from last 3 records in Fx.DAT file
            if (fsData.Length < dataHeader.reclen + 3 * dataDetail.reclen)
            {
                return iMaFirstDate;
            }

            DataDetail dDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());
            fsData.Seek(-3 * dataDetail.reclen, SeekOrigin.End);

            int r;
            r = fsData.Read(dDetail.iobuff, 0, dDetail.reclen);
            if (r != dDetail.reclen)
            {
                throw new Exception("Error reading Fx.DAT for " + dataDetail.reclen + " bytes");
            }
            return Convert.ToInt32(dDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Subtracts dAdj from open, high, low and close of every record dated from iFromDate
        /// through iToDate inclusive, leaving volume and open interest unchanged. For example, a
        /// close of 10.0 with dAdj 0.5 becomes 9.5.
        /// </summary>
        public void AdjustDataRec(int iFromDate, int iToDate, double dAdj)
        {
            bool bEOF = false;
            fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);

             
            while (!bEOF && fsData.Position < fsData.Length)
            {
                int r;
                
                // Each read moves the stream one record forward. The backward seek before the
                // write restores that position after rewriting, so the next pass reads the
                // following record.
                r = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
                if (r != dataDetail.reclen)
                {
                    throw new Exception("Error reading Fx.DAT for " + dataDetail.reclen + " bytes");
                }
                int iCurDate = Convert.ToInt32(dataDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));

                if (iFromDate <= iCurDate && iCurDate <= iToDate)
                {
                    dataDetail.setOpen(dataDetail.getOpen() - dAdj);
                    dataDetail.setHigh(dataDetail.getHigh() - dAdj);
                    dataDetail.setLow(dataDetail.getLow() - dAdj);
                    dataDetail.setClose(dataDetail.getClose() - dAdj);
                    fsData.Seek(-1 * dataDetail.reclen, SeekOrigin.Current);
                    fsData.Write(dataDetail.iobuff, 0, dataDetail.reclen);
                }

                // The scan stops at the first record dated after iToDate, which relies on the
                // ascending date order that AppendDataRec keeps. Dates are not changed here, so
                // the header dates are not recomputed.
                if (MStools.fromDate(dataDetail.getDate()) > iToDate)
                {
                    bEOF = true;
                 } 
            }
        }



        /// <summary>
        /// Keeps the file in date order: a newer date goes after the last older record, an equal
        /// date overwrites that record, a date older than every record goes first, and only the
        /// date part is compared.
        /// </summary>
        public void AppendDataRec(int iDate, int iTime, double dOpen, double dHigh, double dLow, double dClose, double dVolume, double dOpenInterest)
        {

            // The new record is built in the shared dataDetail buffer before the search. The
            // existing records are read into a separate buffer so the search does not overwrite
            // it.
            dataDetail.setDate(MStools.toDate(iDate));
            if (emasterDetail.getTimeFrame() == 'I')
            {
                dataDetail.setTime(MStools.toTime(iTime));
            }
            dataDetail.setOpen(dOpen);
            dataDetail.setHigh(dHigh);
            dataDetail.setLow(dLow);
            dataDetail.setClose(dClose);
            dataDetail.setVolume(dVolume);
            dataDetail.setOpenInterest(dOpenInterest);

            DataDetail dataReadDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());
            int iLength = 0;
            bool bAdded = false;

            if (fsData.Length > dataHeader.reclen)
            {
                iLength = (int)(fsData.Length - dataHeader.reclen) / dataDetail.reclen;
                for (int i = 1; i <= iLength; i++)
                {
                    int r;

                    // The search walks backwards from the newest record, where i = 1 is the last
                    // record.
                    fsData.Seek(-1 * i * dataDetail.reclen , SeekOrigin.End);
                    r = fsData.Read(dataReadDetail.iobuff, 0, dataReadDetail.reclen);
                    if (r != dataReadDetail.reclen)
                    {
                        throw new Exception("Error reading Fx.DAT for " + dataDetail.reclen + " bytes");
                    }
                    DateTime dTemp = dataReadDetail.getDate();

                    // The read has just left the stream at the end of the older record, so Insert
                    // at the current position places the new record right after it. Example: with
                    // dates day 1, day 3, day 5 and a new day 4, i = 1 reads day 5 and moves on,
                    // then i = 2 reads day 3 and inserts, giving day 1, 3, 4, 5.
                    if (dTemp.CompareTo(MStools.toDate(iDate)) < 0) //Append Next
                    {
                        fsData.Insert(dataDetail.iobuff, 0, dataDetail.reclen);
                        bAdded = true;
                        break;
                    }
                    else //Update ?
                    {
                        if (dataReadDetail.getDate().CompareTo(MStools.toDate(iDate)) == 0)
                        {
                            // An equal date replaces that record in place. bAdded stays false, so
                            // the header counts do not change.
                            fsData.Seek(-1 * i * dataDetail.reclen, SeekOrigin.End);
                            fsData.Write(dataDetail.iobuff, 0, dataDetail.reclen);
                            break;
                        }
                        if (i == iLength) // iDate < every date: insert before the first record
                        {
                            fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
                            fsData.Insert(dataDetail.iobuff, 0, dataDetail.reclen);
                            bAdded = true;
                        }
                    }     // Else go on to the older record, iDate < dTemp            
                 }
             }
             else
             {
                // With a header-only file the record is simply placed after the header.
                fsData.Seek(0, SeekOrigin.End);
                fsData.Insert(dataDetail.iobuff, 0, dataDetail.reclen);
                bAdded = true;
             }

            // The counts rise only when a record was inserted, never when one was overwritten. The
            // header dates are recomputed in both cases.
            if (bAdded)
            {
                dataHeader.setMaxRec((short)(dataHeader.getMaxRec() + 1));
                dataHeader.setLastRec((short)(dataHeader.getLastRec() + 1));
                fsData.Seek(0, SeekOrigin.Begin);
                fsData.Write(dataHeader.iobuff, 0, dataHeader.reclen);
            }
            UpdateHeaderDates(); 
            
        }

        /// <summary>
        /// Adds each element through AppendDataRec in turn, so the date-order and overwrite rules,
        /// and the header-date update, apply once per element. A null iDate does nothing, and a
        /// null iTime passes time 0 for every element. Any length mismatch throws before anything
        /// is written.
        /// </summary>
        public void AppendDataRecArray(int[] iDate, int[] iTime, double[] dOpen, double[] dHigh, double[] dLow, double[] dClose, double[] dVolume, double[] dOpenInterest)
        {
            if (iDate == null)
            {
                return;
            }
            if (iDate.Length != dOpen.Length || iDate.Length != dHigh.Length || iDate.Length != dLow.Length 
                || iDate.Length != dClose.Length || iDate.Length != dVolume.Length || iDate.Length != dOpenInterest.Length
                || (iTime != null && iDate.Length != iTime.Length))
            {
                throw new MLException("Error: BC_ARRAYS_MUST_HAVE_SAME_SIZE", E.BC_ARRAYS_MUST_HAVE_SAME_SIZE);
            }
            for (int i = 0; i < iDate.Length; i++)
            {
                if (iTime == null)
                {
                    AppendDataRec(iDate[i], 0, dOpen[i], dHigh[i], dLow[i], dClose[i], dVolume[i], dOpenInterest[i]); 
                }
                else
                {
                    AppendDataRec(iDate[i], iTime[i], dOpen[i], dHigh[i], dLow[i], dClose[i], dVolume[i], dOpenInterest[i]);   
                }
                 
            }
        }
  
        public void ChangeLastPriceRecord(int iDate, int iTime, double dOpen, double dHigh, double dLow, double dClose, double dVolume, double dOpenInterest)
        { }

        public void ChangePriceFields(int iDate, int iNewDate, int iNewTime, double dNewOpen,
                                                    double dNewHigh, double dNewLow, double dNewClose,
                                                    double dNewVolume, double dNewOpenInt)
        {
        }
        
        public void ChangePriceFieldsIntraday(int iDate, int iNewDate, int iTime, int iNewTime,
                                                     double dNewOpen, double dNewHigh, double dNewLow,
                                                     double dNewClose, double dNewVolume, double dNewOpenInt)
        { }
        


        public void ChangeSecurityRecord(string sSecSymbol, string sNewSecName, string sNewSecSymbol)
        { }
    
        /// <summary>
        /// The directory must already exist. A directory that IsMetastockDirectory accepts is
        /// refused, so an existing index is not overwritten. sDirectory is set before that check
        /// and is the base for both index paths.
        /// </summary>
        public void CreateDirectory(string sDir)
        {
            if (!Directory.Exists(sDir))
            {
                throw new MLException("Error: BC_DIRECTORY_NOT_EXIST", E.BC_DIRECTORY_NOT_EXIST);
            }
            sDirectory = sDir;
            if (IsMetastockDirectory())
            {

                throw new MLException("Error: BC_CREATION_OF_DIRECTORY_FAILED", E.BC_CREATION_OF_DIRECTORY_FAILED);
            }
            // create header file
            fsMaster = new MSFileStream(sDirectory + "\\MASTER", FileMode.Create, FileAccess.Write, FileShare.Read);
            masterHeader = new MasterHeader();
            fsMaster.Write(masterHeader.iobuff, 0, masterHeader.reclen);
            fsMaster.Close();

            fsEMaster = new MSFileStream(sDirectory + "\\EMASTER", FileMode.Create, FileAccess.Write, FileShare.Read);
            emasterHeader = new EMasterHeader();
            fsEMaster.Write(emasterHeader.iobuff, 0, emasterHeader.reclen);
            fsEMaster.Close();
       

            OpenDirectory(sDir);  // open directory
        }

        public void DeleteIntradaySecRecord(int iDate, int iTime)
        { }

        public void DeleteIntradaySecRecordEx(int iDate, int iTimeFrom, int iTimeTo)
        { }

        /// <summary>
        /// Removes Fn.DAT, Fn.DOP if present, and the security's entries in both indexes. It lowers
        /// TRN and TRF but not HRU, so AppendSecurity keeps numbering new files above every number
        /// already handed out. If the name is missing from MASTER, the EMASTER changes above have
        /// already been made when the exception is thrown.
        /// </summary>
        public void DeleteSecurity(string sSecName)
        {
            if (EMasterLocate(sSecName))
            {
                ReadMaster();
                // The open data stream is closed before the file is deleted.
                fsData.Close();
               
                File.Delete(sMaSecFileName);
                if (File.Exists(sMaDopFileName))
                {
                    File.Delete(sMaDopFileName);
                }
                fsEMaster.Seek(-1 * emasterDetail.reclen, SeekOrigin.Current);
                fsEMaster.Delete(emasterDetail.reclen);

                //Update Header
                fsEMaster.Seek(0, SeekOrigin.Begin);
                int r = fsEMaster.Read(emasterHeader.iobuff, 0, emasterHeader.reclen);
                if (r != emasterHeader.reclen)
                {
                    throw new MLException("Error reading EMASTER for " + emasterHeader.reclen + " bytes", E.BC_GENERIC);
                }
                emasterHeader.setTRN((byte)(emasterHeader.getTRN() - 1));
                fsEMaster.Seek(0, SeekOrigin.Begin);
                fsEMaster.Write(emasterHeader.iobuff, 0, emasterHeader.reclen);


            }
            else
            {
                throw new MLException("Error: BC_NAME_NOT_FOUND " + sSecName, E.BC_GENERIC);
            }
            if (MasterLocate(sSecName))
            {
                fsMaster.Delete(masterDetail.reclen);

                //Update Header
                fsMaster.Seek(0, SeekOrigin.Begin);
                int r = fsMaster.Read(masterHeader.iobuff, 0, masterHeader.reclen);
                if (r != masterHeader.reclen)
                {
                    throw new Exception("Error reading MASTER for " + masterHeader.reclen + " bytes");
                }
                masterHeader.setTRF((byte)(masterHeader.getTRF() - 1));
                fsMaster.Seek(0, SeekOrigin.Begin);
                fsMaster.Write(masterHeader.iobuff, 0, masterHeader.reclen);
            }
            else
            {
                throw new MLException("Error: BC_NAME_NOT_FOUND "+sSecName, E.BC_GENERIC);
            }
           
        }

        /// <summary>
        /// Locates the security by its current name in each index in turn and rewrites the name in
        /// place. MASTER is searched for the old name, which is still present there because only
        /// EMASTER has been changed at that point.
        /// </summary>
        public void updateSecurityName(string sSecName, string sNewSecName)
        {
            if (EMasterLocate(sSecName))
            {
                emasterDetail.setFileName(sNewSecName);
                fsEMaster.Write(emasterDetail.iobuff, 0, emasterDetail.reclen);
            }
            else
            {
                throw new MLException("Error: EMASTER BC_NAME_NOT_FOUND " + sSecName, E.BC_GENERIC);
            }
            if (MasterLocate(sSecName))
            {
                masterDetail.setFileName(sNewSecName);
                fsMaster.Write(masterDetail.iobuff, 0, masterDetail.reclen);
            }
            else
            {
                throw new MLException("Error: MASTER BC_NAME_NOT_FOUND " + sSecName, E.BC_GENERIC);
            }

        }

        /// <summary>
        /// Refuses a symbol that already exists before changing anything. Otherwise it finds the
        /// entry by security name in both indexes and rewrites the symbol in each.
        /// </summary>
        public void updateSecuritySymbol(string sSecName, string sNewSecSymbol)
        {
            if (bSymbolExists(sNewSecSymbol))
            {
                throw new MLException("Error: BC_SYMBOLS_EXISTED", E.BC_GENERIC);
            }
           if (EMasterLocate(sSecName))
            {
                emasterDetail.setSymbol(sNewSecSymbol);
                fsEMaster.Write(emasterDetail.iobuff, 0, emasterDetail.reclen);
            }
            else
            {
                throw new MLException("Error: BC_NAME_NOT_FOUND " + sSecName, E.BC_GENERIC);
            }
            if (MasterLocate(sSecName))
            {
                masterDetail.setSymbol(sNewSecSymbol);
                fsMaster.Write(masterDetail.iobuff, 0, masterDetail.reclen);
            }
            else
            {
                throw new MLException("Error: BC_NAME_NOT_FOUND " + sSecName, E.BC_GENERIC);
            }                       
        }

        public void DeleteSecurities(string[] sSecuritySymbols)       
        { }

        public void DeleteSecRecord(int iDate)
        { }

        public void Sort()
        { }

        public void SortEx()
        { }

        public void Split(float fRatio, float fRatio2)
        { }
        
        public void Split(float fRatio, float fRatio2, bool bSplitVolume)
        { }
        
    }

    #endregion
}
