using System;

namespace Downloader
{
	/// <summary>
	/// One adjustment record of settings.xml: a dividend of a security in a MetaStock folder.
	/// </summary>
	public class adjustData
	{
		public adjustData(string directory, string stockname, int iMaLastDate, int adjDate, double adjPrice)
		{
			this.directory = directory;
			this.stockname = stockname;
			this.iMaLastDate = iMaLastDate;
			this.adjDate = adjDate;
			this.adjPrice = adjPrice;
		}

		public string directory;
		public string stockname;
		public int iMaLastDate;
		public int adjDate;
		public double adjPrice;
	}
}
