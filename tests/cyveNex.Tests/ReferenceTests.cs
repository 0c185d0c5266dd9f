/*
 * Checks how TransactionHelper.ProcessSegments enriches segments through the reference service at
 * ReferenceAPIPath. Two cases start a TestHttp server whose Reference handler answers location,
 * supplier and time-conversion requests; Load writes settings pointing at it, wraps hand-made
 * segments in a Transaction and runs ProcessSegments to completion. With DoLocationLookup on,
 * segments gain names, zones, UTC times and supplier details and are sorted by UTC start; with
 * only DoConvert2Utc on, times are converted by zone alone; with no answer, fallback values
 * remain.
 */
using System;
using System.Globalization;
using System.Net;
using cyveNex.Entities;
using cyveNex.Helpers;
using cyveNex.Settings;
using Newtonsoft.Json;
using Xunit;

namespace ImporterTests
{
    public class ReferenceTests
    {
        // Answers as the reference service does: airport XXX is unknown, every other one lies one hour ahead
        // of UTC; convert2utc takes the offset from the zone name (Zone/Plus2 is two hours ahead).
        private static Tuple<int, string> Reference(HttpListenerRequest request, string body)
        {
            // AbsolutePath keeps percent-escapes, such as the %20 inside a date-time path segment,
            // so it is unescaped before parsing.
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            // The last path segment is the airport code, the supplier code, or the local date-time
            // to convert.
            var last = path.Substring(path.LastIndexOf('/') + 1);
            object answer;
            if (path.Contains("/decode/location/"))
            {
                // The local time comes in the date_time query value as yyyy-MM-dd HH:mm:ss;
                // DateTimeConverted is one hour earlier, so 2027-01-15 10:30 gives 09:30.
                var local = DateTime.ParseExact(request.QueryString["date_time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // The two anonymous types differ, so one branch is cast to object for the
                // conditional to compile.
                answer = last == "XXX" ? (object)new { Result = 0, Message = "Unknown" } : new
                {
                    Result = 1, Name = "Airport " + last, City = "City " + last, CountryCode = "GB", CountryName = "United Kingdom",
                    Latitude = 51.5, Longitude = -0.1, TimeZone = "Zone/Plus1", DateTimeConverted = local.AddHours(-1)
                };
            }
            else if (path.Contains("/decode/supplier/"))
            {
                answer = new { Result = 1, Name = "Airline " + last, Type = "AIR" };
            }
            else
            {
                var local = DateTime.ParseExact(last, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Substring(9) skips the nine characters of Zone/Plus, so Zone/Plus2 gives 2 and
                // 09:00 becomes 07:00.
                answer = new { Result = 1, UtcDateTime = local.AddHours(-int.Parse(request.QueryString["time_zone"].Substring(9), CultureInfo.InvariantCulture)) };
            }
            // Every path answers status 200; an unknown code shows only through Result 0 in the
            // JSON body.
            return Tuple.Create(200, JsonConvert.SerializeObject(answer));
        }

        /// <summary>
        /// DoConvert2Utc is set to the opposite of lookup, so each case drives one path;
        /// GetAwaiter().GetResult() blocks until the task completes and rethrows its exception
        /// unwrapped.
        /// </summary>
        private static Transaction Load(string referencePath, bool lookup, params Segment[] segments)
        {
            var dir = TestFiles.NewFolder();
            ApplicationConfiguration.LoadConfig(TestFiles.Settings(dir, options: "ReferenceAPIPath = " + referencePath), "");
            var transaction = new Transaction { DoLocationLookup = lookup, DoConvert2Utc = !lookup };
            var bookingFile = new BookingFile();
            bookingFile.Segments.AddRange(segments);
            transaction.BookingFiles.Add(bookingFile);
            new TransactionHelper().ProcessSegments(transaction).GetAwaiter().GetResult();
            return transaction;
        }

        private static Segment NewSegment(string type, string from, string to, string start, string end, string supplier = null, string zone = null)
        {
            // A null to leaves EndLocation null, as for a hotel; both locations get the same zone,
            // which may be null.
            return new Segment
            {
                SegmentType = type,
                StartLocation = new Location { LocationCode = from, TimeZone = zone },
                EndLocation = to == null ? null : new Location { LocationCode = to, TimeZone = zone },
                StartDateTimeLocal = DateTime.Parse(start, CultureInfo.InvariantCulture),
                EndDateTimeLocal = DateTime.Parse(end, CultureInfo.InvariantCulture),
                Supplier = new Supplier { SupplierCode = supplier }
            };
        }

        [Fact]
        public void LocationLookupDecodesSortsByUtcAndAlignsNonAirSegments()
        {
            using (var http = new TestHttp(Reference))
            {
                var back = NewSegment("AIR", "JFK", "LHR", "2027-01-18 20:00", "2027-01-19 08:00", "BA");
                var hotel = NewSegment("HTL", "XXX", null, "2027-01-15 00:00", "2027-01-18 10:00");
                var outbound = NewSegment("AIR", "LHR", "JFK", "2027-01-15 10:30", "2027-01-15 13:45", "BA");
                // The segments go in out of order: the return, the hotel, then the outbound
                // flight.
                var bookingFile = Load(http.Url + "v1.0/reference", true, back, hotel, outbound).BookingFiles[0];

                // They come back sorted by UTC start: hotel 15 Jan 00:00, outbound 09:30 (10:30
                // local minus one hour), return 18 Jan 19:00.
                Assert.Equal(new[] { hotel, outbound, back }, bookingFile.Segments);
                Assert.Equal("Airport LHR", outbound.StartLocation.LocationName);
                Assert.Equal("City JFK", outbound.EndLocation.City);
                Assert.Equal("Zone/Plus1", outbound.StartLocation.TimeZone);
                Assert.Equal(51.5, outbound.StartLocation.Lat);
                Assert.Equal(new DateTime(2027, 1, 15, 9, 30, 0), outbound.StartDateTimeUtc);
                Assert.Equal(new DateTime(2027, 1, 15, 12, 45, 0), outbound.EndDateTimeUtc);
                // Supplier name and type come from the supplier answer for BA.
                Assert.Equal("Airline BA", outbound.Supplier.SupplierName);
                Assert.Equal("AIR", outbound.Supplier.SupplierType);

                // XXX is unknown: the missing end location becomes the same object as the start,
                // the name falls back to the code, the zone to UTC, and the UTC start equals the
                // local 00:00.
                Assert.Same(hotel.StartLocation, hotel.EndLocation);
                Assert.Equal("XXX", hotel.StartLocation.LocationName);
                Assert.Equal("UTC", hotel.StartLocation.TimeZone);
                Assert.Equal(new DateTime(2027, 1, 15, 0, 0, 0), hotel.StartDateTimeUtc);
                // The hotel's local start then moves to 13:45, the outbound flight's local arrival
                // that day, while its UTC start stays 00:00.
                Assert.Equal(new DateTime(2027, 1, 15, 13, 45, 0), hotel.StartDateTimeLocal);

                // The first segment time is the earliest UTC start; the last is the return's UTC
                // end, 08:00 local on 19 Jan minus one hour.
                Assert.Equal(hotel.StartDateTimeUtc, bookingFile.FileData.Attrs.FirstSegmentDateTime);
                Assert.Equal(new DateTime(2027, 1, 19, 7, 0, 0), bookingFile.FileData.Attrs.LastSegmentDateTime);
                Assert.Equal(3, bookingFile.FileData.Attrs.NbrSegments);
            }
        }

        [Fact]
        public void Convert2UtcUsesTheTimeZoneOfEachLocation()
        {
            using (var http = new TestHttp(Reference))
            {
                // Zone/Plus2 on both locations: 09:00 and 13:20 local become 07:00 and 11:20 UTC.
                var train = NewSegment("RAIL", "KGX", "EDB", "2027-03-01 09:00", "2027-03-01 13:20", "GR", "Zone/Plus2");
                var noZone = NewSegment("RAIL", "EDB", "KGX", "2027-03-02 09:00", "2027-03-02 13:20", "GR");
                Load(http.Url + "ref", false, train, noZone);

                Assert.Equal(new DateTime(2027, 3, 1, 7, 0, 0), train.StartDateTimeUtc);
                Assert.Equal(new DateTime(2027, 3, 1, 11, 20, 0), train.EndDateTimeUtc);
                // Only conversion runs here, so names stay unset.
                Assert.Null(train.StartLocation.LocationName);
                Assert.Null(train.Supplier.SupplierName);
                // A segment with no zone keeps its local time as UTC.
                Assert.Equal(noZone.StartDateTimeLocal, noZone.StartDateTimeUtc);
            }
        }

        [Fact]
        public void UnreachableServiceLeavesTheFallbacks()
        {
            var air = NewSegment("AIR", "LHR", "CDG", "2027-01-15 10:30", "2027-01-15 12:45", "AF");
            Load("http://127.0.0.1:9/ref", true, air);

            // Name and city fall back to the code, the zone to UTC, coordinates to 0 and country
            // code to empty; the supplier name falls back to its code and the type to empty, and
            // UTC equals local.
            Assert.Equal("LHR", air.StartLocation.LocationName);
            Assert.Equal("LHR", air.StartLocation.City);
            Assert.Equal("UTC", air.EndLocation.TimeZone);
            Assert.Equal(0, air.EndLocation.Lat);
            Assert.Equal(string.Empty, air.EndLocation.CountryCode);
            Assert.Equal("AF", air.Supplier.SupplierName);
            Assert.Equal(string.Empty, air.Supplier.SupplierType);
            Assert.Equal(air.StartDateTimeLocal, air.StartDateTimeUtc);
        }
    }
}
