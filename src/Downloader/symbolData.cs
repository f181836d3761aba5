using System;

namespace Downloader
{
	/// <summary>
	/// One symbol of settings.xml: its exchange, ticker and name.
	/// </summary>
	public class symbolData
	{
		public symbolData(string exchange, string ticker, string name)
		{
			this.exchange = exchange;
			this.ticker = ticker;
			this.name = name;
		}

		public string exchange;
		public string ticker;
		public string name;
	}
}
