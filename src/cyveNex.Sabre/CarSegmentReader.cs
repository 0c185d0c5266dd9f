/*
 * Parses an M3 car line into a CAR Segment and adds it to the booking file. Read tries each
 * CARMask pattern from the shared Sabre settings in order and uses the first that matches. It
 * fails only when the last one also misses. Pick-up is anchored on the file date and drop-off on
 * the pick-up, both through ReaderFunctions.ParseFileDate. ProcessVariableData then lets
 * slash-separated keyword fields override times, the confirmation number and the drop-off
 * location.
 */
using cyveNex.Entities;
using cyveNex.Sabre.Properties;
using cyveNex.Settings;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace cyveNex.Sabre
{
    public static class CarSegmentReader
    {
        public static void Read(string line, BookingFile bf)
        {
            try
            {
                // An empty CARMask list ends the loop at once, adding no segment and raising no
                // error.
                foreach (var c_mask in (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).CARMask)
                {
                    Match m = Regex.Match(line, c_mask);

                    if (!m.Success)
                    {
                        // Misses on earlier masks are skipped. Comparing with Last() turns only a
                        // miss on the final mask into the error.
                        if (c_mask == (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).CARMask.Last())
                        {
                            throw new Exception("No result on REGEX!");
                        }
                        continue;
                    }
                    else
                    {
                        var rf = new ReaderFunctions();
                        var segData = new CarSegment();
                        var segment = new Segment() { SegmentData = segData, SegmentType = "CAR" };
                        segment.SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value, CultureInfo.InvariantCulture);
                        segment.Status = m.Groups["status"].Value;
                        segData.NbrCars = Convert.ToInt32(m.Groups["nbr_cars"].Value, CultureInfo.InvariantCulture);

                        // The year comes from the file date and moves one year ahead if the date
                        // would fall before it. For example, file date 20 Dec 2023 and "05JAN"
                        // give 5 Jan 2024. The time stays midnight unless start_time is applied.
                        segment.StartDateTimeLocal = rf.ParseFileDate(bf.FileData.Attrs.FileDate, m.Groups["start_date"].Value);

                        // start_time is optional. When present, its first two characters are the
                        // hour and the next two the minute, e.g. "0930".
                        if (m.Groups["start_time"].Success)
                        {
                            var pu_time = m.Groups["start_time"].Value;
                            segment.StartDateTimeLocal = new DateTime(segment.StartDateTimeLocal.Year, segment.StartDateTimeLocal.Month, segment.StartDateTimeLocal.Day,
                                Convert.ToInt32(pu_time.Substring(0, 2)),
                                Convert.ToInt32(pu_time.Substring(2, 2)), 0);
                        }

                        // Anchored on the pick-up, so the drop-off date is never before the
                        // pick-up day.
                        segment.EndDateTimeLocal = rf.ParseFileDate(segment.StartDateTimeLocal, m.Groups["end_date"].Value);

                        if (m.Groups["end_time"].Success)
                        {
                            var do_time = m.Groups["end_time"].Value;
                            segment.EndDateTimeLocal = new DateTime(segment.EndDateTimeLocal.Year, segment.EndDateTimeLocal.Month, segment.EndDateTimeLocal.Day,
                                Convert.ToInt32(do_time.Substring(0, 2)),
                                Convert.ToInt32(do_time.Substring(2, 2)), 0);
                        }

                        segment.StartLocation = new Location() { LocationCode = m.Groups["start_code"].Value };
                        segment.EndLocation = new Location();
                        // Without an end_code, the end location is the very same Location object
                        // as the start, not a copy.
                        if (m.Groups["end_code"].Success)
                        {
                            segment.EndLocation.LocationCode = m.Groups["end_code"].Value;
                        }
                        else
                        {
                            segment.EndLocation = segment.StartLocation;
                        }

                        segData.CarCode = m.Groups["car_code"].Value;
                        segData.CarType = m.Groups["car_type"].Value;
                        // A confirm_nbr group that did not match yields an empty string here; a CF
                        // field in the variable data can replace it.
                        segData.ConfirmNbr = m.Groups != null && m.Groups["confirm_nbr"] != null ? m.Groups["confirm_nbr"].Value : string.Empty;

                        if (m.Groups["variable_format"].Success)
                        {
                            // Runs after the fixed fields, so its values win over them.
                            ProcessVariableData(m.Groups["variable_format"].Value, segment, segData);
                        }
                        bf.Segments.Add(segment);
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing M03-CAR Section: " + exc.Message + " Data: " + line);
            }
        }

        /// <summary>
        /// Splits data on '/' and each field on '-', using only the part after the first dash, so
        /// "CF-ABC-1" sets "ABC". Fields with no dash and unknown keys are ignored. ARR and RET
        /// replace the pick-up and drop-off time and keep the date. A value shorter than four
        /// characters throws, and Read then reports the whole line as failed.
        /// </summary>
        private static void ProcessVariableData(string data, Segment s, CarSegment c)
        {
            foreach (var item in data.Split('/'))
            {
                var variableParse = item.Split('-');

                if (variableParse.Length >= 2)
                {
                    switch (variableParse[0])
                    {
                        case "ARR":
                            var arrtime = variableParse[1];
                            s.StartDateTimeLocal = new DateTime(s.StartDateTimeLocal.Year, s.StartDateTimeLocal.Month, s.StartDateTimeLocal.Day, Convert.ToInt32(arrtime.Substring(0, 2)), Convert.ToInt32(arrtime.Substring(2, 2)), 0);
                            break;

                        case "RET":
                            var deptime = variableParse[1];
                            s.EndDateTimeLocal = new DateTime(s.EndDateTimeLocal.Year, s.EndDateTimeLocal.Month, s.EndDateTimeLocal.Day, Convert.ToInt32(deptime.Substring(0, 2)), Convert.ToInt32(deptime.Substring(2, 2)), 0);
                            break;

                        case "CF":
                            c.ConfirmNbr = variableParse[1];
                            break;

                        case "DO":
                            // A new Location is assigned, so a drop-off that shared the start's
                            // object no longer does.
                            s.EndLocation = new Location() { LocationCode = variableParse[1] };
                            break;

                        default:
                            break;
                    }
                }
            }
        }
    }
}
