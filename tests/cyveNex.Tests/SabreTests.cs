/*
 * Checks the 1S importer against files built in memory. Header, Pax and Air assemble fixed-width
 * records, and Import writes them to a fresh temporary folder and runs the importer that the
 * shipped settings choose for GDS "1S". The tests then inspect the returned Transaction: its
 * single booking file, its passengers, its segments in file order and its ParseWarnings. The last
 * test loads its own settings and keeps one importer instance across two files, so it also checks
 * that nothing from the first file carries into the second.
 */
using System;
using System.IO;
using System.Linq;
using cyveNex.Entities;
using cyveNex.Settings;
using Xunit;

namespace ImporterTests
{
    public class SabreTests
    {
        /// <summary>
        /// Builds the file header record. With the default transType of "1", the importer yields
        /// the values the first test asserts: file date 10 Dec 10:15, locator ABCDEF, office A1B2
        /// and create date 1 Dec 09:30. With "7" it yields no booking file.
        /// </summary>
        private static string Header(string transType = "1")
        {
            return "AA10DEC1015M0" + transType + "200010001234" + new string(' ', 17) + "1234567890" + "ABCDEF  " + new string(' ', 26) +
                "A1B2 " + new string(' ', 24) + "01DEC 0930";
        }

        /// <summary>
        /// The name is padded to 64 characters so the record keeps its fixed width, and the five
        /// trailing newlines leave blank lines after it once Import joins the records with another
        /// newline.
        /// </summary>
        private static string Pax(string nbr, string name)
        {
            return "M1" + nbr + name.PadRight(64) + "\n\n\n\n\n";
        }

        /// <summary>
        /// Builds an air segment record. The departure and arrival codes are each followed by 17
        /// spaces and the times are padded to five characters. dateInd is the one-character arrival
        /// indicator that DateIndicatorsVariableCarDataAndBadLines varies: "1" puts arrival a day
        /// later and "4" a day earlier.
        /// </summary>
        private static string Air(string seg, string from, string to, string date, string start, string end, string dateInd)
        {
            return "M3" + seg + "1 1HK" + date + "LHR " + from + new string(' ', 17) + to + new string(' ', 17) + "BA" + "0175 " + "Y " +
                start.PadRight(5) + end.PadRight(5) + "07H15M  " + "M   " + " " + dateInd + "0" + new string(' ', 18) + "  " + new string(' ', 123) + "2027";
        }

        /// <summary>
        /// Each call gets its own folder from TestFiles.NewFolder, so imports never see each
        /// other's files; the extra newline also ends the last record.
        /// </summary>
        private static Transaction Import(params string[] lines)
        {
            var dir = TestFiles.NewFolder();
            var file = Path.Combine(dir, "dit.mir");
            File.WriteAllText(file, string.Join("\n", lines) + "\n");
            return TestFiles.Import(TestFiles.Shipped, "1S", file);
        }

        [Fact]
        public void ImportsADitFileWithEverySegmentKind()
        {
            // One file holds every segment kind: a full air record, a hotel in the HHL form with
            // name, property, confirmation and an address split at '@', a shorter HTL form, a car
            // and a passive OTH line. The MF record carries an email address.
            var transaction = Import(Header(),
                Pax("01", "SMITH/JOHN MR"),
                Pax("02", "SMITH/JANE MRS"),
                Air("01", "LHR", "JFK", "15JAN", "1030", "1345", "0"),
                "M3023 1HK15JANHHLHI 01 NYC OUT18JAN/HOLIDAY INN MIDTOWN/NYC123/CF987654/@440 W 57TH ST@NEW YORK NY 10019",
                "M3033 1GK28DECHTLZZ 01 NYC OUT03JAN/THE LOFT//CF/",
                "M304A 1HK15JANCARZE 01 JFK 18JAN ECAR",
                "M3058 1GK20JANOTHAA 0100 JFKLAX 1800 2130",
                "MF01 #JOHN.SMITH@EXAMPLE.COM");

            Assert.Empty(transaction.ParseWarnings);
            var bf = Assert.Single(transaction.BookingFiles);
            Assert.Equal("1S", bf.FileData.GDS);
            Assert.Equal("ABCDEF", bf.FileData.Locator);
            Assert.Equal("1S-ABCDEF", bf.FileData.FileReference);
            Assert.Equal("1S-A1B2", bf.FileData.AgencyOfficeId);
            Assert.Equal("20", bf.FileData.Attrs.SchemaVersion);
            Assert.Equal("11234", bf.FileData.ClientCode);
            // The year is taken from the parsed FileDate, so the test fixes only day, month and
            // time from the header.
            Assert.Equal(new DateTime(bf.FileData.Attrs.FileDate.Year, 12, 10, 10, 15, 0), bf.FileData.Attrs.FileDate);
            Assert.Equal(new DateTime(bf.FileData.Attrs.FileDate.Year, 12, 1, 9, 30, 0), bf.FileData.Attrs.CreateDate);
            // Leading zeros are trimmed so that either "01" or "1" as PaxRef passes.
            Assert.Equal(new[] { "1", "2" }, bf.Passengers.Select(p => p.PaxRef.TrimStart('0')));
            Assert.Equal(new[] { "JANE MRS" }, bf.Passengers.Skip(1).Select(p => p.FirstName));
            // The single MF email record is expected on every passenger, not only on the first.
            Assert.All(bf.Passengers, p => Assert.Equal(new[] { "JOHN.SMITH@EXAMPLE.COM" }, p.PaxData.EmailAddress));

            // The passive OTH record comes back typed AIR, so five segments show only four kinds.
            Assert.Equal(new[] { "AIR", "HTL", "HTL", "CAR", "AIR" }, bf.Segments.Select(s => s.SegmentType));
            var air = bf.Segments[0];
            Assert.Equal(new object[] { 1, "LHR", "JFK", "BA", "HK" }, new object[] { air.SegmentNbr, air.StartLocation.LocationCode, air.EndLocation.LocationCode, air.Supplier.SupplierCode, air.Status });
            Assert.Equal("0175", ((AirSegment)air.SegmentData).FlightNbr);
            Assert.Equal(new DateTime(2027, 1, 15, 10, 30, 0), air.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 15, 13, 45, 0), air.EndDateTimeLocal);

            // The hotel records carry no year. With a December file date, 15JAN and 18JAN land in
            // the following year and 28DEC in the file date's own year. Check-in 15:00 and
            // check-out 10:00 are not on the lines but are what the importer fills in.
            var next = bf.FileData.Attrs.FileDate.Year + 1;
            Assert.Equal(new DateTime(next, 1, 15, 15, 0, 0), bf.Segments[1].StartDateTimeLocal);
            Assert.Equal(new DateTime(next, 1, 18, 10, 0, 0), bf.Segments[1].EndDateTimeLocal);
            Assert.Equal(new DateTime(next - 1, 12, 28, 15, 0, 0), bf.Segments[2].StartDateTimeLocal);
            Assert.Equal(new DateTime(next, 1, 3, 10, 0, 0), bf.Segments[2].EndDateTimeLocal);
            var hotel = (HotelSegment)bf.Segments[1].SegmentData;
            // The confirmation field CF987654 yields 987654, and the supplier HI and location NYC
            // come from the chain and city fields of the record.
            Assert.Equal(new[] { "HOLIDAY INN MIDTOWN", "NYC123", "987654", "HI", "NYC" },
                new[] { hotel.HotelName, hotel.PropertyCode, hotel.ConfirmationNbr, bf.Segments[1].Supplier.SupplierCode, bf.Segments[1].StartLocation.LocationCode });
            Assert.Equal(new[] { "440 W 57TH ST", "NEW YORK NY 10019" }, hotel.Address);
            Assert.Equal(1, hotel.NbrRooms);
            Assert.Equal("THE LOFT", ((HotelSegment)bf.Segments[2].SegmentData).HotelName);
            Assert.Equal("GK", bf.Segments[2].Status);

            var car = bf.Segments[3];
            Assert.Equal(new object[] { 4, "HK", "ZE", "ECAR", "JFK", "JFK" }, new object[] { car.SegmentNbr, car.Status, ((CarSegment)car.SegmentData).CarCode, ((CarSegment)car.SegmentData).CarType, car.StartLocation.LocationCode, car.EndLocation.LocationCode });
            // The car record has no times, so pick-up and return fall at midnight.
            Assert.Equal(new DateTime(2027, 1, 15), car.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 18), car.EndDateTimeLocal);

            var passive = bf.Segments[4];
            // The flight number 0100 on the passive line comes back as 100, unlike the air
            // record's 0175, which keeps its zero.
            Assert.Equal(new object[] { 5, "AA", "100", "JFK", "LAX", "GK" }, new object[] { passive.SegmentNbr, passive.Supplier.SupplierCode, ((AirSegment)passive.SegmentData).FlightNbr, passive.StartLocation.LocationCode, passive.EndLocation.LocationCode, passive.Status });
            Assert.Equal(new DateTime(next, 1, 20, 18, 0, 0), passive.StartDateTimeLocal);
            Assert.Equal(new DateTime(next, 1, 20, 21, 30, 0), passive.EndDateTimeLocal);
        }

        [Fact]
        public void HeaderThatIsNotDitGivesNoBookingFile()
        {
            // Both a header with transType "7" and a first line that is no header at all yield an
            // empty BookingFiles list.
            Assert.Empty(Import(Header("7"), Pax("01", "SMITH/JOHN MR")).BookingFiles);
            Assert.Empty(Import("NOT A DIT FILE", Pax("01", "SMITH/JOHN MR")).BookingFiles);
        }

        [Fact]
        public void DateIndicatorsVariableCarDataAndBadLines()
        {
            // Pax "MADONNA" has no slash and still gives the last name MADONNA once trimmed.
            var transaction = Import(Header(), Pax("01", "SMITH/JOHN MR"), Pax("02", "MADONNA"),
                Air("01", "LHR", "SIN", "15JAN", "2130", "1745", "1"),
                Air("02", "SIN", "LHR", "20JAN", "0130", "2300", "4"),
                "M3038 1GK20JANOTHAA 0100 JFKLAX 2200 0130+1",
                "M304A 1HK10DECCARZE 01 JFK 14DEC ECAR /ARR-1700/RET-0900/CF-ABC123/DO-LGA",
                "M3051 1HK15JANLHR JFK");

            var bf = transaction.BookingFiles[0];
            Assert.Equal(new[] { "SMITH", "MADONNA" }, bf.Passengers.Select(p => p.LastName.Trim()));
            Assert.Equal(new DateTime(2027, 1, 16, 17, 45, 0), bf.Segments[0].EndDateTimeLocal);
            // The return flight leaves 20JAN at 01:30 with indicator "4" and arrives on 19JAN at
            // 23:00, the day before.
            Assert.Equal(new DateTime(2027, 1, 19, 23, 0, 0), bf.Segments[1].EndDateTimeLocal);
            // The "+1" after the passive arrival time puts arrival at 01:30 on the day after
            // departure.
            Assert.Equal(bf.Segments[2].StartDateTimeLocal.Date.AddDays(1).AddHours(1.5), bf.Segments[2].EndDateTimeLocal);
            var car = bf.Segments[3];
            // The /ARR- and /RET- fields of the car record set its times to 17:00 and 09:00; CF-
            // gives its confirmation number and DO- its drop-off location LGA.
            Assert.Equal(new DateTime(bf.FileData.Attrs.FileDate.Year, 12, 10, 17, 0, 0), car.StartDateTimeLocal);
            Assert.Equal(new DateTime(bf.FileData.Attrs.FileDate.Year, 12, 14, 9, 0, 0), car.EndDateTimeLocal);
            Assert.Equal("ABC123", ((CarSegment)car.SegmentData).ConfirmNbr);
            Assert.Equal("JFK", car.StartLocation.LocationCode);
            Assert.Equal("LGA", car.EndLocation.LocationCode);
            // The truncated last M3 record yields no segment. Instead of failing the import, it
            // leaves a warning starting with "Error parsing M03-AIR Section".
            Assert.Equal(4, bf.Segments.Count);
            Assert.Contains(transaction.ParseWarnings, w => w.StartsWith("Error parsing M03-AIR Section", StringComparison.Ordinal));
        }

        [Fact]
        public void EachPassiveAirMaskIsTriedOnceAndAnImporterReadsEachFileAfresh()
        {
            // The shipped settings are loaded first so that a new SabreSettings reads the real
            // first passive air mask.
            ApplicationConfiguration.LoadConfig(TestFiles.Shipped, "1S");
            var mask = new SabreSettings().PASAIRMask[0];
            var dir = TestFiles.NewFolder();
            // The quoted value spans three lines, which become three masks: one that cannot match,
            // then the real mask twice.
            ApplicationConfiguration.LoadConfig(TestFiles.Settings(dir, "1S", sections: "[sabre]\nPASAIRMask = \"^M3NOMATCH\n" + mask + "\n" + mask + "\"\n"), "1S");
            var importer = new cyveNex.FileImporter().Instance;
            var first = Path.Combine(dir, "first.mir");
            var second = Path.Combine(dir, "second.mir");
            File.WriteAllText(first, Header() + "\n" + Pax("01", "SMITH/JOHN MR") + "\nM3018 1GK20JANOTHAA 0100 JFKLAX 1800 2130\n");
            File.WriteAllText(second, Header().Replace("ABCDEF", "GHIJKL") + "\n" + Pax("01", "JONES/ANN MS") + "\n");

            // Assert.Single shows that the doubled mask still yields one segment for the one
            // passive line.
            Assert.Equal("AA", Assert.Single(importer.ImportFile(new FileInfo(first)).BookingFiles[0].Segments).Supplier.SupplierCode);
            // The same importer reads a second file with another locator and passenger, and only
            // the second file's own values may appear.
            var bf = importer.ImportFile(new FileInfo(second)).BookingFiles[0];
            Assert.Equal("GHIJKL", bf.FileData.Locator);
            Assert.Equal("JONES", Assert.Single(bf.Passengers).LastName);
        }
    }
}
