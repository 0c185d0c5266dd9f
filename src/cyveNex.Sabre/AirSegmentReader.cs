/*
 * Turns one M3 line into an air Segment, either a booked flight (Read) or a passive one
 * (ReadPassive). Read matches one configured pattern and returns the segment for its caller to
 * add. ReadPassive tries each mask in the Sabre settings in order and adds the first match to the
 * booking file itself. Both anchor the departure date on the booking file's FileDate through
 * ReaderFunctions.ParseDateTime. Both place arrival on the departure day and then shift it by a
 * day-offset indicator, and both rethrow any failure with the line appended.
 */
using cyveNex.Entities;
using cyveNex.Sabre.Properties;
using cyveNex.Settings;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace cyveNex.Sabre
{
    public static class AirSegmentReader
    {
        /// <summary>
        /// Needs bf.FileData.Attrs.FileDate already set, because it anchors the year search for the
        /// departure date. The result is not added to bf.Segments; the caller does that.
        /// </summary>
        public static Segment Read(string line, BookingFile bf)
        {
            try
            {
                Match m = Regex.Match(line, Properties.Settings.Default.M3REGEX_AIR);
                // A line that fails the pattern becomes an exception, which the catch below wraps
                // with the line text.
                if (!m.Success) throw new Exception(@"No result on REGEX");
                var segData = new AirSegment();
                var segment = new Segment() { SegmentData = segData, SegmentType = "AIR" };
                var rf = new ReaderFunctions();
                segment.SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value.Trim(), CultureInfo.InvariantCulture);
                // Picks the earliest year, from FileDate's year onward, that puts the date on or
                // after the file date. The year is then replaced by flight_year below.
                segment.StartDateTimeLocal = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), m.Groups["start_time"].Value.Trim(), bf.FileData.Attrs.FileDate);
                segment.StartLocation = new Location() { LocationCode = m.Groups["start_code"].Value.Trim() };
                segment.EndLocation = new Location() { LocationCode = m.Groups["end_code"].Value.Trim() };
                segData.CodeShareNbr = m.Groups["code_share"].Value.Trim();
                segment.Supplier = new Supplier() { SupplierCode = m.Groups["sup_code"].Value.Trim() };

                var year = Convert.ToInt32(m.Groups["flight_year"].Value.Trim(), CultureInfo.InvariantCulture);
                // The explicit flight_year wins over the inferred year. Month, day, hour and
                // minute are kept and seconds are set to 0.
                segment.StartDateTimeLocal = new DateTime(year, segment.StartDateTimeLocal.Month, segment.StartDateTimeLocal.Day, segment.StartDateTimeLocal.Hour, segment.StartDateTimeLocal.Minute, 0);

                // Uses the departure date string with the arrival time, anchored on the corrected
                // departure, so it lands on the departure's calendar day in the flight year.
                // date_ind then shifts it.
                var arrival_time = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), m.Groups["end_time"].Value.Trim(), segment.StartDateTimeLocal);

                segData.FlightNbr = m.Groups["flight_nbr"].Value.Trim();
                segment.Status = m.Groups["status_code"].Value.Trim();
                segData.ClassOfService = m.Groups["class_code"].Value.Trim();
                segData.StopOver = m.Groups["stop_overs"].Value.Trim();
                // date_ind is one character: 1 to 3 add that many days, 4 means one day earlier
                // and 5 two days earlier. For example, departure 10 Mar 22:00 with end_time 0630
                // and date_ind 1 gives 11 Mar 06:30. Any other value leaves EndDateTimeLocal
                // unassigned here.
                switch (m.Groups["date_ind"].Value.Trim())
                {
                    case "0":
                        segment.EndDateTimeLocal = arrival_time;
                        break;

                    case "1":
                        segment.EndDateTimeLocal = arrival_time.AddDays(1);
                        break;

                    case "2":
                        segment.EndDateTimeLocal = arrival_time.AddDays(2);
                        break;

                    case "3":
                        segment.EndDateTimeLocal = arrival_time.AddDays(3);
                        break;

                    case "4":
                        segment.EndDateTimeLocal = arrival_time.AddDays(-1);
                        break;

                    case "5":
                        segment.EndDateTimeLocal = arrival_time.AddDays(-2);
                        break;

                    default:
                        break;
                }
                return segment;
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing M03-AIR Section: " + exc.Message + " LineData: " + line);
            }
        }

        /// <summary>
        /// Adds the segment to bf.Segments itself and returns nothing. If no PASAIRMask pattern
        /// matches, the line is ignored without an exception.
        /// </summary>
        public static void ReadPassive(string line, BookingFile bf)
        {
            try
            {
                foreach (var item in (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).PASAIRMask)
                {
                    Match m = Regex.Match(line, item);

                    // Masks are tried in configured order; the first one that matches is used and
                    // the break below ends the loop.
                    if (!m.Success) continue;

                    var segData = new AirSegment();
                    var segment = new Segment() { SegmentData = segData, SegmentType = "AIR" };
                    var rf = new ReaderFunctions();

                    segment.SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value.Trim(), CultureInfo.InvariantCulture);

                    // Hour and minute come in separate groups and are joined into the HHmm form
                    // ParseDateTime expects, e.g. "07" and "45" give "0745".
                    var time = m.Groups["start_hour"].Value.Trim() + m.Groups["start_min"].Value.Trim();
                    segment.StartDateTimeLocal = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), time, bf.FileData.Attrs.FileDate);

                    segment.StartLocation = new Location() { LocationCode = m.Groups["start_code"].Value.Trim() };
                    segment.EndLocation = new Location() { LocationCode = m.Groups["end_code"].Value.Trim() };

                    segment.Supplier = new Supplier() { SupplierCode = m.Groups["sup_code"].Value.Trim() };

                    // Rebuilds the same date and time with seconds forced to 0. No year group is
                    // read here, so the year inferred from FileDate stands.
                    segment.StartDateTimeLocal = new DateTime(segment.StartDateTimeLocal.Year, segment.StartDateTimeLocal.Month, segment.StartDateTimeLocal.Day, segment.StartDateTimeLocal.Hour, segment.StartDateTimeLocal.Minute, 0);

                    time = m.Groups["end_hour"].Value.Trim() + m.Groups["end_min"].Value.Trim();
                    var arrival_time = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), time, segment.StartDateTimeLocal);
                    // Leading zeros are dropped, so "0123" is stored as "123".
                    segData.FlightNbr = m.Groups["flight_nbr"].Value.Trim().TrimStart('0');
                    segment.Status = m.Groups["status_code"].Value.Trim();
                    segData.StopOver = "X";
                    // Set before the switch, so an empty or unknown date_ind keeps the same-day
                    // arrival.
                    segment.EndDateTimeLocal = arrival_time;

                    // Here the indicator is signed text: "+1" to "+3" add days, and "-1" and "-2"
                    // subtract them.
                    switch (m.Groups["date_ind"].Value.Trim())
                    {
                        case "+1":
                            segment.EndDateTimeLocal = arrival_time.AddDays(1);
                            break;

                        case "+2":
                            segment.EndDateTimeLocal = arrival_time.AddDays(2);
                            break;

                        case "+3":
                            segment.EndDateTimeLocal = arrival_time.AddDays(3);
                            break;

                        case "-1":
                            segment.EndDateTimeLocal = arrival_time.AddDays(-1);
                            break;

                        case "-2":
                            segment.EndDateTimeLocal = arrival_time.AddDays(-2);
                            break;

                        default:
                            break;
                    }
                    bf.Segments.Add(segment);
                    break;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing M03-PASAIR Section: " + exc.Message + " LineData: " + line);
            }
        }
    }
}
