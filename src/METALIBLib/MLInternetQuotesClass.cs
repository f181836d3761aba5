/*
 * Downloads stock prices over HTTP as CSV text and unpacks them into public arrays and scalar
 * fields for the caller to read afterwards. GetQuoteFromWebSite pages through a date range and
 * collects raw CSV lines. DownloadHistoricalQuotes and DownloadHistoricalAdjustments split those
 * lines into parallel arrays indexed by row. GetTodayQuoteFromWebSite fetches a single line, which
 * DownloadTodayQuotes parses into the single-day fields. Each download overwrites the fields it
 * fills, so results must be read before the next call of the same kind, and dates are kept
 * throughout as yyyyMMdd integers.
 */
namespace METALIBLib
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;

    public class MLInternetQuotesClass
    {
        public string[] ActiveConnections;
        /// <summary>
        /// Filled by DownloadHistoricalAdjustments: each index holds a row's date and the value
        /// from that row's second field.
        /// </summary>
        public int[] aAdjDate;
        public double[] aAdjPrice;
        /// <summary>
        /// Parallel arrays filled by DownloadHistoricalQuotes; index i in every array describes the
        /// same row, in the order GetQuoteFromWebSite returns them.
        /// </summary>
        public int[] aiDate;
        public double[] adClose;
        public double[] adHigh;
        public double[] adLow;
        public double[] adOpen;
        public double[] adOpenInt;
        public double[] adVolume;
        public string[] Connections;
        /// <summary>
        /// Single-day values set by DownloadTodayQuotes; a field the service reports as N/A is
        /// stored as 0.0.
        /// </summary>
        public double dClose;
        public double dHigh;
        public double dLow;
        public double dOpen;
        public double dOpenInt;
        public double dVolume;
        public int iDate;

        public MLInternetQuotesClass()
        {
        }

        ~MLInternetQuotesClass()
        {
        }

        public bool IsConnectionRunning(string conn)
        {
            return true;
        }

        public bool IsOnline()
        {
            return true;
        }

        public void Dial(string sConnectionName)
        {
        }

        public void DownloadQuotes(string sDownloadSymbol, MARKETPLACES Market)
        {
        }

        /// <summary>
        /// Returns the data lines, without headers, for strsymbol between iStartDate and iLastDate
        /// inclusive. It requests the range start..iEndDate, then moves iEndDate to the date of the
        /// last row read and asks again, stopping once a response adds no new row. getPrice picks
        /// the g=d or the g=v query.
        /// </summary>
        private string[] GetQuoteFromWebSite(string strsymbol, int iStartDate, int iLastDate, bool getPrice)
        {
            if (iStartDate == 0)
            {
                // A zero start date is replaced by 19600101, so the range begins there.
                iStartDate = 19600101;
            }
            // The query's month parameters count from zero, so 19600101 gives a=0, b=1, c=1960.
            int iStartMonth = MSUtility.MStools.toDate(iStartDate).Month - 1;
            int iStartDay = MSUtility.MStools.toDate(iStartDate).Day;
            int iStartYear = MSUtility.MStools.toDate(iStartDate).Year;
            // iEndDate moves on each pass, while iLastDate stays fixed as the upper bound of the
            // row filter.
            int iEndDate = iLastDate;
            int iPrevDate = 0;
            bool bNewRows = true;
            ArrayList list = new ArrayList();
            while (bNewRows)
            {
                int iEndMonth = MSUtility.MStools.toDate(iEndDate).Month - 1;
                int iEndDay = MSUtility.MStools.toDate(iEndDate).Day;
                int iEndYear = MSUtility.MStools.toDate(iEndDate).Year;
                string sRequestUri;
                if (getPrice)
                {
                    sRequestUri = "http://ichart.yahoo.com/table.csv?s=" + strsymbol + "&d=" + iEndMonth + "&e=" + iEndDay + "&f=" + iEndYear + "&g=d&a=" + iStartMonth + "&b=" + iStartDay + "&c=" + iStartYear + "&ignore=.csv";
                }
                else
                {
                    sRequestUri = "http://ichart.yahoo.com/table.csv?s=" + strsymbol + "&d=" + iEndMonth + "&e=" + iEndDay + "&f=" + iEndYear + "&g=v&a=" + iStartMonth + "&b=" + iStartDay + "&c=" + iStartYear + "&ignore=.csv";
                }
                try
                {
                    WebResponse response = WebRequest.Create(sRequestUri).GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII);
                    // Cleared here so that a response that adds no accepted row ends the outer
                    // loop.
                    bNewRows = false;
                    // The first line is the CSV header and is discarded.
                    reader.ReadLine();
                    while (reader.Peek() > 0)
                    {
                        string sLine = reader.ReadLine();
                        string[] sFields = sLine.Split(',');
                        // Dates arrive as d-MMM-yy with English month names; for example 5-Mar-04
                        // becomes 20040305.
                        int iRowDate = Convert.ToInt32(DateTime.ParseExact(sFields[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                        // The next request ends at the last date read, so its first row can repeat
                        // that date. Comparing with iPrevDate drops such a repeat, and rows
                        // outside the requested range are ignored.
                        if ((iRowDate != iPrevDate) && ((iRowDate >= iStartDate) && (iRowDate <= iLastDate)))
                        {
                            list.Add(sLine);
                            iPrevDate = iRowDate;
                            bNewRows = true;
                        }
                        // Set for every row, accepted or not, so the next request ends at the last
                        // row this response held.
                        iEndDate = iRowDate;
                    }
                    reader.Close();
                }
                catch (WebException)
                {
                    // A failed first request gives an empty array; a failure after earlier pages
                    // were read is passed on, as the rows read so far are not the whole range.
                    if (list.Count == 0)
                        return new string[0];
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures, such as a malformed date, end the whole download.
                    throw ex;
                }
            }
            // After reversal, the rows read last come first in the result.
            list.Reverse();
            string[] sLines = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                sLines[i] = (string) list[i];
            }
            return sLines;
        }

        /// <summary>
        /// Fills the OHLC arrays from the price lines, reading fields by position: 0 date, 1 open,
        /// 2 high, 3 low, 4 close, 5 volume, 6 adjusted close. When no line comes back, the arrays
        /// keep whatever an earlier call put in them.
        /// </summary>
        public void DownloadHistoricalQuotes(string sDownloadSymbol, int iStartDate, int iLastDate, DOWNLOADINTERVAL Interval, bool bAdjustOHLC)
        {
            string[] sLines = GetQuoteFromWebSite(sDownloadSymbol, iStartDate, iLastDate, true);
            if (sLines.Length != 0)
            {
                aiDate = new int[sLines.Length];
                adOpen = new double[sLines.Length];
                adHigh = new double[sLines.Length];
                adLow = new double[sLines.Length];
                adClose = new double[sLines.Length];
                adVolume = new double[sLines.Length];
                adOpenInt = new double[sLines.Length];
                for (int i = 0; i < sLines.Length; i++)
                {
                    string[] sFields = sLines[i].Split(',');
                    // A line with no comma yields one field and is treated as a failed download.
                    if (sFields.Length > 1)
                    {
                        aiDate[i] = Convert.ToInt32(DateTime.ParseExact(sFields[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                        if (bAdjustOHLC)
                        {
                            // With bAdjustOHLC, values are scaled by adjusted close over close.
                            // For a close of 50 and an adjusted close of 25 the ratio is 0.5, so
                            // an open of 48 becomes 24 and a volume of 1000 becomes 2000. A close
                            // of zero makes the ratio infinite or NaN.
                            double dRatio = Convert.ToDouble(sFields[6], NumberFormatInfo.InvariantInfo) / Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo);
                            adOpen[i] = Convert.ToDouble(sFields[1], NumberFormatInfo.InvariantInfo) * dRatio;
                            adHigh[i] = Convert.ToDouble(sFields[2], NumberFormatInfo.InvariantInfo) * dRatio;
                            adLow[i] = Convert.ToDouble(sFields[3], NumberFormatInfo.InvariantInfo) * dRatio;
                            // The adjusted close itself becomes the close, unscaled.
                            adClose[i] = Convert.ToDouble(sFields[6], NumberFormatInfo.InvariantInfo);
                            adVolume[i] = Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo) / dRatio;
                            // Open interest holds the unscaled close times the unscaled volume,
                            // the same as in the other branch.
                            adOpenInt[i] = Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo);
                        }
                        else
                        {
                            adOpen[i] = Convert.ToDouble(sFields[1], NumberFormatInfo.InvariantInfo);
                            adHigh[i] = Convert.ToDouble(sFields[2], NumberFormatInfo.InvariantInfo);
                            adLow[i] = Convert.ToDouble(sFields[3], NumberFormatInfo.InvariantInfo);
                            adClose[i] = Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo);
                            adVolume[i] = Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo);
                            adOpenInt[i] = Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo);
                        }
                    }
                    else
                    {
                        throw new MLException("Error fetch quote from Internet", E.BC_GENERIC);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the g=v query and stores each line's date and second field. Unlike
        /// DownloadHistoricalQuotes, the arrays are replaced even when no line comes back, which
        /// leaves them empty.
        /// </summary>
        public void DownloadHistoricalAdjustments(string sDownloadSymbol, int iStartDate, int iLastDate, DOWNLOADINTERVAL Interval)
        {
            string[] sLines = GetQuoteFromWebSite(sDownloadSymbol, iStartDate, iLastDate, false);
            aAdjDate = new int[sLines.Length];
            aAdjPrice = new double[sLines.Length];
            for (int i = 0; i < sLines.Length; i++)
            {
                string[] sFields = sLines[i].Split(',');
                if (sFields.Length > 1)
                {
                    aAdjDate[i] = Convert.ToInt32(DateTime.ParseExact(sFields[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                    aAdjPrice[i] = Convert.ToDouble(sFields[1], NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    throw new MLException("Error fetch Adjustments from Internet", E.BC_GENERIC);
                }
            }
        }

        /// <summary>
        /// Returns only the last line of the response, or an empty string when the response has no
        /// text.
        /// </summary>
        private string GetTodayQuoteFromWebSite(string strsymbol)
        {
            string sRequestUri = "http://finance.yahoo.com/d/quotes.csv?s=" + strsymbol + "&f=d1ohgl1v&e=.csv";
            string sLine = "";
            try
            {
                StreamReader reader = new StreamReader(WebRequest.Create(sRequestUri).GetResponse().GetResponseStream(), Encoding.ASCII);
                while (reader.Peek() > 0)
                {
                    sLine = reader.ReadLine();
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sLine;
        }

        /// <summary>
        /// Parses the single line into iDate and the d fields by position: date, open, high, low,
        /// close, volume. An empty response splits into one field and ends in the MLException
        /// below.
        /// </summary>
        public void DownloadTodayQuotes(string sDownloadSymbol, DOWNLOADINTERVAL Interval)
        {
            string sLine = GetTodayQuoteFromWebSite(sDownloadSymbol);
            string[] sFields = sLine.Split(',');
            // The date field arrives wrapped in double quotes, which ParseExact would reject.
            sFields[0] = sFields[0].Trim('"');
            if (sFields.Length > 1)
            {
                try
                {
                    // M and d accept one or two digits; for example 3/5/2004 becomes 20040305.
                    iDate = Convert.ToInt32(DateTime.ParseExact(sFields[0], "%M/%d/yyyy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                    if (sFields[1].Equals("N/A"))
                    {
                        dOpen = 0.0;
                    }
                    else
                    {
                        dOpen = Convert.ToDouble(sFields[1], NumberFormatInfo.InvariantInfo);
                    }
                    if (sFields[2].Equals("N/A"))
                    {
                        dHigh = 0.0;
                    }
                    else
                    {
                        dHigh = Convert.ToDouble(sFields[2], NumberFormatInfo.InvariantInfo);
                    }
                    if (sFields[3].Equals("N/A"))
                    {
                        dLow = 0.0;
                    }
                    else
                    {
                        dLow = Convert.ToDouble(sFields[3], NumberFormatInfo.InvariantInfo);
                    }
                    if (sFields[4].Equals("N/A"))
                    {
                        dClose = 0.0;
                    }
                    else
                    {
                        dClose = Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo);
                    }
                    if (sFields[5].Equals("N/A"))
                    {
                        dVolume = 0.0;
                    }
                    else
                    {
                        dVolume = Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo);
                    }
                    // Open interest is close times volume, or 0.0 when either of them is N/A.
                    if (sFields[4].Equals("N/A") || sFields[5].Equals("N/A"))
                    {
                        dOpenInt = 0.0;
                    }
                    else
                    {
                        dOpenInt = Convert.ToDouble(sFields[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(sFields[5], NumberFormatInfo.InvariantInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Fewer than six fields, or a value that cannot be parsed, lands here. The raw
                    // line and the exception are traced before the exception is passed on.
                    System.Diagnostics.Trace.WriteLine("Exception DownloadTodayQuotes>" + sLine);
                    System.Diagnostics.Trace.WriteLine("Exception>" + ex.ToString());
                    throw ex;
                }
            }
            else
            {
                throw new MLException("Error fetch quote from Internet", E.BC_GENERIC);
            }
        }

        public void HangUp()
        {
        }

        public void ShowChart(string sDownloadSymbol)
        {
        }
    }
}
