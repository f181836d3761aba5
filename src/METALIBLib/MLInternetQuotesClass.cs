namespace METALIBLib
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;

    public class MLInternetQuotesClass
    {
        public string[] ActiveConnections;
        public int[] aAdjDate;
        public double[] aAdjPrice;
        public int[] aiDate;
        public double[] adClose;
        public double[] adHigh;
        public double[] adLow;
        public double[] adOpen;
        public double[] adOpenInt;
        public double[] adVolume;
        public string[] Connections;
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

        /// <summary>
        /// Always reports the connection as running.
        /// </summary>
        public bool IsConnectionRunning(string conn)
        {
            return true;
        }

        /// <summary>
        /// Always reports being online.
        /// </summary>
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
        /// Pages backwards through the history service: each reply lists rows newest first, so the
        /// next request ends at the oldest date just read. The result is returned oldest first, one
        /// line per date.
        /// </summary>
        private string[] GetQuoteFromWebSite(string strsymbol, int iStartDate, int iLastDate, bool getPrice)
        {
            // Zero means no lower bound, so the request starts at 19600101.
            if (iStartDate == 0)
            {
                iStartDate = 19600101;
            }
            // The service takes months zero based, so March goes out as 2.
            int num = MSUtility.MStools.toDate(iStartDate).Month - 1;
            int num2 = MSUtility.MStools.toDate(iStartDate).Day;
            int year = MSUtility.MStools.toDate(iStartDate).Year;
            int num4 = iLastDate;
            int num5 = 0;
            // Cleared at the start of each reply and set again only when that reply adds a new
            // date. A reply with nothing new ends the loop.
            bool flag = true;
            ArrayList list = new ArrayList();
            while (flag)
            {
                int num9;
                int num8;
                int num7;
                int num6;
                num6 = MSUtility.MStools.toDate(num4).Month - 1;
                num7 = MSUtility.MStools.toDate(num4).Day;
                num8 = MSUtility.MStools.toDate(num4).Year;
                num9 = 0;
                string requestUriString = "";
                if (getPrice)
                {
                    // g=d asks for daily price rows and g=v for dividend rows. Otherwise the two
                    // requests are the same.
                    requestUriString = "http://ichart.yahoo.com/table.csv?s=" + strsymbol + "&d=" + num6 + "&e=" + num7 + "&f=" + num8 + "&g=d&a=" + num + "&b=" + num2 + "&c=" + year + "&ignore=.csv";
                }
                else
                {
                    requestUriString = "http://ichart.yahoo.com/table.csv?s=" + strsymbol + "&d=" + num6 + "&e=" + num7 + "&f=" + num8 + "&g=v&a=" + num + "&b=" + num2 + "&c=" + year + "&ignore=.csv";
                }
                try
                {
                    HttpWebResponse response = (HttpWebResponse) WebRequest.Create(requestUriString).GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII);
                    flag = false;
                    // Skips the header line.
                    reader.ReadLine();
                    while (reader.Peek() > 0)
                    {
                        string str2 = reader.ReadLine();
                        char[] separator = new char[] { ',' };
                        string[] strArray = str2.Split(separator);
                        // Turns "5-Mar-09" into 20090305. The two digit year is resolved by the
                        // en-US calendar.
                        num9 = Convert.ToInt32(DateTime.ParseExact(strArray[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                        // The row at the page boundary comes back again as the first row of the
                        // next page. Skipping a date equal to the last one kept drops that repeat.
                        if ((num9 != num5) && ((num9 >= iStartDate) && (num9 <= iLastDate)))
                        {
                            list.Add(str2);
                            num5 = num9;
                            flag = true;
                        }
                        // Moves the end of the next request to the oldest date in this reply.
                        num4 = num9;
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
                catch (Exception exception1)
                {
                    throw exception1;
                }
            }
            // Turns the newest-first order into oldest first.
            list.Reverse();
            string[] strArray2 = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                strArray2[i] = (string) list[i];
            }
            return strArray2;
        }

        public void DownloadHistoricalQuotes(string sDownloadSymbol, int iStartDate, int iLastDate, DOWNLOADINTERVAL Interval, bool bAdjustOHLC)
        {
            char[] separator = new char[] { ',' };
            string[] strArray2 = this.GetQuoteFromWebSite(sDownloadSymbol, iStartDate, iLastDate, true);
            // With no rows, the arrays from the previous call are left as they were.
            if (strArray2.Length != 0)
            {
                this.aiDate = new int[strArray2.Length];
                this.adOpen = new double[strArray2.Length];
                this.adHigh = new double[strArray2.Length];
                this.adLow = new double[strArray2.Length];
                this.adClose = new double[strArray2.Length];
                this.adVolume = new double[strArray2.Length];
                this.adOpenInt = new double[strArray2.Length];
                for (int i = 0; i < strArray2.Length; i++)
                {
                    string[] strArray3 = strArray2[i].Split(separator);
                    if (strArray3.Length > 1)
                    {
                        this.aiDate[i] = Convert.ToInt32(DateTime.ParseExact(strArray3[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                        if (bAdjustOHLC)
                        {
                            // Columns are date, open, high, low, close, volume, adjusted close.
                            // Prices are scaled by adjusted close over close, and volume by the
                            // inverse. Close 50 and adjusted close 25 give 0.5, so an open of 48
                            // becomes 24 and a volume of 1000 becomes 2000.
                            double num2 = Convert.ToDouble(strArray3[6], NumberFormatInfo.InvariantInfo) / Convert.ToDouble(strArray3[4], NumberFormatInfo.InvariantInfo);
                            this.adOpen[i] = Convert.ToDouble(strArray3[1], NumberFormatInfo.InvariantInfo) * num2;
                            this.adHigh[i] = Convert.ToDouble(strArray3[2], NumberFormatInfo.InvariantInfo) * num2;
                            this.adLow[i] = Convert.ToDouble(strArray3[3], NumberFormatInfo.InvariantInfo) * num2;
                            this.adClose[i] = Convert.ToDouble(strArray3[6], NumberFormatInfo.InvariantInfo);
                            this.adVolume[i] = Convert.ToDouble(strArray3[5], NumberFormatInfo.InvariantInfo) / num2;
                            // Holds close times volume, using the unadjusted values in both
                            // branches.
                            this.adOpenInt[i] = Convert.ToDouble(strArray3[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(strArray3[5], NumberFormatInfo.InvariantInfo);
                        }
                        else
                        {
                            this.adOpen[i] = Convert.ToDouble(strArray3[1], NumberFormatInfo.InvariantInfo);
                            this.adHigh[i] = Convert.ToDouble(strArray3[2], NumberFormatInfo.InvariantInfo);
                            this.adLow[i] = Convert.ToDouble(strArray3[3], NumberFormatInfo.InvariantInfo);
                            this.adClose[i] = Convert.ToDouble(strArray3[4], NumberFormatInfo.InvariantInfo);
                            this.adVolume[i] = Convert.ToDouble(strArray3[5], NumberFormatInfo.InvariantInfo);
                            this.adOpenInt[i] = Convert.ToDouble(strArray3[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(strArray3[5], NumberFormatInfo.InvariantInfo);
                        }
                    }
                    else
                    {
                        throw new MLException("Error fetch quote from Internet", E.BC_GENERIC);
                    }
                }
            }
        }

        public void DownloadHistoricalAdjustments(string sDownloadSymbol, int iStartDate, int iLastDate, DOWNLOADINTERVAL Interval)
        {
            char[] separator = new char[] { ',' };
            string[] strArray2 = this.GetQuoteFromWebSite(sDownloadSymbol, iStartDate, iLastDate, false);
            // Unlike the price arrays, these are replaced even when no rows came back.
            this.aAdjDate = new int[strArray2.Length];
            this.aAdjPrice = new double[strArray2.Length];
            for (int i = 0; i < strArray2.Length; i++)
            {
                string[] strArray3 = strArray2[i].Split(separator);
                if (strArray3.Length > 1)
                {
                    this.aAdjDate[i] = Convert.ToInt32(DateTime.ParseExact(strArray3[0], "d-MMM-yy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                    // Only the second column is kept.
                    this.aAdjPrice[i] = Convert.ToDouble(strArray3[1], NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    throw new MLException("Error fetch Adjustments from Internet", E.BC_GENERIC);
                }
            }
        }

        private string GetTodayQuoteFromWebSite(string strsymbol)
        {
            string requestUriString = "http://finance.yahoo.com/d/quotes.csv?s=" + strsymbol + "&f=d1ohgl1v&e=.csv";
            string str2 = "";
            try
            {
                StreamReader reader = new StreamReader(((HttpWebResponse) WebRequest.Create(requestUriString).GetResponse()).GetResponseStream(), Encoding.ASCII);
                // Only the last line of the reply is kept. An empty reply yields "", which the
                // caller rejects.
                while (reader.Peek() > 0)
                {
                    str2 = reader.ReadLine();
                }
                reader.Close();
            }
            catch (Exception exception1)
            {
                throw exception1;
            }
            return str2;
        }

        public void DownloadTodayQuotes(string sDownloadSymbol, DOWNLOADINTERVAL Interval)
        {
            char[] chArray1 = new char[] { ',' };
            string str = this.GetTodayQuoteFromWebSite(sDownloadSymbol);
            // Fields are read in the order date, open, high, low, close, volume.
            string[] strArray = str.Split(chArray1);
            char[] anyOf = "\"".ToCharArray();
            // The date comes back wrapped in double quotes.
            strArray[0] = strArray[0].Trim(anyOf);
            if (strArray.Length > 1)
            {
                try
                {
                    // Month and day may be one digit, so "3/5/2009" gives 20090305.
                    this.iDate = Convert.ToInt32(DateTime.ParseExact(strArray[0], "%M/%d/yyyy", new CultureInfo("en-US")).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
                    // A field reported as "N/A" is stored as 0.
                    if (strArray[1].Equals("N/A"))
                    {
                        this.dOpen = 0.0;
                    }
                    else
                    {
                        this.dOpen = Convert.ToDouble(strArray[1], NumberFormatInfo.InvariantInfo);
                    }
                    if (strArray[2].Equals("N/A"))
                    {
                        this.dHigh = 0.0;
                    }
                    else
                    {
                        this.dHigh = Convert.ToDouble(strArray[2], NumberFormatInfo.InvariantInfo);
                    }
                    if (strArray[3].Equals("N/A"))
                    {
                        this.dLow = 0.0;
                    }
                    else
                    {
                        this.dLow = Convert.ToDouble(strArray[3], NumberFormatInfo.InvariantInfo);
                    }
                    if (strArray[4].Equals("N/A"))
                    {
                        this.dClose = 0.0;
                    }
                    else
                    {
                        this.dClose = Convert.ToDouble(strArray[4], NumberFormatInfo.InvariantInfo);
                    }
                    if (strArray[5].Equals("N/A"))
                    {
                        this.dVolume = 0.0;
                    }
                    else
                    {
                        this.dVolume = Convert.ToDouble(strArray[5], NumberFormatInfo.InvariantInfo);
                    }
                    // Set to 0 when either close or volume is missing, otherwise close times
                    // volume.
                    if (strArray[4].Equals("N/A") || strArray[5].Equals("N/A"))
                    {
                        this.dOpenInt = 0.0;
                    }
                    else
                    {
                        this.dOpenInt = Convert.ToDouble(strArray[4], NumberFormatInfo.InvariantInfo) * Convert.ToDouble(strArray[5], NumberFormatInfo.InvariantInfo);
                    }
                }
                catch (Exception exception1)
                {
                    System.Diagnostics.Trace.WriteLine("Exception DownloadTodayQuotes>" + str);
                    System.Diagnostics.Trace.WriteLine("Exception>" + exception1.ToString());
                    throw exception1;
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
