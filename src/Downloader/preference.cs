/*
 * Loads the downloader's settings from settings.xml, holds them in public fields and sorted lists,
 * and writes them back to the same file. The constructor reads the file if it exists, then builds
 * a preferencesDlg and copies the loaded values into it. addAdjustRecord and lastAdjustRecord add
 * adjustment records both to adjDataList and to the dialog's ItemsAdj, so the two stay in step.
 * Close suppresses the finalizer and rewrites the file; the finalizer writes it only for an
 * instance that was never closed.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace Downloader
{
	public class preference
	{
		public preference()
		{
	        // A relative name, so the file is looked up in the process's current working
	        // directory.
	        xmlFile = "settings.xml";
	        if (File.Exists(xmlFile))
            {
	            // read the xml file
			    sCurrDirectory = @"C:\";
                bAdjustOHLC = true;

                try
                {
                    // mQAllStkList is passed in, while the other lists and fields are filled
                    // directly by ReadXMLDoc.
                    ReadXMLDoc(mQAllStkList);
                }
                catch (Exception ex)
                {
                    // Whatever was read before the failure is kept, and the next Close overwrites
                    // the file with that partial state.
                    MessageBox.Show("settings.xml cannot be read, a new one will be created");
                    MessageBox.Show(ex.ToString());

                }
	        }
	        else
            {
	            MessageBox.Show("settings.xml not found, a new one will be created");
            }

            // The dialog is built after reading so it starts from the loaded values; the later add
            // methods rely on sd being set here.
            sd = new preferencesDlg(this);
            sd.listbox.SelectionMode = SelectionMode.One;

            sd.CurrentPath = sCurrDirectory;
            sd.RegisterEmail = sEmail;
            sd.RegisterLicenseKey = sLicenseKey;
            sd.AdjustOHLC = bAdjustOHLC;

            sd.Items.Clear();
            // Keys and values in mQAllStkList are the same path, so listing Values shows each path
            // once.
            foreach (string s in mQAllStkList.Values)
				sd.Items.Add(s);

			sd.ItemsAdj.Clear();
			foreach (adjustData ad in adjDataList.Values)
			{
				// One comma-joined line per record: path, stockname, adjdate, adjprice, lastdate.
				// For example, "D:\data,ABC,20050101,1.5,20050301".
				sd.ItemsAdj.Add(ad.directory + "," + ad.stockname + "," + ad.adjDate + "," + ad.adjPrice + "," + ad.iMaLastDate);
			}
		}

		/// <summary>
		/// The finalizer saves the file only for an instance that was never closed.
		/// </summary>
		~preference()
		{
			Close();
		}

		/// <summary>
		/// Writes the file; after that the finalizer does not write it again at collection.
		/// </summary>
		public void Close()
        {
            // The finalizer is suppressed before writing, so a failed write is not retried at
            // collection.
            GC.SuppressFinalize(this);
            WriteXMLDoc();
		}


        /// <summary>
        /// Treats the arrays as parallel pairs and adds each pair whose key is not already present.
        /// The key has no separator: "D:\data" + "ABC" + 20050101 gives "D:\dataABC20050101".
        /// </summary>
        public void addAdjustRecord(string directory, string stockname, int iMaLastDate, int[] aAdjDate, double[] aAdjPrice)
		{
			// Unequal lengths throw before any pair is added.
			if (aAdjDate.Length != aAdjPrice.Length)
				throw new METALIBLib.MLException("Error array size of Adj Date not equal to Adj Price",METALIBLib.E.BC_GENERIC);

			for ( int i=0 ; i < aAdjDate.Length ; i++ )
			{
				if ( ! adjDataList.ContainsKey(directory + stockname + aAdjDate[i]))
				{
						adjDataList.Add(directory + stockname + aAdjDate[i],new adjustData(directory,stockname,iMaLastDate,aAdjDate[i],aAdjPrice[i]));
						sd.ItemsAdj.Add(directory + "," + stockname + "," + aAdjDate[i] + "," + aAdjPrice[i] + "," + iMaLastDate);
				}
			}
		}

		/// <summary>
		/// Adds only the last pair of the arrays. It returns true when that pair was new, and false
		/// when it already existed or the arrays are empty.
		/// </summary>
		public bool lastAdjustRecord(string directory, string stockname, int iMaLastDate, int[] aAdjDate, double[] aAdjPrice)
		{
		    // This check comes before the length check, so an empty aAdjDate returns false even if
		    // aAdjPrice is not empty.
		    if (aAdjDate.Length == 0)
		        return false;

			if (aAdjDate.Length != aAdjPrice.Length)
				throw new METALIBLib.MLException("Error array size of Adj Date not equal to Adj Price",METALIBLib.E.BC_GENERIC);

            int i = aAdjDate.Length-1;

            if (!adjDataList.ContainsKey(directory + stockname + aAdjDate[i]))
            {
                adjDataList.Add(directory + stockname + aAdjDate[i], new adjustData(directory, stockname, iMaLastDate, aAdjDate[i], aAdjPrice[i]));
                sd.ItemsAdj.Add(directory + "," + stockname + "," + aAdjDate[i] + "," + aAdjPrice[i] + "," + iMaLastDate);
                return true;
            }
            return false;
        }


		/// <summary>
		/// Modal; the dialog's result is discarded.
		/// </summary>
		public void ShowDialog()
		{
			sd.ShowDialog();
		}

		/// <summary>
		/// Streams the file and acts only on elements that have attributes, reading each attribute
		/// by index. After an attribute loop the reader sits on an attribute, so the later name
		/// checks compare that attribute's name. None of the attribute names used here equal an
		/// element name.
		/// </summary>
		private void ReadXMLDoc(SortedList pQList)
		{
			XmlTextReader txtReader = new XmlTextReader(xmlFile);
			// With no resolver, external DTDs and entities are not fetched.
			txtReader.XmlResolver = null;

			
			try
			{

				while (txtReader.Read())
				{
					switch (txtReader.NodeType)
					{
						case XmlNodeType.Element: // The node is an element.
							if ( txtReader.HasAttributes)
							{
                                if (txtReader.Name == "update")
                                {
                                    string strURL = "";
                                    for (int i = 0; i < txtReader.AttributeCount; i++)
                                    {
                                        txtReader.MoveToAttribute(i);
                                        // A path is kept only if the directory exists and is not
                                        // already listed; the ContainsValue check keeps
                                        // SortedList.Add from throwing on a repeat.
                                        if (txtReader.Name == "path" && Directory.Exists(txtReader.Value) && !pQList.ContainsValue(txtReader.Value))
                                        {
                                            strURL = txtReader.Value;
                                            pQList.Add(strURL, strURL);
                                        }
                                    }
                                }

                                if (txtReader.Name == "adjust")
                                {
									string directory = "";
                                    string stockname = "";
                                    int iMaLastDate = 0;
                                    int iAdjDate = 0;
                                    double dAdjPrice = 0.0;

                                    for (int i = 0; i < txtReader.AttributeCount; i++)
									{
										txtReader.MoveToAttribute(i);
										// A path whose directory is missing leaves directory
										// empty, and the record is still stored under a key that
										// starts with the stock name.
										if (txtReader.Name == "path" && Directory.Exists(txtReader.Value))
											directory = txtReader.Value;

										if (txtReader.Name == "stockname")
											stockname = txtReader.Value;
										
                                        // Non-numeric dates or prices throw here, and the
                                        // constructor catches the exception.
                                        if (txtReader.Name == "lastdate")
											iMaLastDate = Convert.ToInt32(txtReader.Value);

                                        if (txtReader.Name == "adjdate")
											iAdjDate = Convert.ToInt32(txtReader.Value);
										
										if (txtReader.Name == "adjprice")
											dAdjPrice = Convert.ToDouble(txtReader.Value);
									}

                                    // When the same key appears more than once, the first record
                                    // read wins.
                                    if (!adjDataList.ContainsKey(directory + stockname + iAdjDate))
                                    {
                                        adjustData radj = new adjustData(directory, stockname, iMaLastDate, iAdjDate, dAdjPrice);
                                        adjDataList.Add(directory + stockname + iAdjDate, radj);
                                    }
                                }

                                if (txtReader.Name == "preferences")
                                {
                                    for (int i = 0; i < txtReader.AttributeCount; i++)
                                    {
                                        txtReader.MoveToAttribute(i);
                                        // A missing directory keeps the earlier value, @"C:\" when
                                        // the file was found.
                                        if (txtReader.Name == "path" && Directory.Exists(txtReader.Value))
                                            sCurrDirectory = txtReader.Value;
                                    }
                                }

                                if (txtReader.Name == "symbol")
                                {
                                    string exchange= "";
                                    string ticker = "";
                                    string name = "";
                                    
                                    for (int i = 0; i < txtReader.AttributeCount; i++)
                                    {
                                        txtReader.MoveToAttribute(i);

                                        if (txtReader.Name == "exchange")
                                            exchange = txtReader.Value;

                                        if (txtReader.Name == "ticker")
                                            ticker = txtReader.Value;
                                        
                                        if (txtReader.Name == "name")
                                            name = txtReader.Value;
                                    }

                                    // Keyed by exchange+ticker; a repeat is ignored, so the first
                                    // entry wins.
                                    if (!symbolList.ContainsKey(exchange+ticker))
                                    {
                                        symbolData sData =  new symbolData(exchange, ticker, name);
                                        symbolList.Add(exchange+ticker, sData);
                                    }
                                }

                                if (txtReader.Name == "license")
                                {
                                    for (int i = 0; i < txtReader.AttributeCount; i++)
                                    {
                                        txtReader.MoveToAttribute(i);

                                        if (txtReader.Name == "email")
                                            sEmail = txtReader.Value;

                                        if (txtReader.Name == "licensekey")
                                            sLicenseKey = txtReader.Value;
                                    }
                                }

				                if (txtReader.Name == "adjustOHLC")
                                {
                                    for (int i = 0; i < txtReader.AttributeCount; i++)
                                    {
                                        txtReader.MoveToAttribute(i);

                                        if (txtReader.Name == "value")
                                        {
                                            // Only an exact, case-sensitive "Y" turns the option
                                            // on; any other value turns it off.
                                            if (txtReader.Value.Equals("Y"))
                                            {
                                                bAdjustOHLC = true;
                                            }
                                            else
                                            {
                                                bAdjustOHLC = false;
                                            }
                                        }
                                    }
				                }
							}
							break;
						// All other node types are skipped; only element attributes carry
						// settings.
						case XmlNodeType.Attribute: // The node is an attribute
							break;
						case XmlNodeType.Text: // The node is text
							break;
						case XmlNodeType.CDATA: //The node is CDATA
							break;
						case XmlNodeType.EntityReference: // The node is an entity reference
							break;
						case XmlNodeType.Entity: // The node is an entity declaration
							break;
						case XmlNodeType.ProcessingInstruction: // The node is a PI
							break;
						case XmlNodeType.Comment: // The node is a comment
							break;
						case XmlNodeType.Document: // The node is a document
							break;
						case XmlNodeType.DocumentType: // The node is DOCTYPE
							break;
						case XmlNodeType.DocumentFragment: //  The node is a document fragment
							break;
						case XmlNodeType.Notation: // The node is a notation
							break;
						case XmlNodeType.Whitespace: // The node is whitespace
							break;
						case XmlNodeType.SignificantWhitespace: // The node is significant whitespace
							break;
						case XmlNodeType.EndElement: // The node is an end element tag
							break;
						case XmlNodeType.EndEntity: // Returned when XmlReader gets to the end of the entity replacement as a result of a call to ResolveEntity
							break;
						case XmlNodeType.XmlDeclaration: // The node is an xml declaration
							break;
						default:
							break;
					}
				}
			}
			finally
			{
				// Closing in finally releases the file even when parsing throws, so Close can
				// later rewrite it.
				txtReader.Close();
			}
		}

        /// <summary>
        /// Overwrites settings.xml entirely under a root element named "xml". The reader does not
        /// depend on the order of the sections.
        /// </summary>
        public void WriteXMLDoc()
        {
            // A null encoding makes XmlTextWriter write UTF-8.
            XmlTextWriter txtWriter = new XmlTextWriter(xmlFile, null);
            txtWriter.Formatting = Formatting.Indented;

            txtWriter.WriteStartDocument();
            txtWriter.WriteStartElement("xml");

            // Each path is written as its own "update" element, and ReadXMLDoc reads them back
            // into mQAllStkList.
            foreach (string s in mQAllStkList.Values)
            {
                txtWriter.WriteStartElement("update");
                txtWriter.WriteAttributeString("path", s);
                txtWriter.WriteEndElement();
            }

			foreach(adjustData ad in adjDataList.Values)
			{
				txtWriter.WriteStartElement("adjust");
				txtWriter.WriteAttributeString("path", ad.directory);
				txtWriter.WriteAttributeString("stockname", ad.stockname);
                txtWriter.WriteAttributeString("lastdate", ad.iMaLastDate.ToString());
                txtWriter.WriteAttributeString("adjdate", ad.adjDate.ToString());
				txtWriter.WriteAttributeString("adjprice", ad.adjPrice.ToString());
				txtWriter.WriteEndElement();
			}

            // symbolList is not shown in the dialog; it is only read from and written back to the
            // file.
            foreach (symbolData sData in symbolList.Values)
            {
                txtWriter.WriteStartElement("symbol");
                txtWriter.WriteAttributeString("exchange", sData.exchange);
                txtWriter.WriteAttributeString("ticker", sData.ticker);
                txtWriter.WriteAttributeString("name", sData.name);
                txtWriter.WriteEndElement();
            }

            txtWriter.WriteStartElement("preferences");
            txtWriter.WriteAttributeString("path", sCurrDirectory);
            txtWriter.WriteEndElement();

            txtWriter.WriteStartElement("license");
            txtWriter.WriteAttributeString("email", sEmail);
            txtWriter.WriteAttributeString("licensekey", sLicenseKey);
            txtWriter.WriteEndElement();

			txtWriter.WriteStartElement("adjustOHLC");
            // "Y" or "N", the only forms ReadXMLDoc checks for.
            if (bAdjustOHLC)
            {
                txtWriter.WriteAttributeString("value", "Y");
            }
            else
            {
                txtWriter.WriteAttributeString("value", "N");
            }
            txtWriter.WriteEndElement();


            // Closes the "xml" root element before the document ends.
            txtWriter.WriteEndElement();
            txtWriter.WriteEndDocument();

            // Flushing before Close makes sure all buffered output reaches the file.
            txtWriter.Flush();
            txtWriter.Close();
        }

        private string xmlFile;
        public string sCurrDirectory;
        public string sEmail;
        public string sLicenseKey;
        public bool bAdjustOHLC;

        /// <summary>
        /// Holds update paths, each used as both key and value.
        /// </summary>
        public SortedList mQAllStkList = new SortedList();

		/// <summary>
		/// Created in the constructor; the add methods append to its ItemsAdj.
		/// </summary>
		private preferencesDlg sd;

		/// <summary>
		/// Holds adjustData entries keyed by directory + stockname + adjDate, with no separator.
		/// </summary>
		public SortedList adjDataList = new SortedList();

        /// <summary>
        /// Holds symbolData entries keyed by exchange + ticker.
        /// </summary>
        public SortedList symbolList = new SortedList();
    }
}
