/*
 * Reads an XML booking export from disk and turns it into one Transaction that holds a BookingFile
 * for each child node of the document root. ImportFile loads the document and fills each booking's
 * header fields from the root and ticket attributes. It then passes the ticket node to
 * ProcessPaxSection and ProcessSegments, which add passengers and rail segments to that booking.
 * Those two helpers catch their own exceptions and add a warning to the shared Transaction, so a
 * ticket whose passenger or segment data fails is still added with whatever was collected before
 * the failure.
 */
namespace cyveNex.Trainline
{
    using cyveNex.Entities;
    using cyveNex.Entities.Interfaces;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    public class FileImporter : IFileImporter
    {

        /// <summary>
        /// Sets Whether or not we need parse and set location data for this file.
        /// </summary>
        public bool DoLocationLookup { get; set; } = false;

        /// <summary>
        /// Sets Whether or not we need to convert the file time to utc.
        /// </summary>
        public bool DoConvert2Utc { get; set; } = true;


        /// <summary>
        /// Returns null for a null argument; otherwise it reads the whole file and returns a
        /// Transaction whose BookingFiles follow document order. The two flags are copied onto the
        /// transaction here, so changing them later does not affect a Transaction already returned.
        /// </summary>
        public Transaction ImportFile(FileInfo fileInfo)
        {
            if (fileInfo == null) return null;

            // With no XmlResolver, external resources referenced by a DTD are not fetched, while
            // internal entity declarations are still expanded because DTD processing is set to
            // Parse.
            var readerSettings = new XmlReaderSettings
            {
                XmlResolver = null,
                DtdProcessing = DtdProcessing.Parse,
            };

            var xmlDoc = new XmlDocument { XmlResolver = null };
            using (var sreader = new StreamReader(fileInfo.FullName))
            {
                using (var reader = XmlReader.Create(sreader, readerSettings))
                {
                    // Load reads through the XmlReader, so the settings above control parsing;
                    // malformed XML throws out of ImportFile without being caught here.
                    xmlDoc.Load(reader);
                }
            }

            var transaction = new Transaction
            {
                FileInfo = fileInfo,
                FileType = FileType.Air,
                DoLocationLookup = DoLocationLookup,
                DoConvert2Utc = DoConvert2Utc
            };

            XmlNodeList ticketNodes;
            try
            {
                // Any failure reading the root's children is rethrown as a plain Exception whose
                // message is the original one prefixed with "File Data Error!!".
                ticketNodes = xmlDoc.DocumentElement.ChildNodes;
            }
            catch (Exception ex)
            {
                throw new Exception("File Data Error!!\r\n" + ex.Message);
            }
            // Each ticket gets a new BookingFile; the Schema attribute is read from the root for
            // every ticket, and a root without it throws a NullReferenceException out of the loop.
            foreach (XmlNode ticketNode in ticketNodes)
            {
                var bookingFile = new BookingFile
                {
                    AirTicketHistory = true,
                    FileData =
                    {
                        Attrs = new FileDataAttrs
                        {
                            SchemaVersion = xmlDoc.DocumentElement.Attributes.GetNamedItem("Schema").Value,
                            FileName = fileInfo.FullName
                        },
                        GDS = "TL"
                    }
                };
                try
                {
                    // The corporate reference is prefixed with "TL-"; if the attribute or element
                    // is missing, the exception is swallowed and AgencyOfficeId keeps its default.
                    if (ticketNode["RetailingInformation"].FirstChild != null)
                    {
                        bookingFile.FileData.AgencyOfficeId = "TL-" + ticketNode["RetailingInformation"].FirstChild.Attributes.GetNamedItem("CorporateReference").Value;
                    }

                }
                catch (Exception) { }

                // ClientCode is set only when the first RetailingInformation child has an
                // AccountDetails element.
                if (ticketNode["RetailingInformation"].FirstChild?["AccountDetails"] != null)
                {
                    bookingFile.FileData.ClientCode = ticketNode["RetailingInformation"].FirstChild["AccountDetails"].Attributes.GetNamedItem("AccountID").Value;
                }

                try
                {
                    // All four assignments share one try, so a missing TransactionId also skips
                    // the Created date and file date; ChangeDate starts out equal to CreateDate.
                    bookingFile.FileData.Locator = ticketNode.Attributes.GetNamedItem("TransactionId").Value;
                    bookingFile.FileData.Attrs.CreateDate = Convert.ToDateTime(xmlDoc.DocumentElement.Attributes.GetNamedItem("Created").Value, CultureInfo.InvariantCulture);
                    bookingFile.FileData.Attrs.ChangeDate = bookingFile.FileData.Attrs.CreateDate;
                    bookingFile.FileData.Attrs.FileDate = fileInfo.CreationTime;
                }
                catch (Exception) { }

                // Both values come from Locator, so TransactionId "ABC" gives FileReference
                // "TLABC" and Version "ABC"; if Locator stayed null, FileReference is just "TL".
                bookingFile.FileData.FileReference = bookingFile.FileData.GDS + bookingFile.FileData.Locator;
                bookingFile.FileData.Version = bookingFile.FileData.Locator;

                // Passengers are processed before segments; each helper adds to the booking
                // directly and reports failures in transaction.ParseWarnings instead of throwing.
                ProcessPaxSection(bookingFile, ticketNode, transaction);
                ProcessSegments(bookingFile, ticketNode, transaction);

                transaction.BookingFiles.Add(bookingFile);
            }

            return transaction;
        }

        /// <summary>
        /// This section is for the passenger section.
        /// </summary>
        /// <param name="bf"></param>
        /// <param name="ticketNode"></param>
        /// <param name="transaction"></param>
        private void ProcessPaxSection(BookingFile bf, XmlNode ticketNode, Transaction transaction)
        {

            try
            {
                
                // PaxRef is the zero-based position within PassengerDetails, so the second
                // passenger gets "1"; the counter advances only after that passenger's names were
                // read.
                int paxCount = 0;
                foreach (XmlNode paxNode in ticketNode["TripInformation"].FirstChild["PassengerDetails"].ChildNodes)
                {
                    var pax = new Passenger
                    {
                        LastName = paxNode.Attributes.GetNamedItem("LastName").Value,
                        FirstName = paxNode.Attributes.GetNamedItem("FirstName").Value,
                        PaxRef = paxCount.ToString(CultureInfo.InvariantCulture),
                        PaxData = new PassengerData()
                    };
                    paxCount++;
                    // An optional Title is appended after the first name, so FirstName "Ann" with
                    // Title "Dr" gives "Ann Dr".
                    if (paxNode.Attributes.GetNamedItem("Title") != null)
                        pax.FirstName = pax.FirstName + " " + paxNode.Attributes.GetNamedItem("Title").Value;
                    bf.Passengers.Add(pax);
                }
            }
            catch (Exception ex)
            {
                // A failure on any passenger ends the loop but keeps the passengers already added,
                // and the warning carries the message plus the whole ticket XML.
                transaction.ParseWarnings.Add("Pax Data Error: " + ex.Message + Environment.NewLine + ticketNode.OuterXml);
            }
        }

        /// <summary>
        /// This section is for extracting segment data.
        /// </summary>
        /// <param name="bf"></param>
        /// <param name="ticketNode"></param>
        /// <param name="transaction"></param>
        private void ProcessSegments(BookingFile bf, XmlNode ticketNode, Transaction transaction)
        {

            try
            {
                // Only Journey elements under the first TripInformation child produce segments,
                // and each child element of JourneyLegInformation becomes one RAIL segment with a
                // fixed GB location context.
                foreach (XmlElement node in ticketNode["TripInformation"].FirstChild)
                {
                    if (node.Name == "Journey")
                    {
                        foreach (XmlElement segmentNode in node["JourneyLegInformation"])
                        {
                            // Create the segment
                            var segment = new Segment
                            {
                                SegmentType = "RAIL",
                                SegmentData = new RailSegment
                                {
                                    Reference = node.Attributes.GetNamedItem("BookingId").Value,
                                    Direction = segmentNode.Attributes.GetNamedItem("Direction").Value,
                                    ClassOfService = node.FirstChild.Attributes.GetNamedItem("Class").Value,
                                    Mode = segmentNode.Attributes.GetNamedItem("TransportMode").Value
                                }, // rail segment object
                                StartDateTimeLocal = Convert.ToDateTime(segmentNode.Attributes.GetNamedItem("DepartureDateTime").Value, CultureInfo.InvariantCulture),
                                EndDateTimeLocal = Convert.ToDateTime(segmentNode.Attributes.GetNamedItem("ArrivalDateTime").Value, CultureInfo.InvariantCulture),
                                StartLocation = new Location() {
                                    LocationCode = segmentNode.Attributes.GetNamedItem("OriginStationCRSCode").Value,
                                    LocationName = segmentNode.Attributes.GetNamedItem("OriginStationName").Value,
                                    City = segmentNode.Attributes.GetNamedItem("OriginStationName").Value,
                                    CountryCode = "GB",
                                    CountryName = "United Kingdom",
                                    TimeZone = "Europe/London"
                                },
                                EndLocation = new Location() {
                                    LocationCode = segmentNode.Attributes.GetNamedItem("DestinationStationCRSCode").Value,
                                    LocationName = segmentNode.Attributes.GetNamedItem("DestinationStationName").Value,
                                    City = segmentNode.Attributes.GetNamedItem("DestinationStationName").Value,
                                    CountryCode = "GB",
                                    CountryName = "United Kingdom",
                                    TimeZone = "Europe/London"
                                },
                                Supplier = new Supplier
                                {
                                    SupplierName = segmentNode.FirstChild.Attributes.GetNamedItem("Name").Value
                                },
                                Status = "PS"
                            };
                            // SupplierName comes from the Name attribute of the leg's first child,
                            // which must exist, while Code is optional and becomes an empty string
                            // when absent.
                            if (segmentNode.FirstChild.Attributes.GetNamedItem("Code") != null)
                            {
                                segment.Supplier.SupplierCode = segmentNode.FirstChild.Attributes.GetNamedItem("Code").Value;
                            }
                            else
                            {
                                segment.Supplier.SupplierCode = string.Empty;
                            }

                            // Convert.ToDateTime on a string without an offset gives an
                            // Unspecified kind, which ToUniversalTime treats as the local time of
                            // the machine running the import.
                            segment.StartDateTimeUtc = segment.StartDateTimeLocal.ToUniversalTime();
                            segment.EndDateTimeUtc = segment.EndDateTimeLocal.ToUniversalTime();

                            // Add it to the file segment collection
                            bf.Segments.Add(segment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As with passengers, an error in any leg stops the remaining legs and journeys
                // for this ticket but keeps the segments already added.
                transaction.ParseWarnings.Add("Segment Data Error: " + ex.Message + Environment.NewLine + ticketNode.OuterXml);
            }
        }

    }
}
