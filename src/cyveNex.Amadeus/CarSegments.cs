/*
 * Parses car booking lines into CAR segments by matching them against configured regular
 * expressions with named groups, and appends each result to importer.BookingFile.Segments.
 * ReadCCRSegment handles confirmed car lines with the CCRMask patterns, and ReadCARSegment handles
 * the others with CARMask. Both place pickup and dropoff dates through
 * ReaderFunctions.ParseFileDate relative to the file's CreateDate. Failures are thrown rather than
 * recorded as warnings, and a segment is added only once parsing succeeds.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using cyveNex.Entities;
using cyveNex.Settings;

namespace cyveNex.Amadeus
{
    public class CarSegments
    {
        public void ReadCCRSegment(string line, FileImporter importer)
        {
            // This is a Car booking that has been confirmed against the Supplier
            var segmentData = new CarSegment();

            var s = new Entities.Segment {SegmentData = segmentData, SegmentType = "CAR"};
            try
            {
                Match match = null;
                // The first matching pattern wins. If none match, match holds the last failed
                // attempt, whose groups are empty, so converting seg_nbr throws and the line is
                // reported as a parse error. An empty mask list leaves match null, with the same
                // result.
                foreach (var rgx in (ApplicationConfiguration.GDSConfig as AmadeusSettings).CCRMask)
                {
                    var regex = new Regex(rgx);
                    match = regex.Match(line);
                    if (match.Success)
                        break;
                }

                try
                {
                    var r = new ReaderFunctions();

                    // Named groups missing from the pattern return empty values instead of
                    // throwing, so optional fields come back as empty strings.
                    s.SegmentNbr = Convert.ToInt32(match.Groups["seg_nbr"].Value, CultureInfo.InvariantCulture);
                    s.Supplier = new Supplier {SupplierCode = match.Groups["chain_code"].Value};
                    s.Status = match.Groups["status"].Value;
                    segmentData.NbrCars = Convert.ToInt32(match.Groups["nbr_cars"].Value, CultureInfo.InvariantCulture);

                    // A date without a year is placed in CreateDate's year, or the next year if it
                    // would otherwise fall before CreateDate.
                    s.StartDateTimeLocal = r.ParseFileDate(importer.BookingFile.FileData.Attrs.CreateDate, match.Groups["pickup_date"].Value);
                    s.EndDateTimeLocal = r.ParseFileDate(importer.BookingFile.FileData.Attrs.CreateDate, match.Groups["dropoff_date"].Value);

                    s.StartLocation = new Location {LocationCode = match.Groups["city_code"].Value};
                    segmentData.CarCode = match.Groups["car_code"].Value;
                    segmentData.CarType = match.Groups["car_type"].Value;
                    try
                    {
                        segmentData.ConfirmNbr = match.Groups["confirm_nbr"].Value;
                    }catch(ArgumentOutOfRangeException)
                    {
                        segmentData.ConfirmNbr = string.Empty;
                    }
                }
                catch (Exception)
                {
                    // The original exception is replaced, so callers see only the raw line, not
                    // which field failed.
                    throw new Exception("Error parsing CCR Section Regex:" + Environment.NewLine + line);
                }

                try
                {
                    // Leading zeros are trimmed, so a passenger reference of 02 becomes 2; an
                    // absent group gives an empty string.
                    s.PaxRef = match.Groups["pax_nbr"].Value.TrimStart(new char[] { '0' });
                }
                catch (Exception)
                {
                    // optional PaxRef. So don't complain if this does not exist.
                }
                importer.BookingFile.Segments.Add(s);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same steps as ReadCCRSegment, but using the CARMask patterns and reading optional groups
        /// through null checks instead of a try block.
        /// </summary>
        public void ReadCARSegment(string line, FileImporter importer)
        {
            // This is a Car booking
            var segmentData = new CarSegment();

            var s = new Entities.Segment {SegmentData = segmentData, SegmentType = "CAR"};
            try
            {
                Match match = null;
                foreach (var rgx in (ApplicationConfiguration.GDSConfig as AmadeusSettings).CARMask)
                {
                    var regex = new Regex(rgx);
                    match = regex.Match(line);
                    if (match.Success)
                        break;
                }

                try
                {
                    var r = new ReaderFunctions();

                    s.SegmentNbr = Convert.ToInt32(match.Groups["seg_nbr"].Value, CultureInfo.InvariantCulture);
                    s.Supplier = new Supplier {SupplierCode = match.Groups["chain_code"].Value};
                    s.Status = match.Groups["status"].Value;
                    segmentData.NbrCars = Convert.ToInt32(match.Groups["nbr_cars"].Value, CultureInfo.InvariantCulture);

                    s.StartDateTimeLocal = r.ParseFileDate(importer.BookingFile.FileData.Attrs.CreateDate, match.Groups["pickup_date"].Value);
                    s.EndDateTimeLocal = r.ParseFileDate(importer.BookingFile.FileData.Attrs.CreateDate, match.Groups["dropoff_date"].Value);

                    s.StartLocation = new Location {LocationCode = match.Groups["city_code"].Value};
                    segmentData.CarCode = match.Groups["car_code"].Value;
                    segmentData.CarType = match.Groups["car_type"].Value;
                    segmentData.ConfirmNbr = match.Groups != null && match.Groups["confirm_nbr"] != null ? match.Groups["confirm_nbr"].Value : string.Empty; 

                }
                catch (Exception)
                {
                    throw new Exception("Error parsing CAR Section Regex:" + Environment.NewLine + line);
                }

                // Unlike the fields above, this step sits outside the wrapping catch, so any
                // exception here reaches the caller unchanged.
                s.PaxRef = match.Groups != null && match.Groups["pax_nbr"] != null ? match.Groups["pax_nbr"].Value.TrimStart(new char[] { '0' }) : string.Empty;
                // optional PaxRef. So don't complain if this does not exist.
 
                importer.BookingFile.Segments.Add(s);
            }
            catch
            {
                throw;
            }
        }
    }
}
