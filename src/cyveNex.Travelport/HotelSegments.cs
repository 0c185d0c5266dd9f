/*
 * Adds hotel segments to the booking file from two XML sources and then fills in details from
 * free-text DI nodes. Read calls ProcessHotelBookings for HotelSegment elements and
 * ProcessPassiveHotelBookings for NonAirSegment elements typed HTL. ReadHotelMetaData runs last
 * because it matches DI text against the segments and confirmation numbers that the first two
 * steps produced. Each step sits in its own try block, so a failure becomes a parse warning and
 * the next step still runs.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace cyveNex.Travelport
{
    public class HotelSegments
	{
		FileImporter FileImporter { get; set; }

        public HotelSegments(FileImporter fileImporter)
        {
            FileImporter = fileImporter;
        }
		
		public void Read(Transaction importTransaction, BookingFile bf)
        {
            // Process Hotels
            try
            {
                ProcessHotelBookings(importTransaction, bf);
            }
            catch (Exception e)
            {
                // The two segment readers wrap their own failures in a new exception, so only that
                // exception's message reaches the warnings.
                importTransaction.ParseWarnings.Add(e.Message);
            }
            // Process Passive Hotels
            try
            {
                ProcessPassiveHotelBookings(importTransaction, bf);
            }
            catch (Exception e)
            {
                importTransaction.ParseWarnings.Add(e.Message);
            }

            try
            {
                ReadHotelMetaData(bf);
            }
            catch (Exception e)
            {
                importTransaction.ParseWarnings.Add(e.Message);
            }
        }

		void ProcessHotelBookings(Transaction transaction, BookingFile bf)
        {
            try
            {
                foreach (XmlNode xmlNode in FileImporter.XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/TravelSegments/HotelSegment"))
                {
                    try
                    {
                        HotelSegment hotel = new HotelSegment();
                        Segment seg = new Segment { SegmentData = hotel, SegmentType = "HTL" };

                        seg.SegmentNbr = Convert.ToInt32(xmlNode["SegmentNbr"].InnerText, CultureInfo.InvariantCulture);
                        seg.Status = xmlNode["StatusCode"].InnerText;
                        // ArrivalDate and DepartureDate carry only a YYYYMMDD date, so fixed times
                        // are attached: 15:00 on arrival and 10:00 on departure.
                        var ymd = xmlNode["ArrivalDate"].InnerText;
                        DateTime arriveTime = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        seg.StartDateTimeLocal = new DateTime(arriveTime.Year, arriveTime.Month, arriveTime.Day, 15, 0, 0);

                        ymd = xmlNode["DepartureDate"].InnerText;
                        DateTime departTime = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        seg.EndDateTimeLocal = new DateTime(departTime.Year, departTime.Month, departTime.Day, 10, 0, 0);



                        seg.StartLocation = new Entities.Location { LocationCode = xmlNode["CityCode"].InnerText };
                        seg.Supplier = new Supplier { SupplierCode = xmlNode["ChainCode"].InnerText };
                        hotel.HotelName = xmlNode["HotelPropertyName"].InnerText;

                        try
                        {
                            // HotelAddress lines are separated by '@'. A missing HotelAddress
                            // element throws here and the exception is swallowed, which leaves the
                            // address empty while the segment is still added.
                            hotel.Address.AddRange(xmlNode["HotelAddress"].InnerText.Split('@'));
                        }
                        catch (Exception)
                        {
                        }

                        // Unlike the address, a missing or non-numeric NumberOfRooms drops the
                        // whole segment through the warning below, which includes the node XML.
                        hotel.NbrRooms = Convert.ToInt32(xmlNode["NumberOfRooms"].InnerText, CultureInfo.InvariantCulture);

                        bf.Segments.Add(seg);
                    }
                    catch (Exception gde)
                    {
                        transaction.ParseWarnings.Add("Error processing GDS Hotel: " + gde.Message + Environment.NewLine + xmlNode.OuterXml);
                    }
                }
            }
            catch (Exception e)
            {
                // Only failures outside the per-node handler reach this point. The new exception
                // keeps the original message but not the original exception.
                throw new Exception("Error processing GDS Hotels: " + e.Message);
            }
        }

        void ProcessPassiveHotelBookings(Transaction transaction, BookingFile bf)
        {
            try
            {
                foreach (XmlNode xmlNode in FileImporter.XmlDocument.SelectNodes("/GIDS/BookingFareData/BookingData/TravelSegments/NonAirSegment"))
                {
                    try
                    {
                        // NonAirSegment nodes of any other type are skipped. A node without a
                        // SegmentType element throws and is logged as a passive hotel warning.
                        if (xmlNode["SegmentType"].InnerText != "HTL") { continue; }

                        HotelSegment pHotel = new HotelSegment();
                        Segment seg = new Segment { SegmentData = pHotel, SegmentType = "HTL" };

                        seg.SegmentNbr = Convert.ToInt32(xmlNode["SegmentNbr"].InnerText, CultureInfo.InvariantCulture);
                        seg.Status = xmlNode["StatusCode"].InnerText;
                        var ymd = xmlNode["Date"].InnerText;
                        // Date and OutDate are YYYYMMDD with no time, so these segments start and
                        // end at midnight, unlike booked hotels. No supplier is set for them.
                        seg.StartDateTimeLocal = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        ymd = xmlNode["OutDate"].InnerText;
                        seg.EndDateTimeLocal = new DateTime(Convert.ToInt32(ymd.Substring(0, 4), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(4, 2), CultureInfo.InvariantCulture), Convert.ToInt32(ymd.Substring(6, 2), CultureInfo.InvariantCulture));
                        seg.StartLocation = new Entities.Location { LocationCode = xmlNode["CityCode"].InnerText };

                        Match match = null;
                        // HTLMask patterns are tried against FreeText in configured order, and the
                        // first success wins. With no masks, match stays null; with no success, it
                        // holds the last failed match. In either case the check below skips the
                        // name, address and confirmation number.
                        foreach (string mask in (ApplicationConfiguration.GDSConfig as TravelportSettings).HTLMask)
                        {
                            var regex = new Regex(mask);
                            match = regex.Match(xmlNode["FreeText"].InnerText);
                            if (match.Success) { break; }
                        }

                        try
                        {
                            if (match != null && match.Success)
                            {
                                pHotel.HotelName = match.Groups["hotel_name"].Value;
                                // Groups are read by name, so a mask lacking a group yields an
                                // empty value rather than an error. Each address group is split on
                                // '@' into separate address lines.
                                pHotel.Address.AddRange(match.Groups["address_1"].Value.Split('@'));
                                pHotel.Address.AddRange(match.Groups["address_2"].Value.Split('@'));
                                pHotel.ConfirmationNbr = match.Groups["confirm_nbr"].Value;
                            }
                        }
                        catch (Exception) { transaction.ParseWarnings.Add("Error parsing HTL Section Regex:" + Environment.NewLine + Environment.NewLine + xmlNode.OuterXml); }
                        // NumberInParty fills NbrRooms. A bad value here drops the segment even
                        // when the regex part succeeded.
                        pHotel.NbrRooms = Convert.ToInt32(xmlNode["NumberInParty"].InnerText, CultureInfo.InvariantCulture);

                        bf.Segments.Add(seg);
                    }
                    catch (Exception pHe)
                    {
                        transaction.ParseWarnings.Add("Error processing Passive Hotel: " + pHe.Message);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error processing Passive Hotel: " + e.Message);
            }
        }

        void ReadHotelMetaData(BookingFile bf)
        {
            // mappedElements records the indexes of DI nodes already applied to a segment. This
            // way each node feeds at most one hotel segment: the first one whose reference it
            // matches.
            var mappedElements = new List<int>();

            if (FileImporter.DIXmlNodes.Count == 0)
                return;

            // Link hotel data to the hotel segments
            foreach (Segment segment in bf.Segments.Where(x => x.SegmentData.GetType() == typeof(HotelSegment)))
            {
                try
                {
                    // Every unmapped DI node is rescanned for each hotel segment, and Keyword is
                    // parsed for all of them. One non-numeric Keyword therefore throws out of this
                    // method and stops the linking for the remaining segments.
                    for (int i = 0; i < FileImporter.DIXmlNodes.Count; i++)
                    {
                        if (!mappedElements.Contains(i))
                        {
                            XmlNode node = FileImporter.DIXmlNodes[i];

                            int keyword = Convert.ToInt32(node["Keyword"].InnerText, CultureInfo.InvariantCulture);
                            string text = node["FreeText"].InnerText;

                            if (keyword == 3010 && text.StartsWith("HTL/", StringComparison.InvariantCulture))
                            {
                                // HTL/System/Reference/Data
                                Regex pattern = new Regex("^HTL/(?<system_nbr>[^/]*)/(?<ref>[^/]*)/(?<type>[^-]*)-(?<data>.*)");
                                // For FreeText HTL/1/7/A1-LINE the groups are system_nbr 1, ref 7,
                                // type A1 and data LINE. The type group stops at the first hyphen,
                                // while data takes the rest of the text, hyphens included.
                                var match = pattern.Match(text);

                                if (match.Success)
                                {
                                    // ref matches either the confirmation number or the segment
                                    // number written as invariant text, so ref 7 links to segment
                                    // 7. In this class the confirmation number is set only for
                                    // passive hotels.
                                    if (match.Groups["ref"].Value == (segment.SegmentData as HotelSegment).ConfirmationNbr ||
                                        match.Groups["ref"].Value == segment.SegmentNbr.ToString(CultureInfo.InvariantCulture))
                                    {
                                        // HN replaces the hotel name, A1 and A2 both append an
                                        // address line in the order the nodes appear, and PC sets
                                        // the postcode. Any other type still marks the node as
                                        // used without changing the segment.
                                        switch (match.Groups["type"].Value)
                                        {
                                            case "HN":
                                                (segment.SegmentData as HotelSegment).HotelName = match.Groups["data"].Value;
                                                break;
                                            case "A1":
                                                (segment.SegmentData as HotelSegment).Address.Add(match.Groups["data"].Value);
                                                break;
                                            case "A2":
                                                (segment.SegmentData as HotelSegment).Address.Add(match.Groups["data"].Value);
                                                break;
                                            case "PC":
                                                (segment.SegmentData as HotelSegment).PostCode = match.Groups["data"].Value;
                                                break;
                                        }

                                        mappedElements.Add(i);
                                    }
                                }
                            }
                        }

                    }

                }
                catch (Exception) { throw; }

            }
        }
    }
}
