using System;
using System.IO;
using Xunit;

// The tests share the working directory (settings.xml), the web proxy and MStools' rounding,
// which are the whole process's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Downloader.Tests
{
	/// <summary>
	/// A new empty folder under the temp folder for one test.
	/// </summary>
	public static class TestFolder
	{
		public static string Create()
		{
			string sDirectory = Path.Combine(Path.GetTempPath(), "dltest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sDirectory);
			return sDirectory;
		}
	}
}
