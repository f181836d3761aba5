/*
 * Tests MLInternetQuotesClass against the local quote service from QuoteService, which serves CSV
 * files written into its data folder. Each test gets a new service through the constructor and
 * stops it in Dispose. The checks cover range filtering and order, adjusted prices, dividend
 * lists, the newest row as today's quote, parsing under a comma culture, and a failure partway
 * through a download.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using METALIBLib;
using Xunit;

namespace Downloader.Tests
{
	public class QuoteTests : IDisposable
	{
		private const string PriceHeader = "Date,Open,High,Low,Close,Volume,Adj Close";
		private QuoteService service = new QuoteService();

		public void Dispose()
		{
			service.Dispose();
		}

		[Fact]
		public void DownloadHistoricalQuotes_GivesTheRangeOldestFirst_AdjustedOrAsGiven()
		{
			// Rows are written out of order and partly outside the range, so 20240102 and 20240108
			// must be dropped.
			service.Write("ABC.csv", PriceHeader,
				"2024-01-08,9,9,9,9,900,9",
				"2024-01-03,10,12,8,11,1000,5.5",
				"2024-01-05,20,22,18,21,3000,21",
				"2024-01-02,1,1,1,1,100,1",
				"2024-01-04,30,32,28,31,2000,31");
			MLInternetQuotesClass quotes = new MLInternetQuotesClass();

			quotes.DownloadHistoricalQuotes("ABC", 20240103, 20240105, DOWNLOADINTERVAL.D, false);
			Assert.Equal(new int[] { 20240103, 20240104, 20240105 }, quotes.aiDate);
			Assert.Equal(new double[] { 10, 30, 20 }, quotes.adOpen);
			Assert.Equal(new double[] { 12, 32, 22 }, quotes.adHigh);
			Assert.Equal(new double[] { 8, 28, 18 }, quotes.adLow);
			Assert.Equal(new double[] { 11, 31, 21 }, quotes.adClose);
			Assert.Equal(new double[] { 1000, 2000, 3000 }, quotes.adVolume);
			// Open interest here is close times volume: 11 * 1000 = 11000, 31 * 2000 = 62000 and
			// 21 * 3000 = 63000.
			Assert.Equal(new double[] { 11000, 62000, 63000 }, quotes.adOpenInt);

			// When adjusted, 20240103 is scaled by Adj Close / Close = 5.5 / 11 = 0.5. Prices
			// halve to 5, 6 and 4, the close becomes 5.5, volume is divided by the ratio to 2000,
			// and open interest 5.5 * 2000 stays 11000.
			quotes.DownloadHistoricalQuotes("ABC", 20240103, 20240103, DOWNLOADINTERVAL.D, true);
			Assert.Equal(new int[] { 20240103 }, quotes.aiDate);
			Assert.Equal(new double[] { 5 }, quotes.adOpen);
			Assert.Equal(new double[] { 6 }, quotes.adHigh);
			Assert.Equal(new double[] { 4 }, quotes.adLow);
			Assert.Equal(new double[] { 5.5 }, quotes.adClose);
			Assert.Equal(new double[] { 2000 }, quotes.adVolume);
			Assert.Equal(new double[] { 11000 }, quotes.adOpenInt);

			// A range with no rows and an unknown symbol both return without error and leave the
			// previous arrays in place.
			quotes.DownloadHistoricalQuotes("ABC", 20240110, 20240120, DOWNLOADINTERVAL.D, false);
			quotes.DownloadHistoricalQuotes("NONE", 20240101, 20240120, DOWNLOADINTERVAL.D, false);
			Assert.Equal(new int[] { 20240103 }, quotes.aiDate);
		}

		[Fact]
		public void DownloadHistoricalQuotes_AFailureAfterTheFirstPage_IsPassedOn()
		{
			// A bare listener on a free port replaces the proxy set by QuoteService, so the test
			// controls each connection.
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/");
			Thread thread = new Thread(delegate ()
			{
				// The first page holds one row of the range; the next request is closed unanswered.
				using (TcpClient client = proxy.AcceptTcpClient())
				{
					StreamReader request = new StreamReader(client.GetStream());
					// Skips the request headers up to the blank line before answering.
					while (request.ReadLine().Length > 0) { }
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n" + PriceHeader + "\n4-Jan-24,1,1,1,1,100,1\n");
					client.GetStream().Write(reply, 0, reply.Length);
				}
				// The second connection is accepted and closed without a reply, which the download
				// must report as a WebException.
				proxy.AcceptTcpClient().Close();
			});
			thread.IsBackground = true;
			thread.Start();
			try
			{
				Assert.Throws<WebException>(() => new MLInternetQuotesClass().DownloadHistoricalQuotes("ABC", 20240102, 20240105, DOWNLOADINTERVAL.D, false));
			}
			finally
			{
				proxy.Stop();
			}
		}

		[Fact]
		public void Downloads_ReadPricesWithAPoint_InACommaCulture()
		{
			service.Write("ABC.csv", PriceHeader, "2024-01-03,10.5,12.25,9.5,11.5,1000,11.5");
			service.Write("ABC.div.csv", "Date,Dividends", "2024-01-03,0.25");
			MLInternetQuotesClass quotes = new MLInternetQuotesClass();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture uses a comma as the decimal separator, so parsing with the current
			// culture would misread 10.5. The finally restores the culture for the other tests.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				quotes.DownloadHistoricalQuotes("ABC", 20240101, 20240105, DOWNLOADINTERVAL.D, false);
				quotes.DownloadHistoricalAdjustments("ABC", 20240101, 20240105, DOWNLOADINTERVAL.D);
				quotes.DownloadTodayQuotes("ABC", DOWNLOADINTERVAL.D);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(new double[] { 10.5, 12.25, 9.5, 11.5 }, new double[] { quotes.adOpen[0], quotes.adHigh[0], quotes.adLow[0], quotes.adClose[0] });
			Assert.Equal(new double[] { 0.25 }, quotes.aAdjPrice);
			// Today's open interest is 11.5 * 1000 = 11500.
			Assert.Equal(new double[] { 10.5, 12.25, 9.5, 11.5, 11500 }, new double[] { quotes.dOpen, quotes.dHigh, quotes.dLow, quotes.dClose, quotes.dOpenInt });
		}

		[Fact]
		public void DownloadHistoricalAdjustments_GivesTheDividends_EmptyWhenNone()
		{
			service.Write("ABC.csv", PriceHeader, "2024-01-02,1,1,1,1,100,1");
			service.Write("XYZ.csv", PriceHeader, "2024-01-02,1,1,1,1,100,1");
			service.Write("ABC.div.csv", "Date,Dividends", "2024-03-01,0.25", "2023-12-01,0.2", "2024-06-03,0.3");
			MLInternetQuotesClass quotes = new MLInternetQuotesClass();

			// The range includes its first day, 20231201, and excludes 20240603, and dividends
			// come back oldest first.
			quotes.DownloadHistoricalAdjustments("ABC", 20231201, 20240601, DOWNLOADINTERVAL.D);
			Assert.Equal(new int[] { 20231201, 20240301 }, quotes.aAdjDate);
			Assert.Equal(new double[] { 0.2, 0.25 }, quotes.aAdjPrice);

			// With no dividend file the arrays are empty, not null.
			quotes.DownloadHistoricalAdjustments("XYZ", 20231201, 20240601, DOWNLOADINTERVAL.D);
			Assert.Empty(quotes.aAdjDate);
			Assert.Empty(quotes.aAdjPrice);
		}

		[Fact]
		public void DownloadTodayQuotes_ReadsTheNewestRow_NotAvailableGivesZero()
		{
			service.Write("ABC.csv", PriceHeader, "2024-01-02,1,1,1,1,100,1", "2024-03-05,10.5,12,9.5,11,2000,11");
			service.Write("XYZ.csv", PriceHeader, "2024-03-05,,12,9.5,11,,11");
			MLInternetQuotesClass quotes = new MLInternetQuotesClass();

			// The row with the newest date is taken, and 11 * 2000 gives open interest 22000.
			quotes.DownloadTodayQuotes("ABC", DOWNLOADINTERVAL.D);
			Assert.Equal(20240305, quotes.iDate);
			Assert.Equal(new double[] { 10.5, 12, 9.5, 11, 2000, 22000 },
				new double[] { quotes.dOpen, quotes.dHigh, quotes.dLow, quotes.dClose, quotes.dVolume, quotes.dOpenInt });

			// Empty open and volume fields read as 0, which makes open interest 11 * 0 = 0 too.
			quotes.DownloadTodayQuotes("XYZ", DOWNLOADINTERVAL.D);
			Assert.Equal(new double[] { 0, 12, 9.5, 11, 0, 0 },
				new double[] { quotes.dOpen, quotes.dHigh, quotes.dLow, quotes.dClose, quotes.dVolume, quotes.dOpenInt });
		}
	}
}
