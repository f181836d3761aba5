using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Downloader.Tests
{
	/// <summary>
	/// Runs the quote-service stand-in on a free loopback port over a data folder of the test's
	/// own, and points the process's web proxy at it.
	/// </summary>
	public class QuoteService : IDisposable
	{
		public string sDataDir = TestFolder.Create();
		private QuoteServer.QuoteServer server;

		public QuoteService()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = new QuoteServer.QuoteServer(iPort, sDataDir);
			server.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + iPort + "/");
		}

		/// <summary>
		/// Writes DATADIR/sFile: the header line, then the rows.
		/// </summary>
		public void Write(string sFile, string sHeader, params string[] rows)
		{
			File.WriteAllText(Path.Combine(sDataDir, sFile), sHeader + "\n" + string.Join("\n", rows) + "\n");
		}

		public void Dispose()
		{
			server.Stop();
		}
	}
}
