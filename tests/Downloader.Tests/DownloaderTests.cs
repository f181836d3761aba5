/*
 * Tests that drive preference, preferencesDlg, DebugConsole and Program.UpdateDirectory through
 * their public members. NewPreference gives each test a fresh working directory holding its
 * settings.xml, ShowDialog works the modal Preferences dialog from a timer tick, and Click presses
 * a button by its text as a user would. The update test serves CSV quote rows through QuoteService
 * and checks the MetaStock records and adjustment records that result. The tests share the
 * process's working directory and Trace listeners, so each sets what it needs and removes the
 * listeners it adds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using METALIBLib;
using Xunit;

namespace Downloader.Tests
{
	public class DownloaderTests
	{
		/// <summary>
		/// A preference loaded from sSettings, written as settings.xml into a new working
		/// directory. Its finalizer is suppressed, as it would write into whatever working
		/// directory a later test has.
		/// </summary>
		private static preference NewPreference(string sSettings)
		{
			// settings.xml is written by a relative name, so the preference created next reads it
			// from this new directory.
			Environment.CurrentDirectory = TestFolder.Create();
			File.WriteAllText("settings.xml", sSettings);
			preference pref = new preference();
			GC.SuppressFinalize(pref);
			return pref;
		}

		/// <summary>
		/// Shows the dialog as the program does; once it is on screen, dialogAction works it and
		/// closes it.
		/// </summary>
		private static void ShowDialog(preference pref, Action<preferencesDlg> dialogAction)
		{
			// A Windows Forms timer ticks on the UI thread inside the modal loop of ShowDialog, so
			// the dialog is open when the tick runs.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// Stopped first so the action runs only once.
				timer.Stop();
				preferencesDlg dlg = Application.OpenForms.OfType<preferencesDlg>().Single();
				try
				{
					dialogAction(dlg);
				}
				catch
				{
					// Closing on failure lets pref.ShowDialog return instead of waiting on a
					// dialog no one will close; the exception is then rethrown.
					dlg.Close();
					throw;
				}
			};
			timer.Start();
			pref.ShowDialog();
		}

		private static void Click(Form form, string sText)
		{
			// PerformClick runs the Click handlers and the button's DialogResult, as a real click
			// does.
			form.Controls.OfType<Button>().Single(b => b.Text == sText).PerformClick();
		}

		private static string[] Texts(ListBox.ObjectCollection items)
		{
			return items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		[Fact]
		public void Settings_LoadAllElements_DialogEditsThem_CloseWritesThem()
		{
			// dMissing is dA with "missing" appended, a folder that is never created.
			string dA = TestFolder.Create(), dB = TestFolder.Create(), dMissing = dA + "missing";
			// The settings name dA twice plus a missing folder, and two adjust records with the
			// same path, name and adjdate; the asserts expect dA kept once, the missing folder
			// dropped and the first record (0.25) kept.
			preference pref = NewPreference("<xml><update path='" + dA + "'/><update path='" + dMissing + "'/><update path='" + dA + "'/>"
				+ "<adjust path='" + dA + "' stockname='ABC' lastdate='20240229' adjdate='20240301' adjprice='0.25'/>"
				+ "<adjust path='" + dA + "' stockname='ABC' lastdate='20240315' adjdate='20240301' adjprice='0.5'/>"
				+ "<symbol exchange='NYSE' ticker='ABC' name='ABC Corp'/><preferences path='" + dB + "'/>"
				+ "<license email='me@example.org' licensekey='KEY'/><adjustOHLC value='Y'/></xml>");
			Assert.Equal(new object[] { dA }, pref.mQAllStkList.Values.Cast<object>().ToArray());
			// The key joins path, stockname and adjdate: dA + "ABC" + "20240301".
			adjustData ad = (adjustData)pref.adjDataList[dA + "ABC20240301"];
			Assert.Single(pref.adjDataList);
			Assert.Equal(0.25, ad.adjPrice);
			Assert.Equal(20240229, ad.iMaLastDate);
			Assert.Equal("ABC Corp", ((symbolData)pref.symbolList["NYSEABC"]).name);
			Assert.Equal(dB, pref.sCurrDirectory);
			Assert.Equal("me@example.org", pref.sEmail);
			Assert.Equal("KEY", pref.sLicenseKey);
			Assert.True(pref.bAdjustOHLC);

			ShowDialog(pref, dlg =>
			{
				Assert.Equal(dB, dlg.CurrentPath);
				Assert.Equal("me@example.org", dlg.RegisterEmail);
				Assert.Equal("KEY", dlg.RegisterLicenseKey);
				Assert.True(dlg.AdjustOHLC);
				Assert.Equal(new string[] { dA }, Texts(dlg.Items));
				// Each adjustment is shown as path,stockname,adjdate,adjprice,lastdate.
				Assert.Equal(new string[] { dA + ",ABC,20240301,0.25,20240229" }, Texts(dlg.ItemsAdj));
				// CurrentPath is dB, so the first Add puts it in and the second finds it there.
				Click(dlg, "Add");
				Click(dlg, "Add");
				// Removing dA leaves only dB, which OK then writes as both key and value.
				dlg.listbox.SelectedItem = dA;
				Click(dlg, "Remove");
				dlg.RegisterEmail = "new@example.org";
				dlg.AdjustOHLC = false;
				Click(dlg, "OK");
			});
			Assert.Equal(new object[] { dB }, pref.mQAllStkList.Keys.Cast<object>().ToArray());
			Assert.Equal(new object[] { dB }, pref.mQAllStkList.Values.Cast<object>().ToArray());
			Assert.Equal("new@example.org", pref.sEmail);
			Assert.False(pref.bAdjustOHLC);

			// Cancel must drop the edited email and the cleared list.
			ShowDialog(pref, dlg =>
			{
				dlg.RegisterEmail = "cancelled";
				dlg.Items.Clear();
				Click(dlg, "Cancel");
			});
			Assert.Equal("new@example.org", pref.sEmail);
			Assert.Single(pref.mQAllStkList);

			// Close writes settings.xml; a second preference then reads it back from the same
			// working directory.
			pref.Close();
			preference loaded = new preference();
			GC.SuppressFinalize(loaded);
			Assert.Equal(new object[] { dB }, loaded.mQAllStkList.Values.Cast<object>().ToArray());
			Assert.Equal(0.25, ((adjustData)loaded.adjDataList[dA + "ABC20240301"]).adjPrice);
			Assert.Equal("NYSE", ((symbolData)loaded.symbolList["NYSEABC"]).exchange);
			Assert.Equal(dB, loaded.sCurrDirectory);
			Assert.Equal("new@example.org", loaded.sEmail);
			Assert.Equal("KEY", loaded.sLicenseKey);
			Assert.False(loaded.bAdjustOHLC);

			// Once closed, a preference that is collected does not write the file again.
			new Action(() => new preference().Close())();
			File.WriteAllText("settings.xml", "<xml/>");
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal("<xml/>", File.ReadAllText("settings.xml"));
		}

		[Fact]
		public void AdjustRecords_AddTheNewDates_LastOnlyOnce_RefuseUnequalArrays()
		{
			preference pref = NewPreference("<xml/>");
			// The second call repeats 20240102 and adds 20240103: the stored price for 20240102
			// stays 0.2, giving 3 records.
			pref.addAdjustRecord("D", "ABC", 20240110, new int[] { 20240101, 20240102 }, new double[] { 0.1, 0.2 });
			pref.addAdjustRecord("D", "ABC", 20240111, new int[] { 20240102, 20240103 }, new double[] { 0.3, 0.4 });
			Assert.Equal(3, pref.adjDataList.Count);
			Assert.Equal(0.2, ((adjustData)pref.adjDataList["DABC20240102"]).adjPrice);

			// Only the newest date is kept, 20240105 with 0.6, and true is returned; a date
			// already stored, or empty arrays, gives false and adds nothing, so the count is 4.
			Assert.True(pref.lastAdjustRecord("D", "XYZ", 20240110, new int[] { 20240104, 20240105 }, new double[] { 0.5, 0.6 }));
			Assert.False(pref.lastAdjustRecord("D", "XYZ", 20240111, new int[] { 20240105 }, new double[] { 0.7 }));
			Assert.False(pref.lastAdjustRecord("D", "XYZ", 20240111, new int[0], new double[0]));
			Assert.Equal(4, pref.adjDataList.Count);
			// Date and price arrays of unequal length throw MLException.
			Assert.Throws<MLException>(() => pref.addAdjustRecord("D", "ABC", 0, new int[] { 1 }, new double[0]));
			Assert.Throws<MLException>(() => pref.lastAdjustRecord("D", "ABC", 0, new int[] { 1 }, new double[0]));

			ShowDialog(pref, dlg =>
			{
				Assert.Equal(new string[] { "D,ABC,20240101,0.1,20240110", "D,ABC,20240102,0.2,20240110", "D,ABC,20240103,0.4,20240111",
					"D,XYZ,20240105,0.6,20240110" }, Texts(dlg.ItemsAdj));
				Click(dlg, "Cancel");
			});
		}

		[Fact]
		public void DebugConsole_ShowsTraceOutputInRows()
		{
			// Traced below: with Init(false, true), Write joins "a" and "b" into one row and
			// WriteLine puts "c" in a row of its own; after Init(false, false), WriteLine("e")
			// ends the open row "d" as "de".
			DebugConsole.Instance.Init(false, true);
			DebugConsole.Instance.Show();
			ListBox rows = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Debug Console").Controls.OfType<ListBox>().Single();
			// DebugConsole.Instance is shared, so rows from earlier output are cleared before the
			// checks.
			rows.Items.Clear();
			try
			{
				Trace.Write("a");
				Trace.Write("b");
				Trace.WriteLine("c");
				Trace.Write("d");
				Assert.Equal(new string[] { "ab", "c", "d" }, Texts(rows.Items));
				// Taken off before the second Init, and again in finally, so later tests write
				// nothing into this window.
				Trace.Listeners.Remove(DebugConsole.Instance);

				DebugConsole.Instance.Init(false, false);
				Trace.WriteLine("e");
				Trace.Write("f");
				Trace.WriteLine("g");
				Assert.Equal(new string[] { "ab", "c", "de", "fg" }, Texts(rows.Items));
			}
			finally
			{
				Trace.Listeners.Remove(DebugConsole.Instance);
				DebugConsole.Instance.Hide();
			}
		}

		[Fact]
		public void UpdateDirectory_AppendsNewRowsOnce_KeepsNewDividends_SkipsBadFolders()
		{
			using (QuoteService service = new QuoteService())
			{
				string sHeader = "Date,Open,High,Low,Close,Volume,Adj Close";
				// ABC has four days in the service, while the folder holds only the first,
				// 20240102, so three rows should be appended.
				service.Write("ABC.csv", sHeader, "2024-01-02,10,11,9,10.5,100,10.5", "2024-01-03,11,12,10,11.5,200,11.5",
					"2024-01-04,12,13,11,12.5,300,12.5", "2024-01-05,13,14,12,13.5,400,13.5");
				service.Write("XYZ.csv", sHeader, "2024-01-03,20,21,19,20.5,500,20.5");
				string sDirectory = TestFolder.Create();
				MLWriterClass writer = new MLWriterClass();
				writer.CreateDirectory(sDirectory);
				writer.AppendSecurity("ABC", "ABC Corp", PERIODICITY.Daily, new DateTime(2024, 1, 1));
				writer.AppendDataRec(20240102, 0, 10, 11, 9, 10.5, 100, 1050);
				writer.CloseDirectory();
				writer.OpenDirectory(sDirectory);
				// XYZ starts with no records and should receive its one row.
				writer.AppendSecurity("XYZ", "XYZ Holdings", PERIODICITY.Daily, new DateTime(2024, 1, 1));
				writer.CloseDirectory();

				// With adjustOHLC N, bAdjustOHLC is false and prices are asked for unadjusted.
				preference pref = NewPreference("<xml><adjustOHLC value='N'/></xml>");
				Program.UpdateDirectory(pref, sDirectory);
				// A second update must add no row twice; the asserts below expect each date once.
				Program.UpdateDirectory(pref, sDirectory);
				// No ABC.div.csv exists yet, so no dividends arrive.
				Assert.Empty(pref.adjDataList);

				MLReaderClass reader = new MLReaderClass();
				reader.OpenDirectory(sDirectory);
				reader.OpenSecurityBySymbol("ABC");
				reader.ReadDayArray();
				Assert.Equal(new int[] { 20240102, 20240103, 20240104, 20240105 }, reader.iSeADate);
				Assert.Equal(new double[] { 10.5, 11.5, 12.5, 13.5 }, reader.dSeAClose);
				Assert.Equal(new double[] { 100, 200, 300, 400 }, reader.dSeAVolume);
				reader.CloseSecurity();
				reader.OpenSecurityBySymbol("XYZ");
				reader.ReadDayArray();
				Assert.Equal(new int[] { 20240103 }, reader.iSeADate);
				Assert.Equal(new double[] { 20 }, reader.dSeAOpen);
				reader.CloseDirectory();

				// A dividend on 2024-01-04; the next update should store it under the folder, the
				// name "ABC Corp" and the date, with last date 20240105.
				service.Write("ABC.div.csv", "Date,Dividends", "2024-01-04,0.15");
				Program.UpdateDirectory(pref, sDirectory);
				Assert.Equal(20240105, ((adjustData)pref.adjDataList[sDirectory + "ABC Corp20240104"]).iMaLastDate);
				Assert.Equal(0.15, ((adjustData)pref.adjDataList[sDirectory + "ABC Corp20240104"]).adjPrice);
				Assert.Single(pref.adjDataList);

				StringWriter log = new StringWriter();
				TextWriterTraceListener listener = new TextWriterTraceListener(log);
				Trace.Listeners.Add(listener);
				try
				{
					// The missing folder fails to open and the new empty folder holds no MetaStock
					// files; both are skipped with a Trace line, caught here by a temporary
					// listener.
					Program.UpdateDirectory(pref, sDirectory + "missing");
					Program.UpdateDirectory(pref, TestFolder.Create());
				}
				finally
				{
					Trace.Listeners.Remove(listener);
				}
				Assert.Contains("Skipped " + sDirectory + "missing", log.ToString());
				Assert.Contains("holds no MetaStock files", log.ToString());
			}
		}
	}
}
