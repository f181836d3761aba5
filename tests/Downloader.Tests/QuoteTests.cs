using System;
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
			Assert.Equal(new double[] { 11000, 62000, 63000 }, quotes.adOpenInt);

			quotes.DownloadHistoricalQuotes("ABC", 20240103, 20240103, DOWNLOADINTERVAL.D, true);
			Assert.Equal(new int[] { 20240103 }, quotes.aiDate);
			Assert.Equal(new double[] { 5 }, quotes.adOpen);
			Assert.Equal(new double[] { 6 }, quotes.adHigh);
			Assert.Equal(new double[] { 4 }, quotes.adLow);
			Assert.Equal(new double[] { 5.5 }, quotes.adClose);
			Assert.Equal(new double[] { 2000 }, quotes.adVolume);
			Assert.Equal(new double[] { 11000 }, quotes.adOpenInt);

			quotes.DownloadHistoricalQuotes("ABC", 20240110, 20240120, DOWNLOADINTERVAL.D, false);
			quotes.DownloadHistoricalQuotes("NONE", 20240101, 20240120, DOWNLOADINTERVAL.D, false);
			Assert.Equal(new int[] { 20240103 }, quotes.aiDate);
		}

		[Fact]
		public void DownloadHistoricalAdjustments_GivesTheDividends_EmptyWhenNone()
		{
			service.Write("ABC.csv", PriceHeader, "2024-01-02,1,1,1,1,100,1");
			service.Write("XYZ.csv", PriceHeader, "2024-01-02,1,1,1,1,100,1");
			service.Write("ABC.div.csv", "Date,Dividends", "2024-03-01,0.25", "2023-12-01,0.2", "2024-06-03,0.3");
			MLInternetQuotesClass quotes = new MLInternetQuotesClass();

			quotes.DownloadHistoricalAdjustments("ABC", 20231201, 20240601, DOWNLOADINTERVAL.D);
			Assert.Equal(new int[] { 20231201, 20240301 }, quotes.aAdjDate);
			Assert.Equal(new double[] { 0.2, 0.25 }, quotes.aAdjPrice);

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

			quotes.DownloadTodayQuotes("ABC", DOWNLOADINTERVAL.D);
			Assert.Equal(20240305, quotes.iDate);
			Assert.Equal(new double[] { 10.5, 12, 9.5, 11, 2000, 22000 },
				new double[] { quotes.dOpen, quotes.dHigh, quotes.dLow, quotes.dClose, quotes.dVolume, quotes.dOpenInt });

			quotes.DownloadTodayQuotes("XYZ", DOWNLOADINTERVAL.D);
			Assert.Equal(new double[] { 0, 12, 9.5, 11, 0, 0 },
				new double[] { quotes.dOpen, quotes.dHigh, quotes.dLow, quotes.dClose, quotes.dVolume, quotes.dOpenInt });
		}
	}
}
