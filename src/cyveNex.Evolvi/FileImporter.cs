/*
 * Reads an XML reporting file and turns each ImmediateDetail element into a BookingFile, all
 * collected on one Transaction that is both returned and kept in ImportTransaction. For each
 * detail, ImportFile builds file-level data from the root attributes. It then passes the detail
 * node to ProcessPaxSection for passengers and to ProcessSegments, which makes one RAIL segment
 * per Leg of each Ticket. Between calls the only state carried is ImportTransaction and
 * SegmentCounter. bf.FileData must be set before ProcessSegments runs, since that method writes
 * per-segment entries into FileData.Props.
 */
using cyveNex.Entities;
using cyveNex.Entities.Interfaces;
using System;
using System.IO;
using System.Xml;

namespace cyveNex.Evolvi
{
    /// <summary>
    /// One instance holds the last transaction and a running segment count, so separate imports
    /// through the same instance share that count.
    /// </summary>
    public class FileImporter : IFileImporter
    {

        #region IFileImporter Implementation

        /// <summary>
        /// Assigned at the start of each import, before any parsing, so if parsing later throws it
        /// still holds the booking files added up to that point.
        /// </summary>
        public Transaction ImportTransaction { get; set; }
        /// <summary>
        /// Incremented once per Segment element in ProcessSegments and not reset anywhere in this
        /// class. It therefore keeps counting across details and across ImportFile calls on the
        /// same instance, and it feeds the keys of per-segment properties.
        /// </summary>
        public int SegmentCounter { get; set; }

        /// <summary>
        /// Returns null for a null file. Otherwise the whole file is loaded into memory, and any
        /// parse or data error aborts the import with an exception rather than skipping the bad
        /// detail.
        /// </summary>
        public Transaction ImportFile(FileInfo fileInfo)
        {
            if (fileInfo == null)
                return null;

            ImportTransaction = new Transaction
            {
                FileInfo = fileInfo,
                FileType = FileType.Reporting,
                DoLocationLookup = false,
                DoConvert2Utc = true
            };

            // DTDs in the file are skipped, and no external resources are resolved, either by the
            // reader settings or by the document itself.
            var xmlReadSettings = new XmlReaderSettings()
            {
                XmlResolver = null,
                DtdProcessing = DtdProcessing.Ignore
            };

            //load XML document
            XmlDocument doc = new XmlDocument() { XmlResolver = null };
            using (var fileStream = new StreamReader(fileInfo.FullName))
            {
                using (XmlReader reader = XmlReader.Create(fileStream, xmlReadSettings))
                {
                    doc.Load(reader);
                }
            }

            XmlNodeList immediateDetailNodes;

            try
            {
                // The descendant axis finds ImmediateDetail elements at any depth, in document
                // order.
                immediateDetailNodes = doc.SelectNodes("//ImmediateDetail");
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is carried into the new one.
                throw new Exception("File Data Error!!\r\n" + ex.Message);
            }


            foreach (XmlNode immDetailNode in immediateDetailNodes)
            {
                // The FileData built next reads these without null checks, so each must exist or
                // the import throws: the root's SchemaVersion and SequenceNumber, the detail's
                // Account ExternalRef and the first Agency element's Ref. Document-level values
                // are copied again into every booking file.
                var bf = new BookingFile { AirTicketHistory = true };

                //1. FileData
                var fileData = new FileData
                {
                    Attrs = new FileDataAttrs
                    {
                        FileName = ImportTransaction.FileInfo.FullName,
                        SchemaVersion = doc.DocumentElement.Attributes.GetNamedItem("SchemaVersion").Value
                    },
                    ClientCode = immDetailNode["Account"].Attributes.GetNamedItem("ExternalRef").Value,
                    Version = doc.DocumentElement.Attributes.GetNamedItem("SequenceNumber").Value,
                    GDS = "EV",
                    AgencyOfficeId = "EV-" + doc.SelectSingleNode("//Agency").Attributes.GetNamedItem("Ref").Value
                };

                DateTime createdDate;
                // Created must be present, because its Value is read before parsing. If it doesn't
                // parse in the current culture, the local import time is used instead, and that
                // one value serves as both change and creation date.
                if (!DateTime.TryParse(doc.DocumentElement.Attributes.GetNamedItem("Created").Value, out createdDate))
                    createdDate = DateTime.Now;

                // FileDate comes from the file system in UTC, unlike the two dates below.
                fileData.Attrs.FileDate = fileInfo.CreationTimeUtc;
                fileData.Attrs.ChangeDate = createdDate;
                fileData.Attrs.CreateDate = createdDate;

                bf.FileData = fileData;

                if (doc.DocumentElement.Attributes.GetNamedItem("OrderRef") != null)
                {
                    bf.FileData.Props.Add("OrderRef", doc.DocumentElement.Attributes.GetNamedItem("OrderRef").Value);
                }

                if (immDetailNode["BookingAgent"] != null)
                {
                    var bookingAgentEmailElement = immDetailNode["BookingAgent"].SelectSingleNode("Email");
                    // The email is recorded only when BookingAgent has an Email child carrying an
                    // Address attribute.
                    if (bookingAgentEmailElement != null && bookingAgentEmailElement.Attributes != null && bookingAgentEmailElement.Attributes.GetNamedItem("Address") != null)
                    {
                        bf.FileData.Props.Add("BookedBy", bookingAgentEmailElement.Attributes.GetNamedItem("Address").Value);
                    }
                }

                //IssueRef="Q8SWNMK"
                if (immDetailNode.Attributes.GetNamedItem("IssueRef") != null)
                    bf.FileData.Locator = immDetailNode.Attributes.GetNamedItem("IssueRef").Value;

                //OrderItemRef="WXRLRRGV-1"
                if (immDetailNode.Attributes.GetNamedItem("OrderItemRef") != null)
                {
                    // When both IssueRef and OrderItemRef are present, OrderItemRef wins as the
                    // locator.
                    bf.FileData.Locator = immDetailNode.Attributes.GetNamedItem("OrderItemRef").Value;
                    bf.FileData.Props.Add("OrderItemRef", bf.FileData.Locator);

                    //Completely ignore PreIssues for the time being.
                    //We do not process them, but we need to ignore them, otherwise the data will go into the rows and the corresponding segments would save a second time.
                    if (immDetailNode.Attributes.GetNamedItem("TransactionType") != null && immDetailNode.Attributes.GetNamedItem("TransactionType").Value == "PreIssue")
                    {
                        // Skipping here drops the BookingFile before it reaches the transaction.
                        // The PreIssue check is only reached for details that carry OrderItemRef.
                        continue;
                    }
                }

                //FulfilmentType="P2P"
                if (immDetailNode.Attributes.GetNamedItem("FulfilmentType") != null)
                    bf.FileData.Props.Add("FulfilmentType", immDetailNode.Attributes.GetNamedItem("FulfilmentType").Value);

                //ToDCTR="TL"
                if (immDetailNode.Attributes.GetNamedItem("ToDCTR") != null)
                    bf.FileData.Props.Add("NRSBookingRef", immDetailNode.Attributes.GetNamedItem("ToDCTR").Value);

                // With GDS "EV" and locator "WXRLRRGV-1" the reference becomes "EVWXRLRRGV-1".
                bf.FileData.FileReference = bf.FileData.GDS + bf.FileData.Locator;


                //2. Pax Data
                ProcessPaxSection(bf, immDetailNode);

                //3. Segment Data
                ProcessSegments(bf, immDetailNode);


                //we are done
                ImportTransaction.BookingFiles.Add(bf);

            }

            return ImportTransaction;
        }

        #endregion

        #region Paxes
        /// <summary>
        /// Adds one Passenger per PassengerGroup/Passenger child of the detail. The Person element
        /// and its LastName, FirstName and Title are required. An email is optional, but if an
        /// Email element exists its Address must too. Any error is rethrown with a "Pax Data Error"
        /// prefix.
        /// </summary>
        private void ProcessPaxSection(BookingFile bf, XmlNode orderNode)
        {
           
            try
            {
                foreach (XmlElement xmlNode in orderNode.SelectNodes("PassengerGroup/Passenger"))
                {
                    // FirstName holds the first name and title joined by a space, so FirstName "A"
                    // and Title "Mr" give "A Mr". A missing Ref gives an empty PaxRef.
                    var pax = new Passenger
                    {
                        LastName = xmlNode.SelectSingleNode("Person").Attributes.GetNamedItem("LastName").Value,
                        FirstName = xmlNode.SelectSingleNode("Person").Attributes.GetNamedItem("FirstName").Value + " " + xmlNode.SelectSingleNode("Person").Attributes.GetNamedItem("Title").Value,
                        PaxRef = xmlNode.GetAttribute("Ref"),
                        PaxData = new PassengerData()
                    };


                    if (xmlNode.SelectSingleNode("Email") != null)
                    {
                        pax.PaxData.EmailAddress.Add(xmlNode.SelectSingleNode("Email").Attributes.GetNamedItem("Address").Value);
                    }

                    bf.Passengers.Add(pax);

                }
            }
            catch (Exception exception)
            {
                throw new Exception("Pax Data Error\r\n" + exception.Message);
            }
        }

        #endregion

        #region Segments
        /// <summary>
        /// Direct Segment children are used when any exist, otherwise those under
        /// SegmentCollection; with neither, the loop does not run. Each Leg of each Ticket becomes
        /// one segment.
        /// </summary>
        private void ProcessSegments(BookingFile bf, XmlNode orderNode)
        {
            // there are two structures, depending on the type of segment
        
            XmlNodeList segmentNodes = orderNode.SelectNodes("Segment");
            if(segmentNodes.Count == 0)
                segmentNodes = orderNode.SelectNodes("SegmentCollection/Segment");

            if (segmentNodes == null) //Pax booking - no segments
                return;

            try
            {
                foreach (XmlElement xmlNode in segmentNodes)
                {
                    SegmentCounter++;
              
                    // The format specifiers have no effect on a string argument, and the literal
                    // brings its own dash, so segment 3 yields the key "S3--JourneyTime". Distance
                    // below yields "S3-Distance", with value and units joined, e.g. "120" and "km"
                    // give "120km".
                    if (xmlNode.Attributes.GetNamedItem("JourneyTime") != null)
                        bf.FileData.Props.Add(string.Format("S{0:N1}-{1:S}", SegmentCounter.ToString(), "-JourneyTime"), xmlNode.Attributes.GetNamedItem("JourneyTime").Value);

                    //distance and units
                    if (xmlNode.Attributes.GetNamedItem("Distance") != null && xmlNode.Attributes.GetNamedItem("DistanceUnits") != null)
                        bf.FileData.Props.Add(string.Format("S{0:N2}-{1:S}", SegmentCounter.ToString(), "Distance"), xmlNode.Attributes.GetNamedItem("Distance").Value + xmlNode.Attributes.GetNamedItem("DistanceUnits").Value);

                //                <Ticket TicketRef="1" PassengerRef="C0Q43W9A-1-1">
                //  <Sale>
                //    <Fare CurrencyCode="GBP" TotalAmount="15.0000" FareType="BestSinglePrice" ExternalFareType="AD" FareBasis="AD">
                //      <NetPrice NetPriceCode="N1" AmountBeforeTax="15.0000">
                //        <Tax TaxCode="API" TaxName="Airport Pass-Through" TaxAmount="0.0000" />
                //      </NetPrice>
                //    </Fare>
                //    <ItemCharge ChargeType="AgencyIssueFee" ChargeOriginCode="T" Amount="0.0000" />
                //  </Sale>
                //  <Leg Ref="1">
                //    <Origin UICCode="6500555" CRSCode="YDY" Country="GB" Region="EN" CityCode="YDY" Name="Doncaster" />
                //    <Destination UICCode="7100130" CRSCode="YYK" Country="GB" Region="SC" CityCode="YYK" Name="Kirkcaldy" />
                //    <TOC Code="10" Name="London North Eastern Railway" />
                //  </Leg>
                //</Ticket>

                foreach (XmlElement t in xmlNode.SelectNodes("Ticket"))
                {
                    // legCount restarts for every ticket, so SegmentNbr is the leg's position
                    // within its ticket: two tickets of two legs give 1, 2, 1, 2.
                    XmlNodeList legs = t.SelectNodes("Leg");
                    int legCount = 0;

                    foreach (XmlElement xe in legs)
                    {
                        legCount++;

                        // PassengerRef, Ref and Direction are required and throw if missing, while
                        // a missing TransportMode becomes an empty string. Departure and Arrival
                        // are parsed with the invariant culture, and an absent one throws because
                        // an empty string doesn't parse. Locations are fixed to Great Britain,
                        // with the UIC code as the location code.
                        var sg = new Segment
                        {
                            SegmentNbr = legCount,
                            SegmentType = "RAIL",
                            PaxRef = t.Attributes.GetNamedItem("PassengerRef").Value,
                            SegmentData = new RailSegment {
                                Reference = xe.Attributes.GetNamedItem("Ref").Value,
                                Direction = xe.Attributes.GetNamedItem("Direction").Value,
                                Mode = xe.GetAttribute("TransportMode") },
                            StartDateTimeLocal = Convert.ToDateTime(xe.GetAttribute("Departure"), System.Globalization.CultureInfo.InvariantCulture),
                            EndDateTimeLocal = Convert.ToDateTime(xe.GetAttribute("Arrival"), System.Globalization.CultureInfo.InvariantCulture),
                            Status = "PS",
                            StartLocation = new Location
                            {
                                LocationCode = xe.SelectSingleNode("Origin").Attributes.GetNamedItem("UICCode").Value,
                                TimeZone = "Europe/London",
                                CountryCode = "GB",
                                CountryName = "United Kingdom"
                            },
                            EndLocation = new Location
                            {
                                LocationCode = xe.SelectSingleNode("Destination").Attributes.GetNamedItem("UICCode").Value,
                                TimeZone = "Europe/London",
                                CountryCode = "GB",
                                CountryName = "United Kingdom"
                            }
                        };


                        // adjust dates to UTC
                        sg.StartDateTimeUtc = sg.StartDateTimeLocal.ToUniversalTime();
                        // ToUniversalTime treats a time parsed without an offset as local to the
                        // machine running the import, not as the Europe/London zone stored on the
                        // locations.
                        sg.EndDateTimeUtc = sg.EndDateTimeLocal.ToUniversalTime();

                        sg.StartLocation.LocationName = xe.SelectSingleNode("Origin").Attributes.GetNamedItem("Name").Value;
                        sg.EndLocation.LocationName = xe.SelectSingleNode("Destination").Attributes.GetNamedItem("Name").Value;
                        // The station name serves as both location name and city.
                        sg.StartLocation.City = sg.StartLocation.LocationName;
                        sg.EndLocation.City = sg.EndLocation.LocationName;
                        // CRS codes are kept as alternative codes beside the UIC code.
                        sg.StartLocation.AltCodes.Add(xe.SelectSingleNode("Origin").Attributes.GetNamedItem("CRSCode").Value);
                        sg.EndLocation.AltCodes.Add(xe.SelectSingleNode("Destination").Attributes.GetNamedItem("CRSCode").Value);
                        sg.Supplier = new Supplier();
                        
                        // Without a TOC element, the transport mode, possibly empty, is used as
                        // the supplier name.
                        if (xe.SelectSingleNode("TOC") != null)
                        {
                            sg.Supplier.SupplierName = xe.SelectSingleNode("TOC").Attributes.GetNamedItem("Name").Value;
                        }
                        else
                        {
                            sg.Supplier.SupplierName = (sg.SegmentData as RailSegment).Mode;
                        }

                        try
                        {
                            // A missing TOC element or Code attribute throws here, and the
                            // supplier code becomes "Other".
                            sg.Supplier.SupplierCode = xe.SelectSingleNode("TOC").Attributes.GetNamedItem("Code").Value;
                        }
                        catch (Exception)
                        {
                            sg.Supplier.SupplierCode = "Other";
                        }

                        var sale = t.SelectSingleNode("Sale");
                        // Only the first Fare of the ticket's Sale is read, and Sale, Fare and
                        // TotalAmount are required. Every leg of a ticket gets the same total,
                        // e.g. "15.0000" on each leg of a two-leg ticket.
                        XmlNode tariffNode = sale.SelectSingleNode("Fare");
                        sg.SegmentProps.Add("Fare", tariffNode.Attributes.GetNamedItem("TotalAmount").Value);

                        //we are done
                        bf.Segments.Add(sg);

                    }
                
                }
                }
            }

            catch (Exception exception)
            {
                // The wrapper surrounds the whole loop, so one bad segment aborts the entire
                // import with a "Segment Data Error!!" prefix, and this booking file is never
                // added to the transaction.
                throw new Exception("Segment Data Error!!\r\n" + exception.Message);
            }
        }

        
        #endregion
    }
}
