using System;
using System.Collections;
using System.Globalization;
using System.IO;
using METALIBLib;

namespace Example
{
	/// <summary>
	/// Makes DIR a MetaStock folder when it holds none, adds a daily security when one is given,
	/// then prints every security of DIR with its records.
	/// Run: MONO_IOMAP=all mono Example.exe DIR [SYMBOL NAME yyyyMMdd]
	/// </summary>
	public class Example
	{
		public static void Main(string[] args)
		{
			if (args.Length != 1 && args.Length != 4)
			{
				Console.WriteLine("Usage: Example.exe DIR [SYMBOL NAME yyyyMMdd]");
				return;
			}
			string sDirectory = args[0];
			Directory.CreateDirectory(sDirectory);

			MLWriterClass writer = new MLWriterClass();
			writer.OpenDirectory(sDirectory);
			if (!writer.IsMetastockDirectory())
				writer.CreateDirectory(sDirectory);
			if (args.Length == 4)
			{
				DateTime firstDate = DateTime.ParseExact(args[3], "yyyyMMdd", CultureInfo.InvariantCulture);
				writer.AppendSecurity(args[1], args[2], PERIODICITY.Daily, firstDate);
			}
			writer.CloseDirectory();

			MLReaderClass reader = new MLReaderClass();
			reader.OpenDirectory(sDirectory);
			ArrayList names = new ArrayList();
			while (reader.iMaRecordsLeft > 0)
			{
				reader.ReadMaster();
				names.Add(reader.sMaSecName);
			}
			foreach (string sName in names)
			{
				reader.OpenSecurityByName(sName);
				Console.WriteLine(reader.sMaSecSymbol + " " + sName + " " + reader.MaPeriodicity + ", " + reader.iSeRecords + " records, " + reader.iMaFirstDate + " to " + reader.iMaLastDate);
				reader.ReadDayArray();
				for (int i = 0; i < reader.iSeRecords; i++)
				{
					Console.WriteLine("  " + reader.iSeADate[i] + " " + reader.dSeAOpen[i] + " " + reader.dSeAHigh[i] + " " + reader.dSeALow[i] + " " + reader.dSeAClose[i] + " " + reader.dSeAVolume[i]);
				}
				reader.CloseSecurity();
			}
			reader.CloseDirectory();
		}
	}
}
