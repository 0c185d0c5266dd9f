/*
 * Exercises the Amadeus import end to end: each case writes a text file through the TestFiles
 * helpers into a fresh folder, imports it under source code 1A and asserts on the resulting
 * Transaction, its booking file, passengers and segments. Import wraps body lines in a file of the
 * IM kind, which the first case shows yields an itinerary, and Settings builds a settings file
 * with an [export] and an [amadeus] section. Cases cover every segment kind, void and ticketing
 * headers, export triggers, date rollover, airline and client-code rules, filters and overrides,
 * and hotel masks.
 */
using System;
using System.IO;
using System.Linq;
using cyveNex.Entities;
using Xunit;

namespace ImporterTests
{
    public class AmadeusTests
    {
        /// <summary>
        /// A new folder per call keeps each case's air.txt apart. The third argument, IM, is the
        /// code the first case shows produces an itinerary; other codes are tried in
        /// VoidAndTicketingFilesKeepOnlyTheHeader.
        /// </summary>
        private static Transaction Import(string settings, params string[] body)
        {
            var dir = TestFiles.NewFolder();
            return TestFiles.Import(settings, "1A", TestFiles.Amadeus(dir, "air.txt", "IM", body));
        }

        /// <summary>
        /// The [export] section always sets ExportTag to EXPORT-ME, so a case only adds that line
        /// to the body to set HasExportTag; options go to TestFiles.Settings unchanged, and the
        /// amadeus text follows the [amadeus] header as written, one key per line.
        /// </summary>
        private static string Settings(string amadeus, string options = "")
        {
            return TestFiles.Settings(TestFiles.NewFolder(), options: options, sections: "[export]\nExportTag = EXPORT-ME\n[amadeus]\n" + amadeus);
        }

        /// <summary>
        /// Builds an HHL line in the positional layout: fields joined by ';', all empty except the
        /// ones the importer reads by index.
        /// </summary>
        private static string HhlLine()
        {
            // 93 empty strings give 92 separators; the filled indexes (0 to 3 for the header, 41
            // to 45 and 47 to 48 for name, address and place, 92 for the passenger) must stay put,
            // since moving one shifts its value into another field.
            var tokens = Enumerable.Repeat(string.Empty, 93).ToArray();
            tokens[0] = "U-006X";
            tokens[1] = "007HHL HI HK02 NYC 16JAN";
            tokens[2] = "18JAN";
            tokens[3] = "NYC";
            tokens[41] = "HOLIDAY INN";
            tokens[42] = "440 W 57TH ST";
            tokens[43] = "MIDTOWN";
            tokens[44] = "NEW YORK";
            tokens[45] = "NY";
            tokens[47] = "US";
            tokens[48] = "10019";
            // P1 in the last field gives the segment PaxRef 1.
            tokens[92] = "P1";
            return string.Join(";", tokens);
        }

        /// <summary>
        /// A plain cast: a segment whose data is not an AirSegment throws InvalidCastException
        /// instead of giving null.
        /// </summary>
        private static AirSegment Air(Segment segment) => (AirSegment)segment.SegmentData;

        [Fact]
        public void ImportsAnAirFileWithEverySegmentKind()
        {
            // One file with every segment kind: two air lines plus an X- line, a CCR, a CAR, an
            // HTL and the positional HHL, followed by an AIT client line and ECD remarks.
            var transaction = Import(TestFiles.Shipped,
                TestFiles.AirLine,
                "X-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;AA    6135 Y Y 15JAN1030 1345 15JAN;HK01",
                "U-002X;003OJFK;NEW YORK JFK;LHR;LONDON LHR;BA    0178 J J 20JAN1830 0630 21JAN;HK01;D ;0;777",
                "U-003X;004CCR ZI HK01 JFK 15JAN 18JAN ECMR/BS-00000000/CF-12345678COUNT;;;;;S2;P1",
                "U-004X;005CAR ZE HK02 JFK 15JAN 16JAN ICAR/CF-CAR42;;;;;P1",
                "U-005X;006HTL;HK01 15JAN;18JAN;NYC;;HILTON MIDTOWN/1335 AVENUE OF THE AMERICAS/NEW YORK/CF-987654;P1",
                HhlLine(),
                "AITANCLIENT01",
                "RM*CYVENEX/ECD/MOBILE/447700900999;P1",
                "RM*CYVENEX/ECD/CONTACT/JANE SMITH;P1",
                "RM*CYVENEX/ECD/PHONE/442079460000;P1",
                "RM*OTHER/ECD/PHONE/999;P1");

            Assert.Equal(FileType.Itinerary, transaction.FileType);
            Assert.Empty(transaction.ParseWarnings);
            // FileReference is the source code 1A followed by the locator ABC123, and the agency
            // office id carries the same 1A- prefix.
            var bf = Assert.Single(transaction.BookingFiles);
            Assert.Equal("ABC123", bf.FileData.Locator);
            Assert.Equal("1AABC123", bf.FileData.FileReference);
            Assert.Equal("1A-LONU12345", bf.FileData.AgencyOfficeId);
            Assert.Equal("207", bf.FileData.Attrs.SchemaVersion);
            Assert.Equal("00000001", bf.FileData.Version);
            // The header dates fall in December 2026, so the January segment dates below resolve
            // to 2027.
            Assert.Equal(new DateTime(2026, 12, 1), bf.FileData.Attrs.CreateDate);
            Assert.Equal(new DateTime(2026, 12, 5), bf.FileData.Attrs.ChangeDate);
            Assert.Equal(new DateTime(2026, 12, 10), bf.FileData.Attrs.FileDate);
            Assert.Equal("CLIENT01", bf.FileData.ClientCode);

            var pax = Assert.Single(bf.Passengers);
            Assert.Equal("1", pax.PaxRef);
            Assert.Equal("SMITH", pax.LastName);
            Assert.Equal("JOHN MR", pax.FirstName);
            Assert.Equal(new[] { "JOHN@EXAMPLE.COM" }, pax.PaxData.EmailAddress);
            // MobilePhone keeps the passenger's own number and appends the one from the CYVENEX
            // ECD MOBILE remark; the RM*OTHER remark of the same shape is ignored, so ECDPhone
            // keeps 442079460000.
            Assert.Equal(new[] { "447700900123", "447700900999" }, pax.PaxData.MobilePhone);
            Assert.Equal("JANE SMITH", pax.PaxData.ECDContact);
            Assert.Equal("442079460000", pax.PaxData.ECDPhone);

            // Segments stay in file order and the X- line adds none: it shares segment number 002
            // with the first air line and only fills that segment's CodeShare and CodeShareNbr.
            Assert.Equal(new[] { "AIR", "AIR", "CAR", "CAR", "HTL", "HTL" }, bf.Segments.Select(s => s.SegmentType));
            var outbound = bf.Segments[0];
            Assert.Equal(1, outbound.SegmentId);
            Assert.Equal(2, outbound.SegmentNbr);
            Assert.Equal("LHR", outbound.StartLocation.LocationCode);
            Assert.Equal("JFK", outbound.EndLocation.LocationCode);
            Assert.Equal("BA", outbound.Supplier.SupplierCode);
            Assert.Equal("HK", outbound.Status);
            // FlightNbr drops leading zeros (175), while CodeShareNbr keeps 6135 as written.
            Assert.Equal("175", Air(outbound).FlightNbr);
            Assert.Equal("Y", Air(outbound).ClassOfService);
            // CodeShare is trimmed because the X- line pads AA with spaces; a segment without an
            // X- line gets an empty string, not null.
            Assert.Equal("AA", Air(outbound).CodeShare.Trim());
            Assert.Equal("6135", Air(outbound).CodeShareNbr);
            Assert.Equal(new DateTime(2027, 1, 15, 10, 30, 0), outbound.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 15, 13, 45, 0), outbound.EndDateTimeLocal);
            // The return lands on 21JAN, a day after its 20JAN departure, and keeps that later
            // date for its end.
            Assert.Equal(new DateTime(2027, 1, 21, 6, 30, 0), bf.Segments[1].EndDateTimeLocal);
            Assert.Equal(string.Empty, Air(bf.Segments[1]).CodeShare);

            var ccr = bf.Segments[2];
            var ccrData = (CarSegment)ccr.SegmentData;
            // The CCR line gives segment 004, supplier ZI, status HK from HK01, start location JFK
            // and passenger 1 from P1.
            Assert.Equal(new object[] { 4, "ZI", "HK", "JFK", "1" }, new object[] { ccr.SegmentNbr, ccr.Supplier.SupplierCode, ccr.Status, ccr.StartLocation.LocationCode, ccr.PaxRef });
            Assert.Equal(new DateTime(2027, 1, 15), ccr.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 18), ccr.EndDateTimeLocal);
            // From ECMR/BS-00000000/CF-12345678COUNT the car type is the text before the first
            // slash and the confirmation is everything after CF-.
            Assert.Equal("ECMR", ccrData.CarType);
            Assert.Equal("12345678COUNT", ccrData.ConfirmNbr);
            // The CAR line's HK02 gives two cars, and CF-CAR42 gives the confirmation CAR42.
            Assert.Equal(2, ((CarSegment)bf.Segments[3].SegmentData).NbrCars);
            Assert.Equal("CAR42", ((CarSegment)bf.Segments[3].SegmentData).ConfirmNbr);

            var htl = (HotelSegment)bf.Segments[4].SegmentData;
            Assert.Equal("HILTON MIDTOWN", htl.HotelName);
            // The HTL text splits on slashes into the hotel name and then the parts before CF- as
            // address lines; check-out 18JAN gives a date with no time.
            Assert.Equal(new[] { "1335 AVENUE OF THE AMERICAS", "NEW YORK" }, htl.Address);
            Assert.Equal("NYC", bf.Segments[4].StartLocation.LocationCode);
            Assert.Equal(new DateTime(2027, 1, 18), bf.Segments[4].EndDateTimeLocal);
            var hhl = bf.Segments[5];
            var hhlData = (HotelSegment)hhl.SegmentData;
            Assert.Equal(new object[] { 7, "HI", "HK", 2, "1" }, new object[] { hhl.SegmentNbr, hhl.Supplier.SupplierCode, hhl.Status, hhlData.NbrRooms, hhl.PaxRef });
            // The positional HHL gets 15:00 on check-in and 10:00 on check-out, unlike the HTL
            // dates above, which carry no time.
            Assert.Equal(new DateTime(2027, 1, 16, 15, 0, 0), hhl.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 18, 10, 0, 0), hhl.EndDateTimeLocal);
            Assert.Equal(new[] { "HOLIDAY INN", "440 W 57TH ST", "MIDTOWN", "NEW YORK", "NY", "US", "10019" },
                new[] { hhlData.HotelName, hhlData.Address[0], hhlData.Address[1], hhlData.City, hhlData.Region, hhlData.Country, hhlData.PostCode });
        }

        [Fact]
        public void VoidAndTicketingFilesKeepOnlyTheHeader()
        {
            // Each header kind is imported from its own file in one folder; bt.txt stays on disk
            // for the last step.
            var dir = TestFiles.NewFolder();
            // A void file gets the Void type and keeps none of the segment lines that follow its
            // header.
            var voided = TestFiles.Import(TestFiles.Shipped, "1A", TestFiles.AmadeusVoid(dir, "void.txt", TestFiles.AirLine));
            Assert.Equal(FileType.Void, voided.FileType);
            Assert.Empty(voided.BookingFiles[0].Segments);

            // The 7A code gives an air file flagged AirTicketHistory: the locator is read, but no
            // segments or passengers are.
            var ticket = TestFiles.Import(TestFiles.Shipped, "1A", TestFiles.Amadeus(dir, "ticket.txt", "7A", TestFiles.AirLine));
            Assert.Equal(FileType.Air, ticket.FileType);
            Assert.True(ticket.BookingFiles[0].AirTicketHistory);
            Assert.Equal("ABC123", ticket.BookingFiles[0].FileData.Locator);
            Assert.Empty(ticket.BookingFiles[0].Segments);
            Assert.Empty(ticket.BookingFiles[0].Passengers);

            // BT keeps the single air segment, unlike the two kinds above.
            var bt = TestFiles.Import(TestFiles.Shipped, "1A", TestFiles.Amadeus(dir, "bt.txt", "BT", TestFiles.AirLine));
            Assert.Single(bt.BookingFiles[0].Segments);

            // Rewrites the first two lines of a normal file into a different header whose second
            // line ends in VOID, which must still be read as a void file.
            var path = TestFiles.Amadeus(dir, "void18.txt", "IM", TestFiles.AirLine);
            var lines = File.ReadAllLines(path);
            lines[0] = "AIR-BLK207";
            lines[1] = "AMD 0100000001VOID";
            File.WriteAllLines(path, lines);
            // One importer instance reads bt.txt first and then the rewritten file, so the void
            // result is checked right after an import on the same instance that kept a segment.
            var importer = new cyveNex.FileImporter().Instance;
            importer.ImportFile(new FileInfo(Path.Combine(dir, "bt.txt")));
            var voided18 = importer.ImportFile(new FileInfo(path));
            Assert.Equal(FileType.Void, voided18.FileType);
            Assert.Empty(voided18.BookingFiles[0].Segments);
        }

        [Fact]
        public void ExportCommandAndExportTag()
        {
            // ExportCommands lists TTP and TKT; the B-RT/TKT line contains TKT, so ExportCommand
            // is set, and the EXPORT-ME line matches the configured ExportTag.
            var transaction = Import(Settings("ExportCommands = TTP,TKT"), "B-RT/TKT", "EXPORT-ME");
            Assert.True(transaction.ExportCommand);
            Assert.True(transaction.HasExportTag);

            // The same B- line without ExportCommands, and no EXPORT-ME line even though the tag
            // is still configured: both flags stay false.
            var plain = Import(Settings(string.Empty), "B-RT/TKT");
            Assert.False(plain.ExportCommand);
            Assert.False(plain.HasExportTag);
        }

        [Fact]
        public void OpenFlightsFlownLeapDaysAndCodeshares()
        {
            // The D- line sets the header dates to 1, 5 and 10 March 2027, against which each
            // day-month below is placed in a year.
            var bf = Import(TestFiles.Shipped,
                "D-270301;270305;270310",
                "H-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    OPEN Y;20MAR;HK01",
                "X-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;AA    OPEN Y",
                "H-002;003OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    0175 Y Y 29FEB1030 1345 29FEB;HK01",
                "H-003;004OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    0175 Y Y 01MAR1030 1345 01MAR;HK01;;;;;;;;;;;;;;;FLWN",
                "H-004;005OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    0175 Y Y 02MAR1030 1345 02MAR;HK01").BookingFiles[0];

            // An OPEN flight has no times: its date comes from the 20MAR field, start and end are
            // equal, and OPEN is used as both flight numbers.
            var open = bf.Segments[0];
            Assert.Equal("OPEN", Air(open).FlightNbr);
            Assert.Equal("OPEN", Air(open).CodeShareNbr);
            Assert.Equal(new DateTime(2027, 3, 20), open.StartDateTimeLocal);
            Assert.Equal(open.StartDateTimeLocal, open.EndDateTimeLocal);
            // 29FEB does not exist in 2027 and lands in 2028. The flown 01MAR (FLWN at the line
            // end) stays in 2027, while the unflown 02MAR, before the March header dates, moves to
            // 2028.
            Assert.Equal(new DateTime(2028, 2, 29, 10, 30, 0), bf.Segments[1].StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 3, 1, 10, 30, 0), bf.Segments[2].StartDateTimeLocal);
            Assert.Equal(new DateTime(2028, 3, 2, 10, 30, 0), bf.Segments[3].StartDateTimeLocal);

            // With 2028 header dates, 29FEB stays in 2028 and keeps its 13:45 arrival.
            var leap = Import(TestFiles.Shipped, "D-280201;280229;280301", "H-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;BA    0175 Y Y 29FEB1030 1345 29FEB;HK01").BookingFiles[0];
            Assert.Equal(new DateTime(2028, 2, 29, 13, 45, 0), leap.Segments[0].EndDateTimeLocal);
        }

        [Fact]
        public void JetAirlineRules()
        {
            // Four air lines probe carrier rewriting; segment numbers 002 to 005 keep them apart.
            var bf = Import(TestFiles.Shipped,
                "H-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;YO    2108 Y Y 15JAN1030 1345 15JAN;HK01",
                "H-002;003OLHR;LONDON LHR;JFK;NEW YORK JFK;H1    0108 Y Y 15JAN1030 1345 15JAN;HK01",
                "H-003;004OLHR;LONDON LHR;JFK;NEW YORK JFK;YW    5753 Y Y 15JAN1030 1345 15JAN;HK01",
                "H-004;005OLHR;LONDON LHR;JFK;NEW YORK JFK;YO    0100 Y Y 15JAN1030 1345 15JAN;HK01").BookingFiles[0];

            // YO 2108, H1 0108 and YW 5753 all get supplier JETA with the IATA codes shown next,
            // but YO 0100 keeps YO and no IATA code, so the outcome depends on the flight number
            // as well as the carrier.
            Assert.Equal(new[] { "JETA", "JETA", "JETA", "YO" }, bf.Segments.Select(s => s.Supplier.SupplierCode));
            Assert.Equal(new[] { "YO", "ZT", "YW", null }, bf.Segments.Select(s => Air(s).IataAirlineCode));
            // H1's 0108 is reported as flight 2108.
            Assert.Equal("2108", Air(bf.Segments[1]).FlightNbr);
        }

        [Fact]
        public void ClientCodeFromAitRemarkOrMask()
        {
            // The AIT line alone gives CLIENT01, as in the first case; an RM*CLIENTCODE remark
            // after it replaces that with ACME.
            Assert.Equal("ACME", Import(TestFiles.Shipped, "AITANCLIENT01", "RM*CLIENTCODE/ACME").BookingFiles[0].FileData.ClientCode);
            // ClientCodeMask is a regex whose client_code group, here matching the remark
            // RM*ACCT-BETA, also overrides the AIT value.
            var masked = Import(Settings(@"ClientCodeMask = ^RM\*ACCT-(?<client_code>\w+)"), "AITANCLIENT01", "RM*ACCT-BETA");
            Assert.Equal("BETA", masked.BookingFiles[0].FileData.ClientCode);
        }

        [Fact]
        public void EmailBlacklistAndAirlineOverride()
        {
            var dir = TestFiles.NewFolder();
            var lookup = Path.Combine(dir, "airlines.csv");
            // The lookup file maps XQ to SXS, one comma-separated pair per line.
            File.WriteAllText(lookup, "XQ,SXS\n");
            var options = "EmailAddressImportBlacklist = JOHN@EXAMPLE.COM\nAirlineOverrideRegex = ^RM\\*AIRLINE/(?<airline_code>\\w+)";
            var zzLine = "H-001;002OLHR;LONDON LHR;JFK;NEW YORK JFK;ZZ    0175 Y Y 15JAN1030 1345 15JAN;HK01";

            // The shared air line is renumbered to 003, so its number differs from the ZZ line's
            // 002.
            var plain = Import(Settings(string.Empty, options), zzLine, TestFiles.AirLine.Replace("002O", "003O"), "RM*AIRLINE/XQ").BookingFiles[0];
            Assert.Empty(plain.Passengers[0].PaxData.EmailAddress);
            // Only the ZZ segment takes the remark's XQ; the BA segment keeps BA.
            Assert.Equal(new[] { "XQ", "BA" }, plain.Segments.Select(s => s.Supplier.SupplierCode));

            // With AirlineOverrideLookupFile set, the remark's XQ is mapped through the file to
            // SXS.
            var mapped = Import(Settings(string.Empty, options + "\nAirlineOverrideLookupFile = " + lookup), zzLine, "RM*AIRLINE/XQ").BookingFiles[0];
            Assert.Equal("SXS", mapped.Segments[0].Supplier.SupplierCode);
        }

        [Fact]
        public void HotelMasksReplaceTheLegacyPositions()
        {
            // HTLMask and HHLMask are quoted values in the [amadeus] section; their named groups
            // fill the segment instead of fixed positions, so the HHL line here can be compact
            // rather than 93 fields.
            var bf = Import(Settings(
                    @"HTLMask = ""^U-\d{3}X;(?<seg_nbr>\d{3})HTL;(?<status>\w{2})(?<nbr_rooms>\d{2}) (?<check_in>\w{5});(?<check_out>\w{5});(?<city_code>\w{3});;(?<hotel_name>[^/]*)/(?<address_1>[^/]*)/.*CF-(?<confirm_nbr>\w+);P(?<pax_nbr>\d+)""" + "\n" +
                    @"HHLMask = ""^U-\d{3}X;(?<seg_nbr>\d{3})HHL (?<chain_code>\w{2}) (?<status>\w{2})(?<nbr_rooms>\d{2}) (?<city_code>\w{3}) (?<check_in>\w{5});(?<check_out>\w{5});(?<hotel_name>[^;]*);(?<address_1>[^;]*);(?<address_2>[^;]*);(?<city>[^;]*);(?<region>[^;]*);(?<country>[^;]*);(?<postcode>[^;]*)"""),
                "U-005X;006HTL;HK01 15JAN;18JAN;NYC;;HILTON MIDTOWN/1335 AVENUE OF THE AMERICAS/NEW YORK/CF-987654;P1",
                "U-006X;007HHL HI HK02 NYC 16JAN;18JAN;HOLIDAY INN;440 W 57TH ST;MIDTOWN;NEW YORK;NY;US;10019;P1").BookingFiles[0];

            var htl = (HotelSegment)bf.Segments[0].SegmentData;
            Assert.Equal(new[] { "HILTON MIDTOWN", "1335 AVENUE OF THE AMERICAS", "987654" }, new[] { htl.HotelName, htl.Address[0], htl.ConfirmationNbr });
            // The HTL mask's pax_nbr group, 1 here, gives PaxRef 1.
            Assert.Equal("1", bf.Segments[0].PaxRef);
            var hhl = (HotelSegment)bf.Segments[1].SegmentData;
            Assert.Equal(new[] { "HOLIDAY INN", "MIDTOWN", "NEW YORK", "US", "10019" }, new[] { hhl.HotelName, hhl.Address[1], hhl.City, hhl.Country, hhl.PostCode });
            // The masked HHL check-out 18JAN gives midnight, not the 10:00 the positional HHL gets
            // in the first case.
            Assert.Equal(new DateTime(2027, 1, 18), bf.Segments[1].EndDateTimeLocal);
        }
    }
}
