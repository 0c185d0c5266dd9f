/*
 * Reads one Travelport XML file into a Transaction that carries a single BookingFile, working from
 * an XmlDocument loaded with DTD parsing on but no resolver. The first child of /GIDS picks the
 * path. TicketingData files get their identifiers from TicketEvent, are deserialized whole into
 * GIDS, and return at once. Any other file is read as an air booking: passengers, general
 * information, client code from invoice remarks, segments, phones, emails, custom client code and
 * custom fields. After loading, every failure becomes a parse warning, and the partly filled
 * booking file is still returned.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace cyveNex.Travelport
{
    public class FileImporter : Entities.Interfaces.IFileImporter
    {
        /// <summary>
        /// Copied onto each Transaction at the start of ImportFile, so a change takes effect on the
        /// next import.
        /// </summary>
        public bool DoConvert2Utc { get; set; }

        /// <summary>
        /// Set to the ItineraryInvoiceRemark nodes on each air-file import. It is read by
        /// ProcessInvoiceInfo, PaxItem.ProcessDIXML and ProcessCustomFieldMap. Until the next air
        /// file it keeps the previous file's list, or null.
        /// </summary>
        public XmlNodeList DIXmlNodes { get; set; }

        /// <summary>
        /// Replaced by a fresh document on every ImportFile call, so it reflects only the file
        /// being imported.
        /// </summary>
        public XmlDocument XmlDocument { get; set; }
        /// <summary>
        /// Defaults to true and is copied onto each Transaction like DoConvert2Utc.
        /// </summary>
        public bool DoLocationLookup { get; set; } = true;

        /// <summary>
        /// cyveNex File Importer for Travelport 1G files.
        /// The cyveNex.Travelport.FileImporter Class parses files for the cyveNex GDS.
        /// </summary>
        public FileImporter()
        {
            // GDSConfig is static, so each new importer replaces the settings seen by every other
            // importer. Later casts to TravelportSettings rely on this assignment having run.
            ApplicationConfiguration.GDSConfig = new TravelportSettings();
        }

        /// <summary>
        /// Parses a Filnfo object representing cyveNex file source.
        /// </summary>
        /// <param name="fileInfo">A FileInfo object representing a Travelport file.</param>
        /// <returns>A populated Entities.Transaction object.</returns>
        public Transaction ImportFile(FileInfo fileInfo)
        {
            // A null input yields null rather than an empty Transaction.
            if (fileInfo == null)
            {
                return null;
            }
            Transaction transaction = new Transaction { FileInfo = fileInfo, DoLocationLookup = DoLocationLookup, DoConvert2Utc = DoConvert2Utc };
            BookingFile bookingFile = new BookingFile();
            bookingFile.FileData.Attrs.FileName = fileInfo.FullName;
            //// get rid of that stupid dtd download.  No internet connection
            XmlDocument = new XmlDocument { XmlResolver = null };
            transaction.ExportCommand = false;

            #region Import
            try
            {
                #region LoadFile
                //// open and stream the file into XmlDocument object
                var settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Parse };
                // DtdProcessing.Parse lets a file with a DOCTYPE load, where the default Prohibit
                // would throw. The null resolver stops any external DTD from being fetched.
                using (var stream = new StreamReader(fileInfo.FullName))
                using (var reader = XmlReader.Create(stream, settings))
                {
                    XmlDocument.Load(reader);
                }
                #endregion

            }
            catch (XmlException)
            {
                // Malformed XML is rethrown to the caller instead of becoming a parse warning. No
                // booking file is produced in that case.
                throw;
            }
            #endregion

            #region ProcessXML
            try
            {
                #region GatherData
                // A file without a /GIDS root gives a NullReferenceException here, which the catch
                // at the end turns into a warning.
                if (XmlDocument.SelectSingleNode("/GIDS").FirstChild.Name == "TicketingData")
                {
                    // its Food for thought
                    bookingFile.FileData.GDS = "1G";
                    bookingFile.FileData.AgencyOfficeId = XmlDocument.SelectSingleNode("//TicketEvent/OwningAgencyPseudo").InnerText;
                    bookingFile.FileData.Locator = XmlDocument.SelectSingleNode("//TicketEvent/RecordLocator").InnerText;
                    // The reference is the GDS code followed by the locator, so "1G" and locator
                    // ABC123 give "1G" + "ABC123" = "1GABC123".
                    bookingFile.FileData.FileReference = bookingFile.FileData.GDS + bookingFile.FileData.Locator;
                    transaction.FileType = FileType.FoodForThought;
                    bookingFile.AirTicketHistory = true;
                    // The file is read a second time as text for XmlSerializer. If deserialization
                    // fails, the catch below records a warning and the booking file is still added
                    // with the identifiers already set.
                    XmlSerializer ser = new XmlSerializer(typeof(GIDS));
                    string text = File.ReadAllText(fileInfo.FullName);
                    using (TextReader reader = new StringReader(text))
                    {
                        var result = (GIDS)ser.Deserialize(reader);
                        KeyValuePair<string, GIDS> kv = new KeyValuePair<string, GIDS>("TicketData", result);
                        bookingFile.PluginData.Add(kv);
                    }

                    transaction.BookingFiles.Add(bookingFile);
                    // Returns early, so ticketing files skip general information, segments,
                    // remarks and custom fields.
                    return transaction;

                }
                else
                {
                    // its an air file, hopefully
                    DIXmlNodes = XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/RemarkInformation/ItineraryInvoiceRemark");
                    XmlNodeList xmlNodeList = XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/PassengerInformation/NameItem");

                    #region No Passengers
                    foreach (XmlNode node in xmlNodeList)
                    {
                        try
                        {
                            // Name items of type "G" are not passengers. A missing NameType throws
                            // inside this try and is swallowed, so that item is treated as a
                            // passenger.
                            if (node["NameType"].InnerText.Equals("G", StringComparison.InvariantCulture))
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            // A NameItem lacking LastName or FirstName raises
                            // NullReferenceException, which the XmlException catch does not take.
                            // The outer handler then ends the whole parse, keeping only the
                            // passengers already added. TrimStart('0') turns "007" into "7" and
                            // "000" into "".
                            Entities.Passenger passenger = new Entities.Passenger
                            {
                                LastName = node["LastName"].InnerText,
                                FirstName = node["FirstName"]["Name"].InnerText,
                                PaxRef = node["FirstName"]["AbsoluteNameElementID"].InnerText.TrimStart('0'),
                                PaxData = new PassengerData()
                            };
                            bookingFile.Passengers.Add(passenger);
                        }
                        catch (XmlException)
                        {
                            throw;
                        }
                    }
                    #endregion 
                }

                #region GeneralInformation
                // start grabbing data
                CommonFunctions cf = new CommonFunctions();

                // Each of these lookups throws if its element is missing, which stops the rest of
                // the parse at the warning handler.
                bookingFile.FileData.GDS = XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/OwningCRS").InnerText;
                bookingFile.FileData.Locator = XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/PNRRecordLocator").InnerText;
                bookingFile.FileData.FileReference = bookingFile.FileData.GDS + bookingFile.FileData.Locator;
                // The element name comes from configuration. GDS "1G" with a pseudo city value P1
                // gives "1G-P1".
                bookingFile.FileData.AgencyOfficeId = bookingFile.FileData.GDS + "-" + XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/" + (ApplicationConfiguration.GDSConfig as TravelportSettings).PCCElementName).InnerText;
                bookingFile.FileData.Version = XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/TPFDateTimeStamp").InnerText;
                // Both dates are parsed with explicit formats, eight digits for creation and
                // fourteen for the change stamp.
                bookingFile.FileData.Attrs.CreateDate = cf.ParseFormattedDate(XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/PNRCreationDate").InnerText, "yyyyMMdd");

                bookingFile.FileData.Attrs.ChangeDate = cf.ParseFormattedDate(XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/TPFDateTimeStamp").InnerText, "yyyyMMddHHmmss");

                // Uses the file system creation time, not a value from the XML.
                bookingFile.FileData.Attrs.FileDate = fileInfo.CreationTime;

                // Only the exact value "Y" marks the booking as having ticket history.
                if (!bookingFile.AirTicketHistory && XmlDocument.SelectSingleNode("/GIDS/BookingFareData/BookingData/GeneralInformation/TicketNbrExistsIndicator").InnerText == "Y")
                {
                    bookingFile.AirTicketHistory = true;
                }
                #endregion

                //// get client code
                ProcessInvoiceInfo(bookingFile);
                #endregion

                #region Segments
                //// deliver segments parsing to segment classes
                AirSegments segments = new AirSegments(this);
                // Air segments are always read. Hotel and car segments are read only when their
                // options are on, and each reader is given this importer.
                segments.Read(transaction, bookingFile);

                if (ApplicationConfiguration.Options.HotelData)
                {
                    HotelSegments hotelSegments = new HotelSegments(this);
                    hotelSegments.Read(transaction, bookingFile);
                }
                if (ApplicationConfiguration.Options.CarData)
                {
                    CarSegments carSegments = new CarSegments(this);
                    carSegments.Read(transaction, bookingFile);
                }
                #endregion

                #region PaxLevels
                PaxItem paxItem = new PaxItem();
                // Phones come from the whole document, while the DI pass uses only the remark
                // nodes selected above.
                paxItem.ProcessPhoneXML(bookingFile, XmlDocument, transaction);
                paxItem.ProcessDIXML(bookingFile, DIXmlNodes, transaction);
                #endregion

                #region PrintRecData
                EmailItem emailItem = new EmailItem();
                emailItem.ProcessXML(bookingFile, XmlDocument);
                #endregion

                // Runs after ProcessInvoiceInfo, so a match from the configured XPath overwrites a
                // client code taken from remarks.
                ProcessCustomClientCode(bookingFile, XmlDocument);

                ProcessCustomFieldMap(bookingFile, DIXmlNodes);
            }
            catch (Exception e)
            {
                // Only the message is kept. Execution continues, so the booking file is added with
                // whatever was filled before the failure.
                transaction.ParseWarnings.Add(e.Message);
            }
            #endregion

            transaction.BookingFiles.Add(bookingFile);
            System.Diagnostics.Trace.WriteLine("Locator: " + bookingFile.FileData.Locator);

            return transaction;
        }


        /// <summary>
        /// Scans the invoice remarks by numeric keyword. Keywords 3009 and 3014–3016 set the client
        /// code only if none is set yet, so the first one wins. Keywords 3000 and 3010 overwrite it
        /// with the regex group client_code, so the last match wins. With the default pattern,
        /// "CLIENTCODE/AB12/X" yields "AB12", because the class excludes '/'. A node with a
        /// non-numeric keyword or no FreeText is skipped silently. An invalid configured mask, or a
        /// null node list, is wrapped in "Error Processing ClientCode".
        /// </summary>
        private void ProcessInvoiceInfo(BookingFile bf)
        {
            try
            {

                Regex clientCodeRegex = new Regex(string.IsNullOrEmpty((ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeMask) ? "CLIENTCODE/(?<client_code>[^//]*)" : (ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeMask);

                foreach (XmlNode node in DIXmlNodes)
                {
                    try
                    {
                        var keyWord = Convert.ToInt32(node["Keyword"].InnerText, CultureInfo.InvariantCulture);

                        var freeText = node["FreeText"].InnerText;

                        switch (keyWord)
                        {
                            case 3009:
                                if (string.IsNullOrEmpty(bf.FileData.ClientCode))
                                {
                                    bf.FileData.ClientCode = freeText;
                                }
                                break;

                            case 3014:
                            case 3015:
                            case 3016:
                                if (string.IsNullOrEmpty(bf.FileData.ClientCode))
                                {
                                    bf.FileData.ClientCode = freeText;
                                }
                                break;

                            case 3000:
                            case 3010:
                                var match = clientCodeRegex.Match(freeText);
                                if (match.Success)
                                {
                                    bf.FileData.ClientCode = match.Groups["client_code"].Value;
                                }
                                break;

                            // ignore these values
                            case 3011:
                                break;

                            case 3012:
                                break;

                            case 3013:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error Processing ClientCode", ex);
            }
        }

        /// <summary>
        /// The parameter hides the XmlDocument property of the same name. It does nothing unless a
        /// ClientCodeXPath is configured. Each selected node's text is matched against
        /// ClientCodeRegex, and every success overwrites the client code, so the last matching node
        /// wins. A bad or null regex only skips that node. A bad XPath is rethrown as a new
        /// exception without the inner one.
        /// </summary>
        private void ProcessCustomClientCode(BookingFile bf, XmlDocument XmlDocument)
        {
            try
            {
                if (ApplicationConfiguration.GDSConfig == null || (ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeXPath == null || string.IsNullOrEmpty((ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeXPath))
                {
                    return;
                }
                foreach (XmlNode node in XmlDocument.SelectNodes((ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeXPath))
                {
                    try
                    {
                        Regex clientCodeRegex = new Regex((ApplicationConfiguration.GDSConfig as TravelportSettings).ClientCodeRegex);
                        Match match = clientCodeRegex.Match(node.InnerText);
                        if (match.Success)
                        {
                            bf.FileData.ClientCode = match.Groups["client_code"].Value;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Error Processing Custom ClientCode");
            }
        }

        /// <summary>
        /// Tests every remark's FreeText against every configured field pattern and appends one
        /// CustomField per match. The same field can therefore appear more than once. A pattern
        /// without a "data" group yields an empty Data string.
        /// </summary>
        private void ProcessCustomFieldMap(BookingFile bf, XmlNodeList nodeList)
        {
            if (ApplicationConfiguration.GDSConfig != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    foreach (TravelportCustomField field in (ApplicationConfiguration.GDSConfig as TravelportSettings).CustomFields)
                    {
                        // Built outside the inner try, so an invalid pattern escapes this method
                        // and becomes a parse warning in ImportFile.
                        Regex regex = new Regex(field.Regex);
                        try
                        {
                            // A remark without FreeText throws here and is only traced, so the
                            // other fields and nodes are still tried.
                            Match match = regex.Match(node["FreeText"].InnerText);
                            if (match.Success)
                            {
                                CustomField customField = new CustomField
                                {
                                    Key = field.Name,
                                    Data = match.Groups["data"].Value
                                };
                                bf.FileData.Attrs.CustomFieldsData.Add(customField);
                            }

                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Trace.WriteLine("Error reading CustomConfig: " + e.Message);
                        }
                    }
                }
            }
        }
    }
}
