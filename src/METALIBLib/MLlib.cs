using System;
using System.IO;
using System.Globalization;
using MSUtility;
using MSFileLayout;

namespace METALIBLib
{
	/// <summary>
	/// Defines the error codes used by METALIB.
	/// WinError.h is a predefined list. The last error number 900 may used by METALIB.
	/// BC_<facility>_<error>
	/// If new sets of errorcodes are defined, extend the enumeration
	/// </summary>
 	public class E
	{
		// All errors are prefixed with BC_
		// Basic errors need to be translated into more meaningfull WS_ errors in the User Interface

		// File errors
		public static int BC_FILE_NAME_NOT_FOUND			= 1601;
		public static int BC_SECURITY_SYMBOL_NOT_FOUND		= 1602;
		public static int BC_SECURITY_NAME_NOT_FOUND		= 1603;
		public static int BC_DATE_NOT_FOUND					= 1604;
		public static int BC_INVALID_DATE					= 1605;
		public static int BC_CREATION_OF_DIRECTORY_FAILED	= 1606;
		public static int BC_DUPLICATE_RECORD				= 1607;
		public static int BC_NO_DIRECTORY_OPENED			= 1608;
		public static int BC_DIRECTORY_NOT_EXIST			= 1609;
		public static int BC_INVALID_SECURITY_NAME			= 1610;
		public static int BC_INVALID_SYMBOL					= 1611;
		public static int BC_TOO_MUCH_SEC_FILES				= 1612;
		public static int BC_FILE_IS_USED_BY_ANOTHER_APP	= 1613;
		public static int BC_INVALID_TIME_FRAME				= 1614;
		public static int BC_ONLY_FOR_US_MARKET				= 1616;
		public static int BC_CONTAINS_NO_METASTOCK_FILES	= 1617;
		public static int BC_FAILED_TO_DEL_PRICE_RECORD		= 1618;
		public static int BC_FAILED_TO_CHANGE_PRICE_RECORD	= 1619;
		public static int BC_ARRAYS_MUST_HAVE_SAME_SIZE		= 1620;
		public static int BC_COPYRIGHT_STRING_TOO_LONG		= 1621;
		public static int BC_NO_QUOTES_AVAILABLE			= 1622;
		public static int BC_PRICE_RECORD_ALREADY_EXISTS	= 1623;

		// Internet errors
		public static int BC_FAILED_TO_DIAL_UP				= 1630;
		public static int BC_SERVER_NOT_CONNECTED			= 1631;
		public static int BC_FAILED_TO_HANG_UP				= 1632;
		public static int BC_CONNECTION_NAME_NOT_FOUND		= 1633;

		// GUI errors (SearchDlg, ProgressBar)
		public static int BC_PROGRESSBAR_FAILED				= 1635;
		public static int BC_SEARCH_DIALOG_FAILED			= 1636;

		// DOS error codes
		public static int BC_DISK_FULL						= 1650;
		public static int BC_TOO_MANY_OPEN_FILES			= 1651;
		public static int BC_ACCESS_DENIED					= 1652;
		public static int BC_LOCK_VIOLATION					= 1653;
		public static int BC_SHARING_VIOLATION				= 1654;
		public static int BC_HARD_IO						= 1655;
		public static int BC_INVALID_FILE					= 1656;
		public static int BC_FILE_NOT_FOUND					= 1657;
		public static int BC_BAD_PATH						= 1658;
		public static int BC_BAD_SEEK						= 1659;
		public static int BC_GENERIC						= 1660;
	};

	/// <summary>
	/// Use this exception to signal METALIB errors only.
	/// </summary>
	public class MLException : Exception
	{
		/// <summary>
		/// The HResult carries the METALIB code, so callers can test it against the E constants.
		/// </summary>
		public MLException(string message, int MLerr) : base(message)
		{
			// Codes of zero or below keep the base HResult, so only positive METALIB codes are
			// exposed.
			if (MLerr > 0)
			{
				HResult = MLerr;
			}
		}
	}; // MLException

	/// <summary>
	/// Definitions needed for METALIB classes MLReaderClass and MLWriterClass.
	/// </summary>
	public class MLCommonClass
	{
		protected MSFileStream fsMaster;  // no more public
		protected MSFileStream fsEMaster; // no more public
		protected MSFileStream fsData;    // no more public
		protected MasterHeader masterHeader;   // no more public
		protected MasterDetail masterDetail;   // no more public
		protected EMasterHeader emasterHeader; // no more public
		protected EMasterDetail emasterDetail; // no more public
		protected DataHeader dataHeader;       // no more public
		protected DataDetail dataDetail;       // no more public

		// properties
		public string sDirectory = "";
		public int    iMaFirstDate;
		public int    iMaLastDate;
		public int    iMaNrFields;
		public string sMaEndTime = "";
		public string sMaStartTime = "";
		public PERIODICITY MaPeriodicity = PERIODICITY.Daily;
		public Interval MaInterval;
		public string sMaSecName = "";
		public string sMaSecSymbol = "";
		public string sMaSecFileName = "";
		public string sMaDopFileName = "";
		public int iMaRecords = 0;
		public int iMaRecordsLeft = 0; // nr of records left on this file
		public string sDopFileName = "";
		public int iSeRecordsLeft;     // nr of records left on this file
		public int iSeRecords;         // nr of records on this file

		// constructor
		public MLCommonClass()
		{
			masterHeader = new MasterHeader();
			masterDetail = new MasterDetail();
			emasterHeader = new EMasterHeader();
			emasterDetail = new EMasterDetail();
		}

		// destructor
		~MLCommonClass()
		{
			if (fsMaster != null) fsMaster.Close();
			if (fsEMaster != null) fsEMaster.Close();
			if (fsData != null) fsData.Close();
		}

		/// <summary>
		/// Verifies if the Directory is really a MetaStock directory.
		/// </summary>
		public bool IsMetastockDirectory()
		{	
			if (File.Exists(sDirectory + @"\EMASTER")) return true;
			return false;
		} // IsMetastockDirectory

		/// <summary>
		/// Determines if a security (with the given symbol) exists.
		/// </summary>
		public bool bSymbolExists(string sSymbol)
		{
			bool bFound = false;
			long lOldPosition = fsEMaster.Position;

			// Skips the header. Entries start one header length into the file.
			fsEMaster.Seek(emasterHeader.reclen, SeekOrigin.Begin);

			EMasterDetail emd = new EMasterDetail(); // create a temporary EMasterDetail object
			while((fsEMaster.Position < fsEMaster.Length) && (!bFound))
			{
				// This scan uses its own record object so emasterDetail, which holds the current
				// security, is not overwritten.
				int iRead = fsEMaster.Read(emd.iobuff, 0, emd.reclen);
				if (iRead != emd.reclen)
				{
					throw new MLException("Error reading EMASTER for " + emd.reclen.ToString() + " bytes", E.BC_GENERIC);
				}

				if (emd.getSymbol() == sSymbol) bFound = true;
			}
      
			// Restores the caller's position, so this check can run in the middle of a sequential
			// ReadMaster walk without disturbing it.
			fsEMaster.Seek(lOldPosition, SeekOrigin.Begin); // reset file position
			return bFound;
		} // bSymbolExists

		/// <summary>
		/// Locates a given security in the EMASTER by its securityname.
		/// </summary>
		/// <param name="securityName">max 19 chars.</param>
		protected bool EMasterLocate(string sSecurityName)
		{
			// position to first record in EMASTER
			fsEMaster.Seek(emasterHeader.reclen, SeekOrigin.Begin);

			while(fsEMaster.Position < fsEMaster.Length) // write every entry in the shares file
			{
				int iRead = fsEMaster.Read(emasterDetail.iobuff, 0, emasterDetail.reclen);
				if (iRead != emasterDetail.reclen)
				{
					throw new Exception("Error reading EMASTER for " + emasterDetail.reclen.ToString() + " bytes");
				}

				if (sSecurityName == emasterDetail.getFileName())
				{
					// Steps back so the caller's next ReadMaster reads the matching record. This
					// match is exact, unlike MasterLocate.
					fsEMaster.Seek(-1*emasterDetail.reclen, SeekOrigin.Current);
					return true;
				}
			}

			return false;
		} // EMasterLocate

		/// <summary>
		/// Locates a given security in the MASTER by its securityname.
		/// </summary>
		/// <param name="securityName">max 19 chars.</param>
		protected bool MasterLocate(string sSecurityName)
		{
			// position to first record in MASTER
			fsMaster.Seek(masterHeader.reclen, SeekOrigin.Begin);
			while(fsMaster.Position < fsMaster.Length) // write every entry in the shares file
			{
				int iRead = fsMaster.Read(masterDetail.iobuff, 0, masterDetail.reclen);
				if (iRead != masterDetail.reclen)
				{
					throw new Exception("Error reading MASTER for " + masterDetail.reclen.ToString() + " bytes");
				}

				// This is a prefix match against the stored name with trailing blanks trimmed. A
				// stored "IBM" matches "IBM CORP", and the first such record in file order wins.
				if (sSecurityName.StartsWith(masterDetail.getFileName().TrimEnd()))
				{
					// Steps back one record so the stream sits at the start of the match and the
					// next read returns that record again.
					fsMaster.Seek(-1*masterDetail.reclen, SeekOrigin.Current);
					return true;
				}
			}

			return false;
		} // MasterLocate

		/// <summary>
		/// Reads a record from EMASTER and fills the internal variables.
		/// </summary>
		public void ReadMaster()
		{
			int iRead = fsEMaster.Read(emasterDetail.iobuff, 0, emasterDetail.reclen);
			if (iRead != emasterDetail.reclen)
			{
				throw new MLException("Error reading EMASTER for " + emasterHeader.reclen.ToString() + " bytes", E.BC_GENERIC);
			}

			DateTime dtmTemp;
			dtmTemp = emasterDetail.getEndTradeTime();
			// Times are kept as HHmmss strings built with invariant culture, so 9:30 becomes
			// "093000" whatever the machine locale.
			sMaEndTime = dtmTemp.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo);
			dtmTemp = emasterDetail.getBegTradeTime();
			sMaStartTime = dtmTemp.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo);
			sMaSecName = emasterDetail.getFileName();
			sMaSecSymbol = emasterDetail.getSymbol();
			sMaSecFileName = sDirectory + @"\F" + emasterDetail.getFileNumber() + ".DAT";
			sMaDopFileName = sDirectory + @"\F" + emasterDetail.getFileNumber() + ".DOP";
			dtmTemp = emasterDetail.getFirstDate();
			// Dates are kept as yyyyMMdd integers, so 15 March 2004 becomes 20040315. Comparing
			// them as integers then gives date order.
			iMaFirstDate = Convert.ToInt32(dtmTemp.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			dtmTemp = emasterDetail.getLastDate();
			iMaLastDate = Convert.ToInt32(dtmTemp.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			iMaNrFields = emasterDetail.getNumberOfFields();

			// Intervals not listed here leave MaInterval at its value from the previous record, so
			// it only means something for listed values or once the time frame below resets it.
			switch (emasterDetail.getTimeInterval())
			{
				case 0:
					MaInterval = Interval.Tick;
					break;
				case 1:
					MaInterval = Interval.Min1;
					break;
				case 5:
					MaInterval = Interval.Min5;
					break;
				case 6:
					MaInterval = Interval.Min6;
					break;
				case 10:
					MaInterval = Interval.Min10;
					break;
				case 15:
					MaInterval = Interval.Min15;
					break;
				case 20:
					MaInterval = Interval.Min20;
					break;
				case 30:
					MaInterval = Interval.Min30;
					break;
				case 60:
					MaInterval = Interval.Min60;
					break;
			};
                
			// This runs after the interval switch on purpose. Daily, weekly and monthly securities
			// have no interval, so they force Interval.None whatever the interval byte held. An
			// unlisted time frame leaves MaPeriodicity unchanged.
			switch (emasterDetail.getTimeFrame())
			{
				case 'I':
					MaPeriodicity = PERIODICITY.Intraday;
					break;
				case 'D':
					MaPeriodicity = PERIODICITY.Daily;
					MaInterval = Interval.None;
					break;
				case 'W':
					MaPeriodicity = PERIODICITY.Weekly;
					MaInterval = Interval.None;
					break;
				case 'M':
					MaPeriodicity = PERIODICITY.Monthly;
					MaInterval = Interval.None;
					break;
			};
		
			// The count is taken over the whole EMASTER file after its header, so it stays the
			// same however far the scan has gone. For example, a 192-byte header and 192-byte
			// records in a 1152-byte file give (1152 - 192) / 192 = 5 records.
			iMaRecords = (int)(fsEMaster.Length - emasterHeader.reclen)/emasterDetail.reclen;
			// This is measured after the read, so the record just loaded is not counted. After the
			// first of 5 records this gives 4.
			iMaRecordsLeft = (int)(fsEMaster.Length - fsEMaster.Position)/emasterDetail.reclen;
		} // ReadMaster

		/// <summary>
		/// Stores the needed info when a directory is opened.
		/// </summary>
		/// <param name="sDir">Directory name (max 64 chars).</param>
		public void OpenDirectory(string sDir, FileAccess access, FileShare share)
		{
			if (!Directory.Exists(sDir))
				throw new MLException("Error: BC_DIRECTORY_NOT_EXIST" + ">" + sDir, E.BC_DIRECTORY_NOT_EXIST);

			// step 0 open the directory
			sDirectory = sDir; // internal variable

			// step 1 verify
			if (!IsMetastockDirectory()) return;

			// step 2 open the master file
			if (fsMaster != null) fsMaster.Close();
			fsMaster = new MSFileStream(sDirectory + @"\MASTER", FileMode.Open, access, share);
			// Both index files are left positioned at their first entry, ready for sequential
			// ReadMaster calls.
			fsMaster.Seek(masterHeader.reclen, SeekOrigin.Begin);

			// step 3 open the EMaster file
			if (fsEMaster != null) fsEMaster.Close();
			fsEMaster = new MSFileStream(sDirectory + @"\EMASTER", FileMode.Open, access, share);
			fsEMaster.Seek(emasterHeader.reclen, SeekOrigin.Begin);
			// Gives the number of securities listed in EMASTER, and all of them are still left to
			// read at this point.
			iMaRecords = (int)(fsEMaster.Length - emasterHeader.reclen)/emasterDetail.reclen;
			iMaRecordsLeft = (int)(fsEMaster.Length - fsEMaster.Position)/emasterDetail.reclen;
		} // OpenDirectory

		/// <summary>
		/// Reinitializes the stored variables.
		/// </summary>
		public void CloseDirectory()
		{
			// step 1 directory name
			sDirectory = "";

			// step 2 master file
			if (fsMaster != null) fsMaster.Close();

			// step 3 emaster file
			if (fsEMaster != null) fsEMaster.Close();

			// step 4 seafile
			if (fsData != null) fsData.Close();
		} // CloseDirectory

		/// <summary>
		/// Opens a security by its filename in the current directory.
		/// </summary>
		/// <param name="sFileName">F1, F2 .. etc (max 8 chars).</param>
		protected void OpenSecurityByFilename(string sFileName, FileAccess access, FileShare share)
		{
			throw new Exception("Method OpenSecurityByFilename not implemented yet!!!");
		}

		/// <summary>
		/// Opens a security by its name (IBM, DELL .. etc) in the current directory.
		/// </summary>
		/// <param name="sSecurityName">max 19 chars.</param>
		protected void OpenSecurityByName(string sSecurityName, FileAccess access, FileShare share)
		{
			bool bFound = false;

			// step 1 search the security
			fsEMaster.Seek(emasterHeader.reclen, SeekOrigin.Begin);
			while((fsEMaster.Position < fsEMaster.Length) && (!bFound))
			{
				// ReadMaster must run before the match test. It fills sMaSecFileName, which the
				// data file open below depends on.
				ReadMaster(); // one line in EMaster

				if (emasterDetail.getFileName() == sSecurityName)
					bFound = true;
			};
			// After a miss the EMASTER position is at end of file and the sMa fields hold the last
			// entry, not the requested one.
			if (!bFound) throw new MLException("Error: BC_SECURITY_NAME_NOT_FOUND" + ">" + sSecurityName, E.BC_SECURITY_NAME_NOT_FOUND);

			// step 2 read the datafile
			dataHeader = new DataHeader(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());
			dataDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());

			if (fsData != null) fsData.Close();
			fsData = new MSFileStream(sMaSecFileName, FileMode.Open, access, share);
			int iRead = fsData.Read(dataHeader.iobuff, 0, dataHeader.reclen);
			if (iRead != dataHeader.reclen)
			{
				throw new MLException("Error reading " + sMaSecFileName + " for " + dataHeader.reclen.ToString() + " bytes", E.BC_GENERIC);
			}

			// locate and read FirstDate and LastDate
			fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
			// A data file holding only its header has no price records. The last date becomes 0
			// and the first date keeps the value read from EMASTER.
			if (fsData.Length <= dataHeader.reclen)
			{
				iMaLastDate = 0;
			}
			else
			{
				// read the first record
				DataDetail dataDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());  // additional object needed to get the first date and last date
				iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
				if (iRead != dataDetail.reclen)
				{
					throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen.ToString() + " bytes");
				}
				iMaFirstDate = Convert.ToInt32(dataDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));

				// read the last record
				fsData.Seek(-1*dataDetail.reclen, SeekOrigin.End);
				iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
				if (iRead != dataDetail.reclen)
				{
					throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen.ToString() + " bytes");
				}
				iMaLastDate = Convert.ToInt32(dataDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			}
			// Returns to the first price record so reading starts at the oldest data.
			fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
			// Each field takes 4 bytes. With 7 fields a record is 28 bytes, so a 308-byte file
			// with a 28-byte header holds (308 - 28) / 28 = 10 records.
			iSeRecords = (int)(fsData.Length - (dataHeader.reclen))/(4*emasterDetail.getNumberOfFields());
			iSeRecordsLeft = (int)(fsData.Length - fsData.Position)/(4*emasterDetail.getNumberOfFields());
		}

		/// <summary>
		/// Opens a security by its symbol (IBM, DELL .. etc) in the current directory.
		/// </summary>
		protected void OpenSecurityBySymbol(string sSecuritySymbol, FileAccess access, FileShare share)
		{
			bool bFound = false;

			// step 1 search the security
			fsEMaster.Seek(emasterHeader.reclen, SeekOrigin.Begin);
			while((fsEMaster.Position < fsEMaster.Length) && (!bFound))
			{
				// Same search as by name but on the symbol. ReadMaster fills the file names this
				// open relies on.
				ReadMaster(); // one line in EMaster

				if (emasterDetail.getSymbol() == sSecuritySymbol)
					bFound = true;
			};
			if (!bFound) throw new MLException("Error: BC_SECURITY_SYMBOL_NOT_FOUND" + ">" + sSecuritySymbol, E.BC_SECURITY_SYMBOL_NOT_FOUND);

			// step 2 read the datafile
			dataHeader = new DataHeader(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());
			dataDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());

			if (fsData != null) fsData.Close();
			fsData = new MSFileStream(sMaSecFileName, FileMode.Open, access, share);
			int iRead = fsData.Read(dataHeader.iobuff, 0, dataHeader.reclen);
			if (iRead != dataHeader.reclen)
			{
				throw new MLException("Error reading " + sMaSecFileName + " for " + dataHeader.reclen.ToString() + " bytes", E.BC_GENERIC);
			}

			// locate and read FirstDate and LastDate
			fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
			// When there are no price records the last date becomes 0 and the first date stays as
			// EMASTER gave it.
			if (fsData.Length <= dataHeader.reclen)
			{
				iMaLastDate = 0;
			}
			else
			{
				// read the first record
				DataDetail dataDetail = new DataDetail(emasterDetail.getNumberOfFields(), emasterDetail.getTimeFrame());  // additional object needed to get the first date and last date
				iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
				if (iRead != dataDetail.reclen)
				{
					throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen.ToString() + " bytes");
				}
				iMaFirstDate = Convert.ToInt32(dataDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));

				// read the last record
				fsData.Seek(-1*dataDetail.reclen, SeekOrigin.End);
				iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
				if (iRead != dataDetail.reclen)
				{
					throw new Exception("Error reading Fx.DAT for " + dataHeader.reclen.ToString() + " bytes");
				}
				iMaLastDate = Convert.ToInt32(dataDetail.getDate().ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			}
			// Leaves the stream at the first price record.
			fsData.Seek(dataHeader.reclen, SeekOrigin.Begin);
			// Record width is 4 bytes per field, as in OpenSecurityByName.
			iSeRecords = (int)(fsData.Length - (dataHeader.reclen))/(4*emasterDetail.getNumberOfFields());
			iSeRecordsLeft = (int)(fsData.Length - fsData.Position)/(4*emasterDetail.getNumberOfFields());
		}
	}; // MLCommonClass

	/// <summary>
	/// Contains all definitions for METALIB to used by a DLL.
	/// </summary>
	public class MLReaderClass : MLCommonClass
	{
		// properties
		public double[] dSeAOpen;
		public double[] dSeAHigh;
		public double[] dSeALow;
		public double[] dSeAClose;
		public double[] dSeAVolume;
		public double[] dSeAOpenInt;
		public int[] iSeADate;
		public int[] iSeATime;
		public double dSeOpen;
		public double dSeHigh;
		public double dSeLow;
		public double dSeClose;
		public double dSeVolume;
		public double dSeOpenInt;
		public int iSeDate;
		public int iSeTime;
		public int iStartIndex;

		// constructor
		public MLReaderClass()
		{}

		// destructor
		~MLReaderClass()
		{}

		/// <summary>
		/// Opens a MetaStock directory.
		/// </summary>
		/// <param name="sDir">Directory name (max 64 chars).</param>
		public void OpenDirectory(string sDir)
		{
			// Opens read-only but shares read and write, so another application can keep updating
			// the files while they are read.
			OpenDirectory(sDir, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Sets the round parameter of MSTools.
		/// </summary>
		public void iRound(int dec)
		{
			// set the round parameter of MStools
			MStools.setRound(dec);
		}

    /// <summary>
    /// Opens a security by its filename in the current directory.
    /// </summary>
    /// <param name="sFileName">F1, F2 .. etc (max 8 chars).</param>
    public void OpenSecurityByFilename(string sFileName)
    {
			OpenSecurityByFilename(sFileName, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Opens a security by its name (IBM, DELL .. etc) in the current directory.
		/// </summary>
		/// <param name="sSecurityName">max 19 chars.</param>
		public void OpenSecurityByName(string sSecurityName)
		{
			OpenSecurityByName(sSecurityName, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Opens a security by its symbol (IBM, DELL .. etc) in the current directory.
		/// </summary>
		public void OpenSecurityBySymbol(string sSecuritySymbol)
		{
			OpenSecurityBySymbol(sSecuritySymbol, FileAccess.Read, FileShare.ReadWrite);
		}
		
		/// <summary>
		/// Reinitializes the stored variables.
		/// </summary>
		public void CloseSecurity()
		{
			// step 5 datafile
			fsData.Close();
		} // CloseSecurity

		/// <summary>
		/// Reads one record from the data file (filldata...DATE, TIME, OPEN .. etc).
		/// </summary>
		public void ReadDay()
		{
			// The stream must be at a record boundary. Seek and the SeekTo methods keep it there,
			// and a short read at end of file throws.
			int iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
			if (iRead != dataDetail.reclen)
			{
				throw new MLException("Error reading " + sMaSecFileName + " for " + emasterHeader.reclen.ToString() + " bytes", E.BC_GENERIC);
			}

			// fill in the variables
			DateTime dtmTemp;
			dtmTemp = dataDetail.getDate();
			iSeDate = Convert.ToInt32(dtmTemp.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			// Records left is computed after the read, so it excludes the record just returned. It
			// reaches 0 on the last one.
			iSeRecords = (int)(fsData.Length - (dataHeader.reclen))/(4*emasterDetail.getNumberOfFields());
			iSeRecordsLeft = (int)(fsData.Length - fsData.Position)/(4*emasterDetail.getNumberOfFields());
			dtmTemp = dataDetail.getTime();
			iSeTime = Convert.ToInt32(dtmTemp.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
			dSeOpen = dataDetail.getOpen();
			dSeHigh = dataDetail.getHigh();
			dSeLow = dataDetail.getLow();
			dSeClose = dataDetail.getClose();
			dSeVolume = dataDetail.getVolume();
			dSeOpenInt = dataDetail.getOpenInterest();
		} // ReadDay

		/// <summary>
		/// Reads all records from the data file (filldata...DATE[], TIME[], OPEN[] .. etc).
		/// Even an empty file is accepted
		/// </summary>
		public void ReadDayArray()
		{
			// This depends on iSeRecords from the last open or ReadDay. With no records the arrays
			// become null rather than empty.
			if (iSeRecords > 0)
			{
				dSeAOpen  = new double[iSeRecords];
				dSeAHigh  = new double[iSeRecords];
				dSeALow   = new double[iSeRecords];
				dSeAClose = new double[iSeRecords];
				dSeAVolume = new double[iSeRecords];
				dSeAOpenInt = new double[iSeRecords];
				iSeADate  = new int[iSeRecords];
				iSeATime  = new int[iSeRecords];

				// Reading always restarts at the first record, whatever position ReadDay left.
				SeekToBegin();

				int iCounter = 0;
				// Fills the arrays in file order with the date and time as yyyyMMdd and HHmmss
				// integers. The index matches across all eight arrays.
				while(fsData.Position < fsData.Length && iCounter < iSeRecords) // write every entry in the Fx.DAT file
				{
					int iRead = fsData.Read(dataDetail.iobuff, 0, dataDetail.reclen);
					if (iRead != dataDetail.reclen)
					{
						throw new MLException("Error reading " + fsData.Name + " for " + dataDetail.reclen.ToString() + " bytes", E.BC_GENERIC);
					}

					// fill in the variables
					dSeAOpen[iCounter]  = dataDetail.getOpen();
					dSeAHigh[iCounter]  = dataDetail.getHigh();
					dSeALow[iCounter]   = dataDetail.getLow();
					dSeAClose[iCounter] = dataDetail.getClose();
					dSeAVolume[iCounter] = dataDetail.getVolume();
					dSeAOpenInt[iCounter] = dataDetail.getOpenInterest();
					DateTime dtmTemp;
					dtmTemp = dataDetail.getDate();
					iSeADate[iCounter]  = Convert.ToInt32(dtmTemp.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
					dtmTemp = dataDetail.getTime();
					// The counter advances here only, after every field for this record is stored.
					iSeATime[iCounter++]  = Convert.ToInt32(dtmTemp.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
				}
			}
			else
			{
				dSeAOpen = null;
				dSeAHigh = null;
				dSeALow = null;
				dSeAClose = null;
				dSeAVolume = null;
				dSeAOpenInt = null;
				iSeADate = null;
				iSeATime = null;
			}
		} // ReadDayArray

		/// <summary>
		/// Skips n records in the data file.
		/// </summary>
		/// <param name="iNrOfDays">nr of days to skip (+ and - allowed).</param>
		public void Seek(int iNrOfDays)
		{
			// seek on the file for delta days
			fsData.Seek(iNrOfDays*(iMaNrFields*4), SeekOrigin.Current);
		} // Seek

		/// <summary>
		/// Positions the data file at the first record.
		/// </summary>
		public void SeekToBegin()
		{
			// seek to the first record
			fsData.Seek(iMaNrFields*4, SeekOrigin.Begin);
			iSeRecordsLeft = (int)(fsData.Length - fsData.Position)/(4*emasterDetail.getNumberOfFields());
		} // SeekToBegin

		/// <summary>
		/// Positions the data file at a given date.
		/// </summary>
		/// <param name="sDate">a date in the format yyyyMMdd.</param>
		public void SeekToDate(string sDate)
		{
			throw new Exception("Method SeekToDate not implemented yet!!!");
		} // SeekToDate

		/// <summary>
		/// Positions the data file after the last record.
		/// </summary>
		public void SeekToEnd()
		{
			// seek to the end of the file
			fsData.Seek(0, SeekOrigin.End);
			iSeRecordsLeft = (int)(fsData.Length - fsData.Position)/(4*emasterDetail.getNumberOfFields());
		} // SeekToEnd

		/// <summary>
		/// Positions the data file at the nearest or later date.
		/// Use this routine to position the file when other files are also involved.
		/// </summary>
		/// <param name="sDate">a date in the format yyyyMMdd.</param>
		/// <param name="bUp">pass "TRUE" if you want a later date.</param>
		public void SeekToNearestDate(string sDate, bool bUp)
		{
			throw new Exception("Method SeekToNearestDate not implemented yet!!!");
		} // SeekToNearestDate
	}; // MLReaderClass
}
