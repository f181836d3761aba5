using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using METALIBLib;

namespace Downloader
{
	/// <summary>
	/// The program's start: shows the preferences, then brings every update folder up to date
	/// from the internet quote service.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			DebugConsole.Instance.Init(false, true);
			DebugConsole.Instance.Show();

			preference pref = new preference();
			pref.ShowDialog();

			foreach (string sDirectory in pref.mQAllStkList.Values)
				UpdateDirectory(pref, sDirectory);

			pref.Close();
			MessageBox.Show("The update is done");
		}

		/// <summary>
		/// Appends the quotes since the last records to every security of one MetaStock folder and
		/// keeps the newest dividend as an adjustment record; a folder that can't be opened, or that
		/// holds no MetaStock files, is reported on Trace and skipped.
		/// </summary>
		public static void UpdateDirectory(preference pref, string sDirectory)
		{
			int iToday = Convert.ToInt32(DateTime.Today.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
			ArrayList symbols = new ArrayList();

			MLWriterClass writer = new MLWriterClass();
			try
			{
				writer.OpenDirectory(sDirectory);
			}
			catch (MLException ex)
			{
				Trace.WriteLine("Skipped " + sDirectory + ": " + ex.Message);
				return;
			}
			if (!writer.IsMetastockDirectory())
			{
				Trace.WriteLine("Skipped " + sDirectory + ": it holds no MetaStock files");
				return;
			}
			while (writer.iMaRecordsLeft > 0)
			{
				writer.ReadMaster();
				symbols.Add(writer.sMaSecSymbol);
			}

			foreach (string sSymbol in symbols)
			{
				writer.OpenSecurityBySymbol(sSymbol);
				MLInternetQuotesClass quotes = new MLInternetQuotesClass();
				quotes.DownloadHistoricalQuotes(sSymbol, writer.GetPrev3Date(), iToday, DOWNLOADINTERVAL.D, pref.bAdjustOHLC);
				int iRows = quotes.aiDate == null ? 0 : quotes.aiDate.Length;
				// With no rows aiDate stays null, which AppendDataRecArray takes as nothing to append.
				writer.AppendDataRecArray(quotes.aiDate, null, quotes.adOpen, quotes.adHigh, quotes.adLow, quotes.adClose, quotes.adVolume, quotes.adOpenInt);
				quotes.DownloadHistoricalAdjustments(sSymbol, writer.iMaFirstDate, iToday, DOWNLOADINTERVAL.D);
				pref.lastAdjustRecord(sDirectory, writer.sMaSecName, writer.iMaLastDate, quotes.aAdjDate, quotes.aAdjPrice);
				Trace.WriteLine(sSymbol + ": " + iRows + " rows received, last date " + writer.iMaLastDate);
			}
			writer.CloseDirectory();
		}
	}
}
