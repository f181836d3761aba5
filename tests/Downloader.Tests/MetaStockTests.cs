/*
 * Exercises the MetaStock file library end to end, in a fresh temp folder per test. MLWriterClass
 * creates a folder with its MASTER and EMASTER index files, adds securities and writes price
 * records. MLReaderClass or raw byte reads then check what reached disk. Helpers build a folder,
 * append day records whose prices come from the date, reopen a security with its records loaded,
 * and read one 53-byte MASTER entry. Errors are checked by comparing the MLException HResult with
 * the E codes.
 */
using System;
using System.IO;
using METALIBLib;
using MSFileLayout;
using MSUtility;
using Xunit;

namespace Downloader.Tests
{
	public class MetaStockTests
	{
		private static MLWriterClass NewFolder(out string sDirectory)
		{
			sDirectory = TestFolder.Create();
			MLWriterClass writer = new MLWriterClass();
			writer.CreateDirectory(sDirectory);
			return writer;
		}

		/// <summary>
		/// Fails the test unless the action throws MLException, and returns its HResult so callers
		/// can compare it with an E code.
		/// </summary>
		private static int Code(Action action)
		{
			return Assert.Throws<MLException>(() => action()).HResult;
		}

		/// <summary>
		/// Adds one record per date with prices taken from the date's last two digits. For example,
		/// 20240103 gives open 3, high 4, low 2, close 3.5, volume 1000 and open interest 0, so
		/// later asserts can predict every field.
		/// </summary>
		private static void Append(MLWriterClass writer, params int[] dates)
		{
			foreach (int iDate in dates)
				writer.AppendDataRec(iDate, 0, iDate % 100, iDate % 100 + 1, iDate % 100 - 1, iDate % 100 + 0.5, 1000, 0);
		}

		/// <summary>
		/// Opens the folder, selects the security by symbol and loads its records into the reader's
		/// iSeA arrays; an unknown symbol throws here.
		/// </summary>
		private static MLReaderClass Open(string sDirectory, string sSymbol)
		{
			MLReaderClass reader = new MLReaderClass();
			reader.OpenDirectory(sDirectory);
			reader.OpenSecurityBySymbol(sSymbol);
			reader.ReadDayArray();
			return reader;
		}

		/// <summary>
		/// Reads MASTER entry iEntry at offset 53 * iEntry. Entry 0 is the header, so the first
		/// security is entry 1. FileShare.ReadWrite lets this open succeed while another handle has
		/// the file open for writing.
		/// </summary>
		private static MasterDetail MasterEntry(string sDirectory, int iEntry)
		{
			MasterDetail detail = new MasterDetail();
			using (FileStream fs = new FileStream(Path.Combine(sDirectory, "MASTER"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				fs.Seek(53 * iEntry, SeekOrigin.Begin);
				fs.Read(detail.iobuff, 0, 53);
			}
			return detail;
		}

		[Fact]
		public void Tools_ConvertDatesAndNumbersAsTheFilesStoreThem()
		{
			// toDate takes both the eight-digit form and the stored form, which is the date minus
			// 19000000. So 20240315 and 1240315 both give 15 March 2024, and 800101 gives 1
			// January 1980.
			Assert.Equal(new DateTime(2024, 3, 15), MStools.toDate(20240315));
			Assert.Equal(new DateTime(2024, 3, 15), MStools.toDate(1240315));
			Assert.Equal(new DateTime(1980, 1, 1), MStools.toDate(800101));
			// Zero only has to pass without an exception; its result isn't checked.
			MStools.toDate(0);
			Assert.Equal(1240315, MStools.fromDate(new DateTime(2024, 3, 15)));
			Assert.Equal(93005, MStools.fromTime(MStools.toTime(93005)));

			// putMBFloat writes four bytes at the given offset. The expected array is the exact
			// layout for 1.0 and -2.5, and the round trips below show that 1240315 and zero come
			// back unchanged.
			byte[] buf = new byte[8];
			MStools.putMBFloat(buf, 0, 1.0f);
			MStools.putMBFloat(buf, 4, -2.5f);
			Assert.Equal(new byte[] { 0, 0, 0, 0x81, 0, 0, 0xA0, 0x82 }, buf);
			MStools.putMBFloat(buf, 0, 1240315);
			Assert.Equal(1240315f, MStools.getMBFloat(buf, 0));
			MStools.putMBFloat(buf, 4, 0);
			Assert.Equal(0f, MStools.getMBFloat(buf, 4));

			// writeASCIZString cuts a value to the field width and pads a short one with zero
			// bytes. writeASCIIString pads with spaces, which readASCIIString returns as they are.
			MStools.writeASCIZString(buf, 0, 4, "ABCDEF");
			Assert.Equal("ABCD", MStools.readASCIIString(buf, 0, 4));
			MStools.writeASCIZString(buf, 0, 4, "AB");
			Assert.Equal(new byte[] { 65, 66, 0, 0 }, new byte[] { buf[0], buf[1], buf[2], buf[3] });
			MStools.writeASCIIString(buf, 0, 4, "AB");
			Assert.Equal("AB  ", MStools.readASCIIString(buf, 0, 4));
		}

		[Fact]
		public void FileStream_InsertsAndDeletesInTheMiddle()
		{
			string sFile = Path.Combine(TestFolder.Create(), "F.DAT");
			using (MSFileStream fs = new MSFileStream(sFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
			{
				fs.Write(new byte[] { 1, 2, 5, 6 }, 0, 4);
				fs.Seek(2, SeekOrigin.Begin);
				// Trace: after writing 1,2,5,6, inserting bytes 1..2 of {9,3,4} at position 2
				// gives 1,2,3,4,5,6 and leaves the position after the inserted bytes. Deleting two
				// bytes at position 1 then removes 2 and 3 and keeps the position at 1.
				fs.Insert(new byte[] { 9, 3, 4 }, 1, 2);
				Assert.Equal(4, fs.Position);
				fs.Seek(1, SeekOrigin.Begin);
				fs.Delete(2);
				Assert.Equal(1, fs.Position);
			}
			Assert.Equal(new byte[] { 1, 4, 5, 6 }, File.ReadAllBytes(sFile));
		}

		[Fact]
		public void CreateDirectory_MakesAndOpensAFolder_RefusesMissingAndExisting()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			// A new folder holds one 192-byte EMASTER record and one 53-byte MASTER record, the
			// headers, and already accepts securities.
			Assert.True(writer.IsMetastockDirectory());
			Assert.Equal(192, new FileInfo(Path.Combine(sDirectory, "EMASTER")).Length);
			Assert.Equal(53, new FileInfo(Path.Combine(sDirectory, "MASTER")).Length);
			writer.AppendSecurity("ABC", "ABC Corp", "D");

			// A missing folder and a folder that was already set up are refused with different
			// codes.
			Assert.Equal(E.BC_DIRECTORY_NOT_EXIST, Code(() => new MLWriterClass().CreateDirectory(Path.Combine(sDirectory, "none"))));
			Assert.Equal(E.BC_CREATION_OF_DIRECTORY_FAILED, Code(() => new MLWriterClass().CreateDirectory(sDirectory)));
		}

		[Fact]
		public void AppendSecurity_AddsEntriesAndFiles_RefusesAnExistingSymbol()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			// Periodicity can be passed as the PERIODICITY enum or as a one-letter string, and the
			// first date is optional.
			writer.AppendSecurity("ABC", "ABC Corp", PERIODICITY.Daily, new DateTime(2024, 1, 2));
			writer.AppendSecurity("WK", "Weekly Sixteen16", PERIODICITY.Weekly);
			writer.AppendSecurity("LONGNAME", "A name longer than sixteen", "M");
			// A second security with an existing symbol is refused even when its name differs.
			Assert.Equal(E.BC_DUPLICATE_RECORD, Code(() => writer.AppendSecurity("ABC", "Other", "D")));
			writer.OpenSecurityBySymbol("ABC");
			Append(writer, 20240102);
			writer.CloseDirectory();

			byte[] emaster = File.ReadAllBytes(Path.Combine(sDirectory, "EMASTER"));
			byte[] master = File.ReadAllBytes(Path.Combine(sDirectory, "MASTER"));
			// The header plus three securities gives four records in each index, and bytes 0 and 2
			// of both headers hold the count 3.
			Assert.Equal(4 * 192, emaster.Length);
			Assert.Equal(4 * 53, master.Length);
			Assert.Equal(new byte[] { 3, 3 }, new byte[] { emaster[0], emaster[2] });
			Assert.Equal(new byte[] { 3, 3 }, new byte[] { master[0], master[2] });
			// The weekly security's F2.DAT is 28 bytes, one record's size, although no price was
			// written to it. The third security's F3.DOP has seven lines, matching iMaNrFields
			// below.
			Assert.Equal(28, new FileInfo(Path.Combine(sDirectory, "F2.DAT")).Length);
			Assert.Equal(new int[] { 20240102 }, Open(sDirectory, "ABC").iSeADate);
			Assert.Equal(7, File.ReadAllLines(Path.Combine(sDirectory, "F3.DOP")).Length);

			// Entry 1 is ABC, stored with id 1 and first date 2 January 2024.
			MasterDetail entry = MasterEntry(sDirectory, 1);
			Assert.Equal(1, entry.getId());
			Assert.Equal("ABC", entry.getSymbol().Trim());
			Assert.Equal("ABC Corp", entry.getFileName().Trim());
			Assert.Equal(new DateTime(2024, 1, 2), entry.getFirstDate());
			Assert.Equal('D', entry.getTimeFrame());

			MLReaderClass reader = new MLReaderClass();
			reader.OpenDirectory(sDirectory);
			// iMaRecordsLeft starts at the number of securities and drops by one with each
			// ReadMaster.
			Assert.Equal(3, reader.iMaRecordsLeft);
			reader.ReadMaster();
			Assert.Equal("ABC", reader.sMaSecSymbol);
			Assert.Equal(20240102, reader.iMaFirstDate);
			reader.ReadMaster();
			Assert.Equal("Weekly Sixteen16", reader.sMaSecName);
			Assert.Equal(PERIODICITY.Weekly, reader.MaPeriodicity);
			// A security added without dates reports today as its last date.
			Assert.Equal(Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd")), reader.iMaLastDate);
			reader.ReadMaster();
			// The reader returns the full 26-character name, longer than the 16 characters of the
			// weekly name.
			Assert.Equal("A name longer than sixteen", reader.sMaSecName);
			Assert.Equal(PERIODICITY.Monthly, reader.MaPeriodicity);
			Assert.Equal(0, reader.iMaRecordsLeft);
			Assert.Equal(3, reader.iMaRecords);
			Assert.Equal(7, reader.iMaNrFields);
			Assert.True(reader.bSymbolExists("LONGNAME"));
			Assert.False(reader.bSymbolExists("NONE"));
		}

		[Fact]
		public void AppendDataRec_KeepsDateOrder_OverwritesAnEqualDate_FollowsDates()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			writer.AppendSecurity("ABC", "ABC Corp", "D", new DateTime(2024, 1, 1));
			// Dates arrive out of order: 03, 05 and 02, then 04 and 10 from the arrays. 20240105
			// is then written again, and the count stays five because the equal date replaces the
			// earlier record. The first and last dates follow the smallest and largest date.
			Append(writer, 20240103, 20240105, 20240102);
			writer.AppendDataRecArray(new int[] { 20240104, 20240110 }, null, new double[] { 4, 10 }, new double[] { 5, 11 },
				new double[] { 3, 9 }, new double[] { 4.5, 10.5 }, new double[] { 100, 200 }, new double[] { 1, 2 });
			writer.AppendDataRec(20240105, 0, 50.25, 51, 49, 50.5, 5000, 7);
			Assert.Equal(20240102, writer.iMaFirstDate);
			Assert.Equal(20240110, writer.iMaLastDate);
			// Opens has two values while the others have one, so the call is refused and 20240111
			// never appears.
			Assert.Equal(E.BC_ARRAYS_MUST_HAVE_SAME_SIZE, Code(() => writer.AppendDataRecArray(new int[] { 20240111 }, null,
				new double[] { 1, 2 }, new double[] { 1 }, new double[] { 1 }, new double[] { 1 }, new double[] { 1 }, new double[] { 1 })));
			writer.CloseDirectory();

			byte[] data = File.ReadAllBytes(Path.Combine(sDirectory, "F1.DAT"));
			// The file holds six 28-byte records, the header and five prices. The header shorts
			// hold 5, the record count, and 6, one past it.
			Assert.Equal(28 * 6, data.Length);
			Assert.Equal(5, MStools.getShort(data, 0));
			Assert.Equal(6, MStools.getShort(data, 2));
			Assert.Equal(new DateTime(2024, 1, 2), MasterEntry(sDirectory, 1).getFirstDate());
			Assert.Equal(new DateTime(2024, 1, 10), MasterEntry(sDirectory, 1).getLastDate());

			MLReaderClass reader = Open(sDirectory, "ABC");
			Assert.Equal(new int[] { 20240102, 20240103, 20240104, 20240105, 20240110 }, reader.iSeADate);
			Assert.Equal(new double[] { 2, 3, 4, 50.25, 10 }, reader.dSeAOpen);
			Assert.Equal(new double[] { 3, 4, 5, 51, 11 }, reader.dSeAHigh);
			Assert.Equal(new double[] { 1, 2, 3, 49, 9 }, reader.dSeALow);
			Assert.Equal(new double[] { 2.5, 3.5, 4.5, 50.5, 10.5 }, reader.dSeAClose);
			// Volumes show which write won: 100 and 200 come from the array call, and 5000 from
			// the overwrite of 20240105.
			Assert.Equal(new double[] { 1000, 1000, 100, 5000, 200 }, reader.dSeAVolume);
			Assert.Equal(new double[] { 0, 0, 1, 7, 2 }, reader.dSeAOpenInt);
			Assert.Equal(20240102, reader.iMaFirstDate);
			Assert.Equal(20240110, reader.iMaLastDate);
		}

		[Fact]
		public void UpdateDeleteFlushAndGetPrev3Date_ChangeTheRecords()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			writer.AppendSecurity("ABC", "ABC Corp", "D", new DateTime(2024, 1, 1));
			Append(writer, 20240102, 20240103);
			// With two records GetPrev3Date gives the first date; with four it gives the third
			// from the end, 20240103.
			Assert.Equal(20240102, writer.GetPrev3Date());
			Append(writer, 20240104, 20240105);
			Assert.Equal(20240103, writer.GetPrev3Date());

			// Index 1 overwrites the prices of 20240103. Index 4 equals the record count, so
			// 20240108 lands after 20240105, and DeleteLastDataRec later removes it.
			// DeleteDataRec(0) drops 20240102, and the first and last dates follow the remaining
			// records.
			writer.UpdateDataRec(1, 20240103, 0, 30, 31, 29, 30.5, 300, 0);
			writer.UpdateDataRec(4, 20240108, 0, 8, 9, 7, 8.5, 800, 0);
			writer.DeleteDataRec(0);
			writer.DeleteLastDataRec();
			Assert.Equal(20240103, writer.iMaFirstDate);
			Assert.Equal(20240105, writer.iMaLastDate);

			MLReaderClass reader = Open(sDirectory, "ABC");
			Assert.Equal(new int[] { 20240103, 20240104, 20240105 }, reader.iSeADate);
			Assert.Equal(new double[] { 30, 4, 5 }, reader.dSeAOpen);
			reader.CloseSecurity();
			// The header count 3 is already on disk while the writer is still open.
			byte[] data = File.ReadAllBytes(Path.Combine(sDirectory, "F1.DAT"));
			Assert.Equal(3, MStools.getShort(data, 0));

			// FlushDataRec removes every price record and leaves only the 28-byte header, with 0
			// and 1. It also resets both dates to 19800101, and a reader then gets null arrays.
			writer.FlushDataRec();
			Assert.Equal(19800101, writer.iMaFirstDate);
			Assert.Equal(19800101, writer.iMaLastDate);
			data = File.ReadAllBytes(Path.Combine(sDirectory, "F1.DAT"));
			Assert.Equal(28, data.Length);
			Assert.Equal(new int[] { 0, 1 }, new int[] { MStools.getShort(data, 0), MStools.getShort(data, 2) });
			Assert.Null(Open(sDirectory, "ABC").iSeADate);
		}

		[Fact]
		public void AdjustDataRec_LowersPricesInTheRangeOnly()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			writer.AppendSecurity("ABC", "ABC Corp", "D", new DateTime(2024, 1, 1));
			Append(writer, 20240102, 20240103, 20240104, 20240105);
			// AdjustDataRec subtracts 0.5 from open, high, low and close of the records dated
			// 20240103 through 20240104, both ends included. For example, 20240103's open 3
			// becomes 2.5, while 20240102, 20240105 and all volumes stay as they were.
			writer.AdjustDataRec(20240103, 20240104, 0.5);

			MLReaderClass reader = Open(sDirectory, "ABC");
			Assert.Equal(new double[] { 2, 2.5, 3.5, 5 }, reader.dSeAOpen);
			Assert.Equal(new double[] { 3, 3.5, 4.5, 6 }, reader.dSeAHigh);
			Assert.Equal(new double[] { 1, 1.5, 2.5, 4 }, reader.dSeALow);
			Assert.Equal(new double[] { 2.5, 3, 4, 5.5 }, reader.dSeAClose);
			Assert.Equal(new double[] { 1000, 1000, 1000, 1000 }, reader.dSeAVolume);
		}

		[Fact]
		public void DeleteSecurity_AndRenames_ChangeBothMasterFiles()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			writer.AppendSecurity("ABC", "ABC Corp", "D");
			writer.AppendSecurity("XYZ", "XYZ Holdings", "D");
			writer.AppendSecurity("QQQ", "QQQ Trust", "D");
			// Securities are deleted by name, not symbol, and the deleted one's F2.DAT and F2.DOP
			// files are removed.
			writer.DeleteSecurity("XYZ Holdings");
			Assert.False(File.Exists(Path.Combine(sDirectory, "F2.DAT")));
			Assert.False(File.Exists(Path.Combine(sDirectory, "F2.DOP")));

			writer.updateSecurityName("ABC Corp", "ABC Inc");
			// The symbol change finds the security by its new name, ABC Inc. Changing it to QQQ, a
			// symbol already held by another security, is refused with BC_GENERIC.
			writer.updateSecuritySymbol("ABC Inc", "ABD");
			Assert.Equal(E.BC_GENERIC, Code(() => writer.updateSecuritySymbol("ABC Inc", "QQQ")));
			writer.CloseDirectory();

			// Two securities and the header remain, so EMASTER holds three records and both counts
			// are 2. QQQ moves up to entry 2 but keeps its F3.DAT file number.
			byte[] emaster = File.ReadAllBytes(Path.Combine(sDirectory, "EMASTER"));
			Assert.Equal(3 * 192, emaster.Length);
			Assert.Equal(2, emaster[0]);
			Assert.Equal(2, File.ReadAllBytes(Path.Combine(sDirectory, "MASTER"))[0]);
			Assert.Equal("ABC Inc", MasterEntry(sDirectory, 1).getFileName().Trim());
			Assert.Equal("ABD", MasterEntry(sDirectory, 1).getSymbol().Trim());
			Assert.Equal("QQQ", MasterEntry(sDirectory, 2).getSymbol().Trim());

			MLReaderClass reader = new MLReaderClass();
			reader.OpenDirectory(sDirectory);
			reader.ReadMaster();
			Assert.Equal("ABD", reader.sMaSecSymbol);
			Assert.Equal("ABC Inc", reader.sMaSecName);
			reader.ReadMaster();
			Assert.Equal("QQQ", reader.sMaSecSymbol);
			Assert.EndsWith("F3.DAT", reader.sMaSecFileName);
		}

		[Fact]
		public void Reader_OpensReadsAndSeeksASecurity_RefusesUnknownOnes()
		{
			string sDirectory;
			MLWriterClass writer = NewFolder(out sDirectory);
			writer.AppendSecurity("EMPTY", "Empty One", "D");
			writer.AppendSecurity("ABC", "ABC Corp", "D", new DateTime(2024, 1, 1));
			Append(writer, 20240102, 20240103, 20240104);
			writer.AppendDataRec(20240105, 0, 1.23456, 2, 1, 1.5, 10, 0);

			MLReaderClass reader = new MLReaderClass();
			reader.OpenDirectory(sDirectory);
			// An unknown name or symbol throws on open, with a separate code for each kind of
			// lookup.
			Assert.Equal(E.BC_SECURITY_NAME_NOT_FOUND, Code(() => reader.OpenSecurityByName("Nobody")));
			Assert.Equal(E.BC_SECURITY_SYMBOL_NOT_FOUND, Code(() => reader.OpenSecurityBySymbol("NONE")));

			reader.OpenSecurityBySymbol("ABC");
			reader.ReadDayArray();
			reader.CloseSecurity();
			reader.OpenSecurityByName("Empty One");
			// A security with no records reports zero, and ReadDayArray then gives null arrays.
			Assert.Equal(0, reader.iSeRecords);
			reader.ReadDayArray();
			Assert.Null(reader.iSeADate);
			Assert.Null(reader.dSeAClose);
			Assert.Null(reader.dSeAOpenInt);
			reader.CloseSecurity();

			reader.OpenSecurityBySymbol("ABC");
			Assert.Equal(4, reader.iSeRecords);
			// ReadDay reads one record and advances, and Seek moves relative to the current
			// position. After reading record 0 the position is 1, Seek(1) makes it 2 (20240104),
			// and after that read Seek(-2) goes back to 1 (20240103).
			reader.ReadDay();
			Assert.Equal(20240102, reader.iSeDate);
			Assert.Equal(2.5, reader.dSeClose);
			Assert.Equal(3, reader.iSeRecordsLeft);
			reader.Seek(1);
			reader.ReadDay();
			Assert.Equal(20240104, reader.iSeDate);
			reader.Seek(-2);
			reader.ReadDay();
			Assert.Equal(20240103, reader.iSeDate);
			reader.SeekToEnd();
			Assert.Equal(0, reader.iSeRecordsLeft);
			// Seek(-1) from the end points at the last record, 20240105.
			reader.Seek(-1);
			// iRound(2) rounds the read prices to two places, so 1.23456 becomes 1.23. The finally
			// sets it back to 4 whether or not the assert passes.
			reader.iRound(2);
			try
			{
				reader.ReadDay();
				Assert.Equal(1.23, reader.dSeOpen);
			}
			finally
			{
				reader.iRound(4);
			}
			// Reading past the last record throws.
			Assert.Throws<MLException>(() => reader.ReadDay());
			reader.SeekToBegin();
			Assert.Equal(4, reader.iSeRecordsLeft);
			reader.ReadDay();
			Assert.Equal(20240102, reader.iSeDate);
			reader.CloseSecurity();
			// After CloseSecurity a read throws ObjectDisposedException rather than MLException.
			Assert.Throws<ObjectDisposedException>(() => reader.ReadDay());
		}
	}
}
