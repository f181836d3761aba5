namespace METALIBLib
{
	/// <summary>
	/// Download interval as a single letter.
	/// </summary>
	public enum DOWNLOADINTERVAL
	{	
		D,// Daily
		W, // Weekly
		M // Monthly
	}

	/// <summary>
	/// Bar size for intraday data; None means no interval is set.
	/// </summary>
	public enum Interval
	{
		None,

		/// <summary>
		/// Ticker tape (tick by tick) data.
		/// </summary>
		Tick, 

		/// <summary>
		/// One (1) minute bars.
		/// </summary>
		Min1, 

		/// <summary>
		/// Five (5) minute bars.
		/// </summary>
		Min5, 

		/// <summary>
		/// Six (6) minute bars.
		/// </summary>
		Min6, 
		
		/// <summary>
		/// Ten (10) minute bars.
		/// </summary>
		Min10, 

		/// <summary>
		/// Fifteen (15) minute bars.
		/// </summary>
		Min15,
		
		/// <summary>
		/// Twenty (20) minute bars.
		/// </summary>
		Min20,

		/// <summary>
		/// Thirty (30) minute bars.
		/// </summary>
		Min30,

		/// <summary>
		/// Sixty (60) minute bars.
		/// </summary>
		Min60
	}

	/// <summary>
	/// Markets the downloader can select.
	/// </summary>
	public enum MARKETPLACES
	{
		Argentina,
		Australia,
		Austria,
		Brazil,
		Canada,
		China,
		Denmark,
		France,
		Germany,
		Hong_Kong,
		India,
		Italy,
		Japan,
		Korea,
		Mexico,
		Norway,
		Singapore,
		Spain,
		Sweden,
		Switzerland,
		Taiwan,
		UK_Ireland,
		US
	}

	/// <summary>
	/// Data frequency; Intraday uses an Interval for its bar size.
	/// </summary>
	public enum PERIODICITY
	{
		Intraday,
		Daily,
		Weekly,
		Monthly
	}

}
