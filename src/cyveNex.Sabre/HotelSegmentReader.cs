/*
 * Parses M3 hotel lines into HTL Segments and adds them to the booking file. Read picks the HHL or
 * HTL reader by the secondary product code taken from the general M3 pattern. Each reader tries
 * its own mask list from the shared Sabre settings in order, uses the first match, and throws only
 * when the last mask misses. Both give the stay a fixed 15:00 start and 10:00 end time, and both
 * anchor the end date on the start so it cannot precede it.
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
    public static class HotelSegmentReader
    {
        public static void Read(string line, string secondary_pc, BookingFile bf)
        {
            try
            {
                // Any code other than "HHL" goes to the HTL reader, including an empty one.
                if (secondary_pc == "HHL")
                {
                    ReadHHLSegment(line, bf);
                }
                else
                {
                    ReadHTLSegment(line, bf);
                }
            }
            catch
            {
                throw;
            }
        }

        public static void ReadHHLSegment(string line, BookingFile bf)
        {
            try
            {
                foreach (var hhl_mask in (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).HHLMask)
                {
                    Match m = Regex.Match(line, hhl_mask);

                    if (!m.Success)
                    {
                        // Earlier misses are skipped; only a miss on the final mask is an error.
                        // An empty mask list adds nothing and raises no error.
                        if (hhl_mask == (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).HHLMask.Last())
                        {
                            throw new Exception("No result on REGEX: ");
                        }
                        continue;
                    }
                    else
                    {
                        var rf = new ReaderFunctions();
                        var segData = new HotelSegment();
                        // The start date is anchored on FileDate: the first year from FileDate's
                        // year on that keeps the date on or after it. With FileDate 20 Dec 2024,
                        // "10MAR" gives 10 Mar 2025 15:00, and an end of "12MAR" then gives 12 Mar
                        // 2025 10:00.
                        var segment = new Segment()
                        {
                            SegmentData = segData,
                            SegmentType = "HTL",
                            SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value.Trim(), CultureInfo.InvariantCulture),
                            StartDateTimeLocal = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), "1500", bf.FileData.Attrs.FileDate),
                            StartLocation = new Location() { LocationCode = m.Groups["start_code"].Value.Trim() },
                            Supplier = new Supplier() { SupplierCode = m.Groups["sup_code"].Value.Trim() }
                        };

                        segment.EndDateTimeLocal = rf.ParseDateTime(m.Groups["end_date"].Value.Trim(), "1000", segment.StartDateTimeLocal);
                        segment.Status = m.Groups["status_code"].Value.Trim();
                        segData.NbrRooms = Convert.ToInt32(m.Groups["nbr_rooms"].Value.Trim(), CultureInfo.InvariantCulture);
                        // Overwrites the start_code location set in the initializer with
                        // city_code.
                        segment.StartLocation = new Location() { LocationCode = m.Groups["city_code"].Value.Trim() };
                        segData.ConfirmationNbr = m.Groups["confirm_nbr"].Value.Trim();
                        segData.HotelName = m.Groups["hotel_name"].Value.Trim();
                        segData.PropertyCode = m.Groups["prop_code"].Value.Trim();

                        // Groups[name] returns a group object even when nothing matched, whose
                        // Captures are then empty. A repeated address group adds one entry per
                        // capture, in order.
                        if (m.Groups["address"] != null)
                        {
                            foreach (Capture address in m.Groups["address"].Captures)
                            {
                                segData.Address.Add(address.Value);
                            }
                        }
                        bf.Segments.Add(segment);
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing M03-HLL Section: " + exc.Message + " Data: " + line);
            }
        }

        public static void ReadHTLSegment(string line, BookingFile bf)
        {
            try
            {
                foreach (var htl_mask in (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).HTLMask)
                {
                    Match m = Regex.Match(line, htl_mask);

                    if (!m.Success)
                    {
                        if (htl_mask == (ApplicationConfiguration.GDSConfig as Settings.SabreSettings).HTLMask.Last())
                        {
                            throw new Exception("No result on REGEX: ");
                        }
                        continue;
                    }
                    else
                    {
                        var rf = new ReaderFunctions();
                        var segData = new HotelSegment();
                        // Here the start date is anchored on CreateDate rather than on FileDate,
                        // as the HHL reader does.
                        var segment = new Segment()
                        {
                            SegmentData = segData,
                            SegmentType = "HTL",
                            SegmentNbr = Convert.ToInt32(m.Groups["seg_nbr"].Value.Trim(), CultureInfo.InvariantCulture),
                            StartDateTimeLocal = rf.ParseDateTime(m.Groups["start_date"].Value.Trim(), "1500", bf.FileData.Attrs.CreateDate),
                            StartLocation = new Location() { LocationCode = m.Groups["start_code"].Value.Trim() },
                            Supplier = new Supplier() { SupplierCode = m.Groups["sup_code"].Value.Trim() }
                        };

                        segment.EndDateTimeLocal = rf.ParseDateTime(m.Groups["end_date"].Value.Trim(), "1000", segment.StartDateTimeLocal);
                        segment.Status = m.Groups["status_code"].Value.Trim();
                        segData.NbrRooms = Convert.ToInt32(m.Groups["nbr_rooms"].Value.Trim(), CultureInfo.InvariantCulture);
                        // As in the HHL reader, city_code replaces the start_code location.
                        segment.StartLocation = new Location() { LocationCode = m.Groups["city_code"].Value.Trim() };
                        segData.ConfirmationNbr = m.Groups["confirm_nbr"].Value.Trim();
                        segData.HotelName = m.Groups["hotel_name"].Value.Trim();
                        segData.PropertyCode = m.Groups["prop_code"].Value.Trim();
                        if (m.Groups["address"] != null)
                        {

                            foreach (Capture address in m.Groups["address"].Captures)
                            {
                                segData.Address.Add(address.Value);
                            }
                        }
                        bf.Segments.Add(segment);
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error parsing M03-HTL Section: " + exc.Message + " LineData: " + line);
            }
        }
    }
}
