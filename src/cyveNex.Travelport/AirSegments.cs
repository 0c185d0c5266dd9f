/*
 * Turns each AirSegment element of the booking XML into an AIR segment on the booking file, then
 * may rewrite the airline of some air segments from free-text DI nodes. Read runs the two passes
 * in this order, so the override pass sees the segments the first pass added as well as any
 * already in bf.Segments. Both passes read the XmlDocument and DIXmlNodes of the FileImporter
 * given to the constructor, and both read ApplicationConfiguration.Options. Problems are recorded
 * as parse warnings on the transaction instead of being thrown.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace cyveNex.Travelport
{
    public class AirSegments
	{
		FileImporter FileImporter { get; set; }

        public AirSegments(FileImporter fileImporter)
        {
            FileImporter = fileImporter;
        }

        /// <summary>
        /// Each segment is built completely before bf.Segments.Add runs. A missing element or a bad
        /// number therefore skips only that segment and logs a warning that includes the node's
        /// XML.
        /// </summary>
        public void Read(Transaction transaction, BookingFile bf)
        {
            //Process Air
            foreach (XmlNode xmlNode in FileImporter.XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/TravelSegments/AirSegment"))
            {
                try
                {
                    AirSegment air = new AirSegment();
                    Segment seg = new Segment { SegmentData = air, SegmentType = "AIR" };

                    seg.SegmentNbr = Convert.ToInt32(xmlNode["SegmentNbr"].InnerText, CultureInfo.InvariantCulture);
                    seg.SegmentId = seg.SegmentNbr;
                    seg.Supplier = new Supplier { SupplierCode = xmlNode["AirlineCode"].InnerText };
                    seg.StartLocation = new Entities.Location { LocationCode = xmlNode["BoardPoint"].InnerText };

                    var YYYYMMDD = xmlNode["Date"].InnerText;
                    var HHmm = xmlNode["DepartureTime"].InnerText;
                    // Date is read as YYYYMMDD and DepartureTime as HHmm by fixed substring
                    // positions, and seconds are always zero.
                    seg.StartDateTimeLocal = new DateTime(Convert.ToInt32(YYYYMMDD.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(YYYYMMDD.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(YYYYMMDD.Substring(6, 2), CultureInfo.InvariantCulture), Convert.ToInt32(HHmm.Substring(0, 2), CultureInfo.InvariantCulture), Convert.ToInt32(HHmm.Substring(2, 2), CultureInfo.InvariantCulture), 0);
                    int dayOffset = Convert.ToInt32(xmlNode["ChangeOfDay"].InnerText, CultureInfo.InvariantCulture);
                    // ChangeOfDay shifts the arrival date. For example, departing at 2330 with
                    // ChangeOfDay 1 and ArrivalTime 0615 gives an end time of 06:15 on the day
                    // after departure.
                    var arrivalDate = seg.StartDateTimeLocal.AddDays(dayOffset);

                    HHmm = xmlNode["ArrivalTime"].InnerText;
                    seg.EndDateTimeLocal = new DateTime(arrivalDate.Year, arrivalDate.Month, arrivalDate.Day, Convert.ToInt32(HHmm.Substring(0, 2), CultureInfo.InvariantCulture), Convert.ToInt32(HHmm.Substring(2, 2), CultureInfo.InvariantCulture), 0);
                    seg.EndLocation = new Entities.Location { LocationCode = xmlNode["OffPoint"].InnerText };
                    air.ClassOfService = xmlNode["BookingCode"].InnerText;
                    air.FlightNbr = xmlNode["FlightNbr"].InnerText;
                    seg.Status = xmlNode["StatusCode"].InnerText;
                    // A status listed in AirPassiveStatusCodes flags the whole booking file
                    // through AirTicketHistory. This code only sets the flag to true and never
                    // clears it.
                    if (ApplicationConfiguration.Options.AirPassiveStatusCodes.Contains(seg.Status))
                    {
                        bf.AirTicketHistory = true;
                    }
                    air.StopOver = xmlNode["ConnectionIndicator"].InnerText;

                    try
                    {
                        // The operating airline is optional. When it is absent, CodeShare keeps
                        // whatever value the new AirSegment had.
                        if (xmlNode["OperatingAirline"] != null && xmlNode["OperatingAirline"]["AirlineCode"] != null)
                        {
                            air.CodeShare = xmlNode["OperatingAirline"]["AirlineCode"].InnerText;
                        }
                    }
                    catch (Exception)
                    {
                        air.CodeShare = string.Empty;
                    }
                    bf.Segments.Add(seg);
                }
                catch (Exception xe)
                {
                    transaction.ParseWarnings.Add("Error processing Air Segments: " + xe.Message + Environment.NewLine + xmlNode.OuterXml);
                }
            }

            try
            {
                // The override pass runs only when a pattern is configured, and that pattern is
                // expected to define a named group airline_code.
                if (!string.IsNullOrEmpty(ApplicationConfiguration.Options.AirlineOverrideRegex))
                {
                    var regex = new Regex(ApplicationConfiguration.Options.AirlineOverrideRegex);

                    foreach (XmlNode node in FileImporter.DIXmlNodes)
                    {
                        // Keyword is parsed for every DI node, not only for the 3010 ones. A
                        // non-numeric Keyword aborts the whole pass with a single warning, and any
                        // supplier changes already made stay in place.
                        int keyword = Convert.ToInt32(node["Keyword"].InnerText, CultureInfo.InvariantCulture);
                        string text = node["FreeText"].InnerText;

                        if (keyword == 3010)
                        {
                            var match = regex.Match(text);

                            if (match.Success)
                            {
                                string airlineCode = match.Groups["airline_code"].Value;

                                // Every air segment whose supplier is ZZ or YY is rewritten for
                                // each matching node. When several 3010 nodes match, the last one
                                // decides the code.
                                foreach (var item in bf.Segments.Where(x => x.SegmentData.GetType() == typeof(AirSegment)).Where(x => x.Supplier.SupplierCode == "ZZ" || x.Supplier.SupplierCode == "YY"))
                                {
                                    // With a lookup file configured, the captured code is mapped
                                    // through AirlineLookupData using the first entry with that
                                    // key, and is kept unchanged when no key matches. Without a
                                    // lookup file the captured code is used directly.
                                    if (!string.IsNullOrEmpty(ApplicationConfiguration.Options.AirlineOverrideLookupFile))
                                    {
                                        if (ApplicationConfiguration.Options.AirlineLookupData.Any(o => o.Key == airlineCode))
                                        {
                                            item.Supplier = new Supplier { SupplierCode = ApplicationConfiguration.Options.AirlineLookupData.First(o => o.Key == airlineCode).Value };
                                        }
                                        else
                                        {
                                            item.Supplier = new Supplier { SupplierCode = airlineCode };
                                        }
                                    }
                                    else
                                    {
                                        item.Supplier = new Supplier { SupplierCode = airlineCode };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { transaction.ParseWarnings.Add("Error processing Airline Code Override!!"); }
        }
    }
}
