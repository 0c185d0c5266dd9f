/*
 * Parses semicolon-separated air segment lines from an imported booking file into Segment objects
 * carrying AirSegment data, and appends them to importer.BookingFile.Segments.
 * ReadUnticketedAirSegment is the entry point. ReadAirSegment splits the line and fills locations
 * and status. It gets flight details and dates from ParseBookedFlightInfo or ParseOpenFlightInfo,
 * both of which date the segment through ParseFlightDateTime. It also looks one line ahead in
 * importer.FileData for codeshare data. IataAirlineCodeChecker then rewrites the supplier code for
 * a few carrier and flight number pairs. Most parse problems go into transaction.ParseWarnings
 * rather than being thrown, and a failed segment comes back as null and is not added.
 */
using cyveNex.Entities;
using cyveNex.Settings;
using System;
using System.Collections;
using System.Globalization;
using System.Security;

namespace cyveNex.Amadeus
{
    public class AirSegments
    {

        /// <summary>
        /// A null result passes through IataAirlineCodeChecker, which returns early for null, and
        /// is then skipped, so a bad line drops only its own segment.
        /// </summary>
        public void ReadUnticketedAirSegment(string line, Transaction transaction, FileImporter importer)
        {
            var s = ReadAirSegment(line, transaction, importer);
            IataAirlineCodeChecker(s);
            if (s != null)
            {
                importer.BookingFile.Segments.Add(s);
            }
        }

        /// <summary>
        /// Returns null when the line cannot be parsed. Most failures add a warning built from the
        /// exception message and the raw line, but a failure in the OPEN branch returns null
        /// without one.
        /// </summary>
        private Entities.Segment ReadAirSegment(string Line, Transaction transaction, FileImporter importer)
        {
            try
            {
                AirSegment segmentData = new AirSegment();
                Entities.Segment segment = new Entities.Segment {SegmentData = segmentData, SegmentType = "AIR"};
                // The U Section is a fixed length record, but we load it into an Array for convenience
                string[] wArr = Line.Split(';');

                // Field layout: chars 2-4 of field 0 hold the segment id. Field 1 holds a
                // three-digit segment number, a one-char stopover flag and a three-letter start
                // location. Field 3 is the end location. Field 5 is the flight block, with the
                // carrier in chars 0-3, the flight number or OPEN in chars 6-9 and the class at
                // char 11.
                segment.SegmentId = Convert.ToInt32(wArr[0].Substring(2, 3), CultureInfo.InvariantCulture);
                segment.SegmentNbr = Convert.ToInt32(wArr[1].Substring(0, 3),
                    CultureInfo.InvariantCulture);
                segmentData.StopOver = wArr[1].Substring(3, 1);
                segment.StartLocation = new Location {LocationCode = wArr[1].Substring(4, 3)};

                segment.EndLocation = new Location {LocationCode = wArr[3]};

                // An OPEN segment has no flight number or times: its date comes from field 6, its
                // status from field 7, and it starts and ends at the same moment.
                if (wArr[5].Substring(6, 4).Equals("OPEN", StringComparison.InvariantCulture))
                {
                    try
                    {

                        string flownStatus = string.Empty;
                        // Field 21 is optional, so shorter lines count as not flown, which lets
                        // ParseFlightDateTime roll past dates into the next year.
                        if (wArr.Length > 21)
                        {
                            flownStatus = wArr[21]; //"FLWN" or empty string
                        }

                        ParseOpenFlightInfo(wArr[5], wArr[6], segment, flownStatus, transaction, importer);
                        segmentData.FlightNbr = "OPEN";
                        segment.EndDateTimeLocal = segment.StartDateTimeLocal;

                        // The status needs at least two characters; a missing, empty or
                        // one-character field falls back to PS.
                        if (wArr.Length > 7 && !string.IsNullOrEmpty(wArr[7]) && wArr[7].Length >= 2)
                        {
                            segment.Status = wArr[7].Substring(0, 2);
                        }
                        else
                        {
                            segment.Status = "PS";
                        }

                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                {
                    // For booked segments the status is in field 6, one position earlier than for
                    // OPEN segments, because no date field comes first.
                    if (wArr.Length > 6 && !string.IsNullOrEmpty(wArr[6]) && wArr[6].Length >= 2)
                    {
                        segment.Status = wArr[6].Substring(0, 2);
                    }
                    else
                    {
                        segment.Status = "PS";
                    }

                    string flownStatus = string.Empty;
                    if (wArr.Length > 21)
                    {
                        flownStatus = wArr[21]; //"FLWN" or empty string
                    }
                    ParseBookedFlightInfo(wArr[5], segment, flownStatus, transaction, importer);
                }

                // A passive status flags the whole booking file, not only this segment.
                if ((ApplicationConfiguration.GDSConfig as AmadeusSettings).PassiveStatusCodes.Contains(segment.Status))
                {
                    importer.BookingFile.AirTicketHistory = true;
                }

                //Check if the "next" segment starts with "X-"
                //This implies that this is a codeshare
                if (importer.FileData[importer.Counter + 1].StartsWith("X-", StringComparison.InvariantCulture))
                {
                    // Reads the line at importer.Counter + 1 without advancing Counter; any error
                    // here is swallowed so the segment still returns, just without codeshare data.
                    try
                    {
                        wArr = importer.FileData[importer.Counter + 1]
                            .Split(';');
                        string flightNbr = wArr[5].Substring(6, 4);
                        segmentData.CodeShare = wArr[5].Substring(0, 4);
                        if (flightNbr.Equals("OPEN", StringComparison.InvariantCulture))
                        {
                            segmentData.CodeShareNbr = "OPEN";
                        }
                        else
                        {
                            // The round trip through int drops leading zeros, so 0123 becomes 123.
                            // The codeshare class is read only for numbered flights.
                            segmentData.CodeShareNbr = Convert.ToInt32(wArr[5].Substring(6, 4), CultureInfo.InvariantCulture)
                                .ToString(CultureInfo.InvariantCulture);
                            segmentData.CodeShareClass = wArr[5].Substring(11, 1);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return segment;
            }
            catch (Exception ex)
            {
                transaction.ParseWarnings.Add("Error parsing U Section:" + ex.Message + Environment.NewLine + Line);
            }
            return null;
        }

        /// <summary>
        /// A failure adds a warning and keeps whatever fields were already set. The flight number
        /// is stored without leading zeros, so 0212 becomes 212, the form IataAirlineCodeChecker
        /// compares against.
        /// </summary>
        private void ParseBookedFlightInfo(String line, Entities.Segment s, string flown, Transaction transaction, FileImporter importer)
        {
            try
            {
                s.Supplier = new Supplier {SupplierCode = line.Substring(0, 4).Trim()};
                int flightNbr = Convert.ToInt32(line.Substring(6, 4), CultureInfo.InvariantCulture);
                (s.SegmentData as AirSegment).FlightNbr = flightNbr.ToString(CultureInfo.InvariantCulture);
                (s.SegmentData as AirSegment).ClassOfService = line.Substring(11, 1);
                // The departure date is at chars 15-19 and its time at 20-24, while the arrival
                // time at 25-29 comes before the arrival date at 30-34.
                s.StartDateTimeLocal = ParseFlightDateTime(
                    line.Substring(15, 5),
                    line.Substring(20, 5).PadLeft(4, '0'), flown, transaction, importer);
                s.EndDateTimeLocal = ParseFlightDateTime(
                    line.Substring(30, 5), line.Substring(25, 5).PadLeft(4, '0'), flown, transaction, importer);
            }
            catch (Exception)
            {
                transaction.ParseWarnings.Add("Error parsing Flight Info Section:" + Environment.NewLine + line);
            }
        }

        /// <summary>
        /// Only the supplier and the start are set; the time is fixed at 0000 because OPEN segments
        /// carry only a date.
        /// </summary>
        private void ParseOpenFlightInfo(String line, string flightDate, Entities.Segment s, string flown, Transaction transaction, FileImporter importer)
        {
            try
            {
                s.Supplier = new Supplier {SupplierCode = line.Substring(0, 4).Trim()};
                s.StartDateTimeLocal = ParseFlightDateTime(flightDate, "0000", flown, transaction, importer);

            }
            catch (Exception)
            {
                transaction.ParseWarnings.Add("Error parsing Flight Info Section:" + Environment.NewLine + line);
            }
        }

        /// <summary>
        /// Joins a day-month such as 05MAR, the year of the file's ChangeDate and an HHMM time. It
        /// then moves the date forward a year if it falls before ChangeDate and the segment is not
        /// flown. For example, with ChangeDate 10 Nov 2023, 05MAR 1430 parses as 5 Mar 2023 14:30,
        /// which is earlier, so the result is 5 Mar 2024 14:30. On failure it adds a warning and
        /// returns DateTime.MinValue.
        /// </summary>
        private DateTime ParseFlightDateTime(string dateStr, string timeStr, string flown, Transaction transaction, FileImporter importer)
        {
            try
            {
                DateTime segmentDateTime;
                var changeYear = importer.BookingFile.FileData.Attrs.ChangeDate.Year;
                // 2400 is not a valid clock time, so it is parsed as 0000 and a day is added at
                // the end: 05MAR 2400 becomes 6 Mar 00:00.
                var endOfDay = timeStr.Contains("2400");
                if (endOfDay)
                {
                    timeStr = "0000";
                }

                // AddYears on 29 February yields 28 February, so the year is chosen up front
                // instead. It is ChangeDate's year when the change falls on 29 Feb, the next year
                // when the change is after February and the segment is not flown, and ChangeDate's
                // year otherwise. A non-leap year makes Parse throw, giving DateTime.MinValue.
                if (dateStr.Equals("29FEB", StringComparison.InvariantCulture))
                {
                    if (importer.BookingFile.FileData.Attrs.ChangeDate.Day == 29 && importer.BookingFile.FileData.Attrs.ChangeDate.Month == 2)
                    {
                        segmentDateTime = DateTime.Parse(dateStr + changeYear.ToString(CultureInfo.InvariantCulture) + " " +
                                timeStr.Substring(0, 2) + ":" + timeStr.Substring(2, 2), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        if (importer.BookingFile.FileData.Attrs.ChangeDate.Month > 2 && flown != "FLWN")
                        {

                            segmentDateTime = DateTime.Parse(dateStr +
                                   (changeYear + 1).ToString(CultureInfo.InvariantCulture) + " " +
                                   timeStr.Substring(0, 2) + ":" + timeStr.Substring(2, 2), CultureInfo.InvariantCulture);
                        }
                        else
                        {

                            segmentDateTime = DateTime.Parse(dateStr +
                                    changeYear.ToString(CultureInfo.InvariantCulture) + " " +
                                    timeStr.Substring(0, 2) + ":" + timeStr.Substring(2, 2), CultureInfo.InvariantCulture);
                        }
                    }
                }
                else
                {
                    DateTime tempDateTime = DateTime.Parse(dateStr +
                                                        changeYear.ToString(CultureInfo
                                                            .InvariantCulture) + " " + timeStr.Substring(0, 2) + ":" +
                                                        timeStr.Substring(2, 2), CultureInfo.InvariantCulture);
                    // A date equal to ChangeDate stays in the change year, and flown segments are
                    // never moved forward.
                    if (tempDateTime < importer.BookingFile.FileData.Attrs.ChangeDate && flown != "FLWN")
                    {
                        tempDateTime = tempDateTime.AddYears(1);
                    }

                    segmentDateTime = tempDateTime;
                }
                return endOfDay ? segmentDateTime.AddDays(1) : segmentDateTime;
            }
            catch (Exception)
            {
                transaction.ParseWarnings.Add("Error parsing Flight Date Section:" + Environment.NewLine + dateStr);
            }
            return DateTime.MinValue;
        }

        // YO- Skytraders
        // H1- Aerojet
        // YW- Air Nostrum
        public void IataAirlineCodeChecker(Entities.Segment s)
        {
            // Each block tests the current SupplierCode, so once one block rewrites a segment to
            // JETA the later blocks no longer match it. OPEN segments never match any flight list.
            if (s == null) return;

            string airLine = "YO";
            if (s.Supplier.SupplierCode.Equals(airLine, StringComparison.InvariantCulture))
            {
                // Contains compares strings by value, so 212 matches but 0212 would not. The old
                // carrier code is saved into IataAirlineCode before SupplierCode changes.
                if (new ArrayList { "2108", "2109", "5753", "5754", "212", "213" }.Contains((s.SegmentData as AirSegment).FlightNbr))
                {
                    (s.SegmentData as AirSegment).IataAirlineCode = s.Supplier.SupplierCode;
                    s.Supplier.SupplierCode = "JETA";
                }
            }

            airLine = "H1";
            if (s.Supplier.SupplierCode.Equals(airLine, StringComparison.InvariantCulture))
            {
                // Here IataAirlineCode becomes ZT instead of the old supplier code, and the flight
                // number gains a leading 2, so 108 becomes 2108.
                if (new ArrayList { "108", "109" }.Contains((s.SegmentData as AirSegment).FlightNbr))
                {
                    (s.SegmentData as AirSegment).IataAirlineCode = "ZT";
                    s.Supplier.SupplierCode = "JETA";
                    (s.SegmentData as AirSegment).FlightNbr = "2" + (s.SegmentData as AirSegment).FlightNbr;
                }
            }

            airLine = "YW";
            if (s.Supplier.SupplierCode.Equals(airLine, StringComparison.InvariantCulture))
            {
                if (new ArrayList { "5753", "5754" }.Contains((s.SegmentData as AirSegment).FlightNbr))
                {
                    (s.SegmentData as AirSegment).IataAirlineCode = s.Supplier.SupplierCode;
                    s.Supplier.SupplierCode = "JETA";
                }
            }
        } 
    }
}
