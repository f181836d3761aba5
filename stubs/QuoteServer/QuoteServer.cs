// Stand-in for the internet quote service that MLInternetQuotesClass downloads from, which no
// longer answers. It serves the service's two requests from CSV files on this machine and is
// reached as an http proxy (http_proxy=http://127.0.0.1:PORT/), so the client code stays as
// written. Run: mono QuoteServer.exe PORT DATADIR
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace QuoteServer
{
	/// <summary>
	/// Answers table.csv (g=d prices, g=v dividends) and quotes.csv from DATADIR/SYMBOL.csv and
	/// DATADIR/SYMBOL.div.csv.
	/// </summary>
	public class QuoteServer
	{
		private static CultureInfo enUS = new CultureInfo("en-US");
		private HttpListener listener = new HttpListener();
		private string sDataDir;

		public static void Main(string[] args)
		{
			QuoteServer server = new QuoteServer(Convert.ToInt32(args[0]), args[1]);
			Console.WriteLine("QuoteServer listening on port " + args[0] + ", data in " + args[1]);
			server.Serve();
		}

		public QuoteServer(int iPort, string sDataDir)
		{
			this.sDataDir = sDataDir;
			// "+" takes every host name, as proxied requests name the service's host.
			listener.Prefixes.Add("http://+:" + iPort + "/");
			listener.Start();
		}

		/// <summary>
		/// Answers requests until Stop is called.
		/// </summary>
		public void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				Answer(context);
			}
		}

		/// <summary>
		/// Answers requests on a background thread until Stop is called.
		/// </summary>
		public void Start()
		{
			Thread thread = new Thread(new ThreadStart(Serve));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string sSymbol = request.QueryString["s"];
			string sFile = Path.Combine(sDataDir, sSymbol + ".csv");
			string sReply = null;
			if (File.Exists(sFile))
			{
				if (request.Url.AbsolutePath.EndsWith("/table.csv"))
				{
					DateTime dStart = RequestDate(request, "a", "b", "c");
					DateTime dEnd = RequestDate(request, "d", "e", "f");
					if (request.QueryString["g"] == "v")
						sReply = Table("Date,Dividends", Path.Combine(sDataDir, sSymbol + ".div.csv"), dStart, dEnd);
					else
						sReply = Table("Date,Open,High,Low,Close,Volume,Adj Close", sFile, dStart, dEnd);
				}
				else if (request.Url.AbsolutePath.EndsWith("/quotes.csv"))
				{
					sReply = TodayQuote(sFile);
				}
			}

			HttpListenerResponse response = context.Response;
			if (sReply == null)
			{
				response.StatusCode = 404;
				sReply = "Not found";
			}
			byte[] reply = Encoding.ASCII.GetBytes(sReply);
			response.ContentType = "text/csv";
			response.ContentLength64 = reply.Length;
			response.OutputStream.Write(reply, 0, reply.Length);
			response.Close();
		}

		/// <summary>
		/// The date of a request's month (counted from 0), day and year fields.
		/// </summary>
		private static DateTime RequestDate(HttpListenerRequest request, string sMonth, string sDay, string sYear)
		{
			return new DateTime(Convert.ToInt32(request.QueryString[sYear]), Convert.ToInt32(request.QueryString[sMonth]) + 1, Convert.ToInt32(request.QueryString[sDay]));
		}

		/// <summary>
		/// The rows of a data file without its header line, each split into its fields, sorted
		/// newest first; none when there is no such file.
		/// </summary>
		private static ArrayList Rows(string sFile)
		{
			ArrayList rows = new ArrayList();
			if (!File.Exists(sFile)) return rows;
			string[] lines = File.ReadAllLines(sFile);
			for (int i = 1; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length > 0)
					rows.Add(lines[i].Trim().Split(','));
			}
			rows.Sort(new NewestFirst());
			return rows;
		}

		private class NewestFirst : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.CompareOrdinal(((string[])y)[0], ((string[])x)[0]);
			}
		}

		/// <summary>
		/// A header line, then the rows from dStart to dEnd, newest first, dated d-MMM-yy.
		/// </summary>
		private static string Table(string sHeader, string sFile, DateTime dStart, DateTime dEnd)
		{
			StringBuilder table = new StringBuilder(sHeader + "\n");
			foreach (string[] row in Rows(sFile))
			{
				DateTime dDate = DateTime.ParseExact(row[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
				if (dDate < dStart || dDate > dEnd) continue;
				row[0] = dDate.ToString("d-MMM-yy", enUS);
				table.Append(string.Join(",", row) + "\n");
			}
			return table.ToString();
		}

		/// <summary>
		/// One line "M/d/yyyy",open,high,low,close,volume from the newest row; an empty field is
		/// sent as N/A.
		/// </summary>
		private static string TodayQuote(string sFile)
		{
			ArrayList rows = Rows(sFile);
			if (rows.Count == 0) return null;
			string[] row = (string[])rows[0];
			StringBuilder quote = new StringBuilder("\"" + DateTime.ParseExact(row[0], "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("M/d/yyyy", enUS) + "\"");
			for (int i = 1; i <= 5; i++)
			{
				quote.Append(",");
				quote.Append(i < row.Length && row[i].Length > 0 ? row[i] : "N/A");
			}
			return quote.ToString() + "\n";
		}
	}
}
