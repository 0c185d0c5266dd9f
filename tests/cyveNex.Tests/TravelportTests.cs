/*
 * Checks the booking importer for the 1G source by assembling GIDS XML from string helpers,
 * writing it to a fresh folder and importing it with chosen settings. Booking wraps fixed header
 * data and three name items around passenger, segment and remark fragments supplied by each test.
 * Import makes the folder the process's current directory, so a file written there, like the
 * custom fields map in ImportsABookingFile, is seen by the import. Settings come either from
 * TestFiles.Shipped or from TestFiles.Settings with extra options and sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using cyveNex.Entities;
using cyveNex.Travelport;
using Xunit;

namespace ImporterTests
{
    public class TravelportTests
    {
        private static string Remark(int keyword, string text)
        {
            return "<ItineraryInvoiceRemark><Keyword>" + keyword + "</Keyword><FreeText>" + text + "</FreeText></ItineraryInvoiceRemark>";
        }

        /// <summary>
        /// The name item with NameType G is not imported as a passenger: only SMITH and JONES
        /// appear, with PaxRef "1" and "2" taken from AbsoluteNameElementID 01 and 02. CustomerNbr
        /// "CUST 0042" is used only by the XPath client code rule.
        /// </summary>
        private static string Booking(string passengers, string segments, string remarks)
        {
            return "<GIDS><BookingFareData><BookingData><GeneralInformation><OwningCRS>1G</OwningCRS><PNRRecordLocator>XYZ789</PNRRecordLocator>" +
                "<TransactionPseudo>7AB1</TransactionPseudo><TPFDateTimeStamp>20261205143000</TPFDateTimeStamp><PNRCreationDate>20261201</PNRCreationDate>" +
                "<TicketNbrExistsIndicator>N</TicketNbrExistsIndicator><CustomerNbr>CUST 0042</CustomerNbr></GeneralInformation>" +
                "<PassengerInformation><NameItem><NameType>G</NameType><LastName>TOUR</LastName><FirstName><Name>GROUP</Name><AbsoluteNameElementID>09</AbsoluteNameElementID></FirstName></NameItem>" +
                "<NameItem><LastName>SMITH</LastName><FirstName><Name>JOHN MR</Name><AbsoluteNameElementID>01</AbsoluteNameElementID></FirstName></NameItem>" +
                "<NameItem><LastName>JONES</LastName><FirstName><Name>ANN MS</Name><AbsoluteNameElementID>02</AbsoluteNameElementID></FirstName></NameItem>" +
                passengers + "</PassengerInformation><TravelSegments>" + segments + "</TravelSegments><RemarkInformation>" + remarks +
                "</RemarkInformation></BookingData></BookingFareData></GIDS>";
        }

        /// <summary>
        /// Departure 2130 and arrival 1745 with ChangeOfDay 1 put the end time on the day after the
        /// segment date. The operating fragment, when given, supplies the code share.
        /// </summary>
        private static string AirSegment(int nbr, string airline, string status, string operating = "")
        {
            return "<AirSegment><SegmentNbr>" + nbr + "</SegmentNbr><AirlineCode>" + airline + "</AirlineCode><BoardPoint>LHR</BoardPoint><OffPoint>SIN</OffPoint>" +
                "<Date>20270115</Date><DepartureTime>2130</DepartureTime><ArrivalTime>1745</ArrivalTime><ChangeOfDay>1</ChangeOfDay><BookingCode>Y</BookingCode>" +
                "<FlightNbr>11</FlightNbr><StatusCode>" + status + "</StatusCode><ConnectionIndicator>O</ConnectionIndicator>" + operating + "</AirSegment>";
        }

        /// <summary>
        /// Changing the current directory affects the whole process, not just this test.
        /// </summary>
        private static Transaction Import(string settings, string xml, string dir = null)
        {
            dir = dir ?? TestFiles.NewFolder();
            Directory.SetCurrentDirectory(dir);
            var file = Path.Combine(dir, "booking.xml");
            File.WriteAllText(file, xml);
            return TestFiles.Import(settings, "1G", file);
        }

        [Fact]
        public void ImportsABookingFile()
        {
            var dir = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(dir, "TravelportCustomFieldsMap.xml"),
                "<CustomFields><CustomField><Name>CostCentre</Name><Regex>^COSTCENTRE-(?&lt;data&gt;\\w+)</Regex></CustomField></CustomFields>");
            // The B phone tagged "*SMITH/JOHN" goes only to John with the tag stripped; the
            // untagged M phone and B email go to both passengers; the type X email is dropped; the
            // 3000 email remark reaches only JONES/ANN.
            var transaction = Import(TestFiles.Shipped, Booking(
                "<Phone><Type>B</Type><PhoneNbr>020 7946 0000*SMITH/JOHN</PhoneNbr></Phone>" +
                "<Phone><Type>M</Type><PhoneNbr>07700 900123</PhoneNbr></Phone>" +
                "<Email><EmailType>B</EmailType><EmailAddress>OFFICE@EXAMPLE.COM</EmailAddress></Email>" +
                "<Email><EmailType>X</EmailType><EmailAddress>OTHER@EXAMPLE.COM</EmailAddress></Email>",
                AirSegment(1, "BA", "HK", "<OperatingAirline><AirlineCode>QF</AirlineCode></OperatingAirline>") +
                "<HotelSegment><SegmentNbr>3</SegmentNbr><StatusCode>HK</StatusCode><ArrivalDate>20270116</ArrivalDate><DepartureDate>20270119</DepartureDate>" +
                "<CityCode>SIN</CityCode><ChainCode>HI</ChainCode><HotelPropertyName>HOLIDAY INN</HotelPropertyName><HotelAddress>1 ORCHARD RD@SINGAPORE</HotelAddress><NumberOfRooms>1</NumberOfRooms></HotelSegment>" +
                "<NonAirSegment><SegmentType>HTL</SegmentType><SegmentNbr>4</SegmentNbr><StatusCode>GK</StatusCode><Date>20270119</Date><OutDate>20270120</OutDate>" +
                "<CityCode>KUL</CityCode><FreeText>NAME-THE LOFT/A1-2 JALAN@BUKIT/A2-KUALA LUMPUR/CF-777</FreeText><NumberInParty>2</NumberInParty></NonAirSegment>" +
                "<CarSegment><SegmentNbr>5</SegmentNbr><StatusCode>HK</StatusCode><PickUpDate>20270116</PickUpDate><ReturnDate>20270119</ReturnDate><CityCode>SIN</CityCode>" +
                "<VendorCode>ZE</VendorCode><NumberOfCars>1</NumberOfCars><CarType>ECAR</CarType><ConfirmationNbr>C123</ConfirmationNbr></CarSegment>",
                Remark(3010, "CLIENTCODE/ACME") + Remark(3010, "HTL/1/3/HN-HOLIDAY INN ORCHARD") + Remark(3010, "HTL/1/3/PC-238857") +
                Remark(3000, "EMAIL-ANN.JONES//EXAMPLE.COM JONES/ANN") + Remark(3010, "COSTCENTRE-CC42")), dir);

            Assert.Empty(transaction.ParseWarnings);
            var bf = Assert.Single(transaction.BookingFiles);
            // FileReference joins GDS and locator ("1G" + "XYZ789"); AgencyOfficeId is "1G-" plus
            // the pseudo; Version is the raw TPF stamp; ClientCode comes from the "CLIENTCODE/"
            // remark.
            Assert.Equal(new[] { "1G", "XYZ789", "1GXYZ789", "1G-7AB1", "20261205143000", "ACME" },
                new[] { bf.FileData.GDS, bf.FileData.Locator, bf.FileData.FileReference, bf.FileData.AgencyOfficeId, bf.FileData.Version, bf.FileData.ClientCode });
            Assert.Equal(new DateTime(2026, 12, 1), bf.FileData.Attrs.CreateDate);
            // The 14-digit stamp is read as year, month, day, hour, minute and second.
            Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 0), bf.FileData.Attrs.ChangeDate);
            // TicketNbrExistsIndicator N leaves this false.
            Assert.False(bf.AirTicketHistory);

            Assert.Equal(new[] { "SMITH", "JONES" }, bf.Passengers.Select(p => p.LastName));
            Assert.Equal(new[] { "1", "2" }, bf.Passengers.Select(p => p.PaxRef));
            var john = bf.Passengers[0].PaxData;
            var ann = bf.Passengers[1].PaxData;
            Assert.Equal(new[] { "020 7946 0000" }, john.BusinessPhone);
            Assert.Empty(ann.BusinessPhone);
            Assert.Equal(new[] { "07700 900123" }, ann.MobilePhone);
            Assert.Equal(new[] { "07700 900123" }, john.MobilePhone);
            Assert.Equal(new[] { "ANN.JONES@EXAMPLE.COM", "OFFICE@EXAMPLE.COM" }, ann.EmailAddress);
            Assert.Equal(new[] { "OFFICE@EXAMPLE.COM" }, john.EmailAddress);

            // The non-air segment of type HTL becomes a second HTL segment, kept in segment-number
            // order.
            Assert.Equal(new[] { "AIR", "HTL", "HTL", "CAR" }, bf.Segments.Select(s => s.SegmentType));
            var air = bf.Segments[0];
            Assert.Equal(new DateTime(2027, 1, 15, 21, 30, 0), air.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 16, 17, 45, 0), air.EndDateTimeLocal);
            // The code share comes from OperatingAirline while the supplier stays the marketing
            // airline.
            Assert.Equal("QF", ((AirSegment)air.SegmentData).CodeShare);
            Assert.Equal("BA", air.Supplier.SupplierCode);

            var hotel = (HotelSegment)bf.Segments[1].SegmentData;
            // Remarks "HTL/1/3/HN-" and "PC-" refer to segment 3, replacing the property name and
            // giving the postcode; HotelAddress is split on '@'.
            Assert.Equal("HOLIDAY INN ORCHARD", hotel.HotelName);
            Assert.Equal("238857", hotel.PostCode);
            Assert.Equal(new[] { "1 ORCHARD RD", "SINGAPORE" }, hotel.Address);
            // The XML gives only an arrival date, so the expected start is 15:00 on that day.
            Assert.Equal(new DateTime(2027, 1, 16, 15, 0, 0), bf.Segments[1].StartDateTimeLocal);
            var passive = (HotelSegment)bf.Segments[2].SegmentData;
            // Free text splits on '/' into NAME-, A1-, A2- and CF- fields; "A1-2 JALAN@BUKIT"
            // yields "2 JALAN" and "BUKIT" after a further split on '@', and NumberInParty 2
            // becomes NbrRooms.
            Assert.Equal(new[] { "THE LOFT", "777" }, new[] { passive.HotelName, passive.ConfirmationNbr });
            Assert.Equal(new[] { "2 JALAN", "BUKIT", "KUALA LUMPUR" }, passive.Address);
            Assert.Equal(2, passive.NbrRooms);
            var car = bf.Segments[3];
            Assert.Equal(new[] { "ZE", "ECAR", "C123", "SIN" },
                new[] { car.Supplier.SupplierCode, ((CarSegment)car.SegmentData).CarCode, ((CarSegment)car.SegmentData).ConfirmNbr, car.StartLocation.LocationCode });

            var field = Assert.Single(bf.FileData.Attrs.CustomFieldsData);
            Assert.Equal("CostCentre", field.Key);
            Assert.Equal("CC42", field.Data);
        }

        [Fact]
        public void ClientCodeRules()
        {
            // Between keywords 3009, 3015 and 3016 the earlier remark in the document wins,
            // whichever keyword it has.
            Assert.Equal("FIRST", Import(TestFiles.Shipped, Booking("", "", Remark(3009, "FIRST") + Remark(3015, "SECOND"))).BookingFiles[0].FileData.ClientCode);
            Assert.Equal("SECOND", Import(TestFiles.Shipped, Booking("", "", Remark(3016, "SECOND") + Remark(3009, "FIRST"))).BookingFiles[0].FileData.ClientCode);

            // A ClientCodeMask takes priority: the 3000 remark "ACCT:ZED" beats the earlier 3009
            // remark.
            var masked = TestFiles.Settings(TestFiles.NewFolder(), sections: "[travelport]\nClientCodeMask = ACCT:(?<client_code>\\w+)");
            Assert.Equal("ZED", Import(masked, Booking("", "", Remark(3009, "FIRST") + Remark(3000, "ACCT:ZED"))).BookingFiles[0].FileData.ClientCode);

            // The XPath value "CUST 0042" is reduced by the regex's client_code group to "0042",
            // overriding the 3009 remark.
            var xpath = TestFiles.Settings(TestFiles.NewFolder(), sections:
                "[travelport]\nClientCodeXPath = /GIDS/BookingFareData/BookingData/GeneralInformation/CustomerNbr\nClientCodeRegex = (?<client_code>\\d+)");
            Assert.Equal("0042", Import(xpath, Booking("", "", Remark(3009, "FIRST"))).BookingFiles[0].FileData.ClientCode);
        }

        [Fact]
        public void PassiveStatusAirlineOverrideAndAlwaysMatch()
        {
            // Home phones of type H are matched to passengers by the pax_name group, and email
            // remarks are read only from keyword 3000 through the value group.
            var settings = TestFiles.Settings(TestFiles.NewFolder(), options: "AirlineOverrideRegex = ^AIRLINE/(?<airline_code>\\w+)", sections:
                "[travelport]\nHomePhoneItem = true\nHomePhoneType = H\nHomePhoneAlwaysMatch = true\nHomePhoneMask = ^(?<value>[0-9 ]+)\\*(?<pax_name>.+)$\n" +
                "PhoneEmailItem = true\nPhoneEmailEntryType = DI\nPhoneEmailType = 3000\nPhoneEmailMask = ^EMAIL-(?<value>\\S+)");
            // Segment 1 has passive status GK; segment 2 is a normal HK segment.
            var bf = Import(settings, Booking(
                    "<Phone><Type>H</Type><PhoneNbr>01632 960000*NOBODY</PhoneNbr></Phone><Phone><Type>H</Type><PhoneNbr>01632 960001*JONES</PhoneNbr></Phone>",
                    AirSegment(1, "ZZ", "GK") + AirSegment(2, "BA", "HK"),
                    Remark(3010, "AIRLINE/XQ") + Remark(3000, "EMAIL-A//B.COM") + Remark(3010, "EMAIL-C//D.COM"))).BookingFiles[0];

            // Expected true when a GK air segment is present, unlike the first test.
            Assert.True(bf.AirTicketHistory);
            // "AIRLINE/XQ" replaces supplier ZZ on the first segment; the BA segment keeps its
            // code.
            Assert.Equal(new[] { "XQ", "BA" }, bf.Segments.Select(s => s.Supplier.SupplierCode));
            // The "*NOBODY" phone matches no passenger and is not given to anyone; "*JONES" goes
            // to the second passenger.
            Assert.Empty(bf.Passengers[0].PaxData.HomePhone);
            Assert.Equal(new[] { "01632 960001" }, bf.Passengers[1].PaxData.HomePhone);
            Assert.Equal(new[] { "A@B.COM" }, bf.Passengers[0].PaxData.EmailAddress);
        }

        [Fact]
        public void BadSegmentsGiveWarningsAndACancelledBookingKeepsItsData()
        {
            // Used twice: once as is and once with an unreadable pick-up date.
            var car = "<CarSegment><SegmentNbr>4</SegmentNbr><StatusCode>HK</StatusCode><PickUpDate>20270116</PickUpDate><ReturnDate>20270119</ReturnDate><CityCode>SIN</CityCode>" +
                "<VendorCode>ZE</VendorCode><NumberOfCars>1</NumberOfCars><CarType>ECAR</CarType><ConfirmationNbr>C123</ConfirmationNbr></CarSegment>";
            // The first air segment loses ChangeOfDay, and the regex strips every NameItem so the
            // booking has no passengers.
            var transaction = Import(TestFiles.Shipped, Regex.Replace(Booking(string.Empty,
                AirSegment(1, "BA", "HK").Replace("<ChangeOfDay>1</ChangeOfDay>", string.Empty) + AirSegment(2, "BA", "HK") +
                car.Replace("20270116", "2027XX16") + car, string.Empty), "<NameItem>.*?</NameItem>", string.Empty));

            var bf = Assert.Single(transaction.BookingFiles);
            Assert.Equal(new[] { "1G", "XYZ789" }, new[] { bf.FileData.GDS, bf.FileData.Locator });
            Assert.Empty(bf.Passengers);
            // Each broken segment is dropped with one warning, giving two warnings, while the
            // valid air and car segments and the header data remain.
            Assert.Equal(new[] { "AIR", "CAR" }, bf.Segments.Select(s => s.SegmentType));
            Assert.Equal(2, transaction.ParseWarnings.Count);
        }

        [Fact]
        public void TicketingDataIsKeptAsPluginData()
        {
            // A document holding only TicketingData, with no BookingFareData.
            var transaction = Import(TestFiles.Shipped, "<GIDS><TicketingData><TicketEvent><RecordLocator>XYZ789</RecordLocator><OwningAgencyPseudo>7AB1</OwningAgencyPseudo>" +
                "<TicketNumber>0061234567890</TicketNumber></TicketEvent><FlightCoupon /><FlightCoupon /></TicketingData></GIDS>");

            Assert.Equal(FileType.FoodForThought, transaction.FileType);
            var bf = Assert.Single(transaction.BookingFiles);
            // GDS is filled as "1G", and locator and pseudo come from the TicketEvent, giving the
            // same FileReference form as a booking.
            Assert.Equal(new[] { "1G", "XYZ789", "7AB1", "1GXYZ789" }, new[] { bf.FileData.GDS, bf.FileData.Locator, bf.FileData.AgencyOfficeId, bf.FileData.FileReference });
            Assert.True(bf.AirTicketHistory);
            // The whole parsed GIDS is kept under the key "TicketData", with both flight coupons.
            var data = (KeyValuePair<string, GIDS>)Assert.Single(bf.PluginData);
            Assert.Equal("TicketData", data.Key);
            Assert.Equal("0061234567890", data.Value.TicketingData.TicketEvent.TicketNumber);
            Assert.Equal(2, data.Value.TicketingData.FlightCoupon.Count);
        }
    }
}
