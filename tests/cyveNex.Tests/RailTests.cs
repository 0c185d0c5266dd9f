/*
 * Tests the two XML rail imports: each case writes the XML to rail.xml in a fresh folder and
 * imports it with the TestFiles.Shipped settings under source code EV or TL. The EV case checks
 * one booking file per ImmediateDetail, with header values, props, the passenger and one RAIL
 * segment per Leg, and that the PreIssue detail is dropped. The TL case checks one booking file
 * per Ticket, including tickets with empty retailer data, and legs turned into segments with their
 * operators.
 */
using System;
using System.IO;
using System.Linq;
using cyveNex.Entities;
using Xunit;

namespace ImporterTests
{
    public class RailTests
    {
        private static Transaction Import(string gds, string xml)
        {
            var file = Path.Combine(TestFiles.NewFolder(), "rail.xml");
            File.WriteAllText(file, xml);
            return TestFiles.Import(TestFiles.Shipped, gds, file);
        }

        /// <summary>
        /// Every value derives from nbr: for "1" the leg departs 01:00 and arrives 01:45 on 15 Jan
        /// 2027, from UIC 6500551 (CRS YD1) to UIC 7100131 (CRS YY1), and toc is appended inside
        /// the Leg. The hour is "0" plus nbr, so only a single digit gives a valid time.
        /// </summary>
        private static string EvolviLeg(string nbr, string mode, string toc)
        {
            return "<Leg Ref=\"" + nbr + "\" Direction=\"Outward\" Departure=\"2027-01-15T0" + nbr + ":00:00\" Arrival=\"2027-01-15T0" + nbr + ":45:00\" TransportMode=\"" + mode + "\">" +
                "<Origin UICCode=\"650055" + nbr + "\" CRSCode=\"YD" + nbr + "\" Name=\"Doncaster\" /><Destination UICCode=\"710013" + nbr + "\" CRSCode=\"YY" + nbr + "\" Name=\"Kirkcaldy\" />" + toc + "</Leg>";
        }

        [Fact]
        public void EvolviGivesABookingFilePerImmediateDetailAndSkipsPreIssues()
        {
            // Four details: WXRL-1 with full data and two legs, WXRL-2 with an IssueRef and no
            // passengers, WXRL-3 marked PreIssue, and WXRL-4 with neither.
            var transaction = Import("EV", "<Transaction SchemaVersion=\"3.1\" SequenceNumber=\"42\" Created=\"2026-12-05T14:30:00\" OrderRef=\"ORD1\">" +
                "<Agency Ref=\"AG7\" />" +
                "<ImmediateDetail IssueRef=\"Q8SWNMK\" OrderItemRef=\"WXRL-1\" FulfilmentType=\"P2P\" ToDCTR=\"TL\"><Account ExternalRef=\"CLIENT9\" />" +
                "<BookingAgent><Email Address=\"agent@example.com\" /></BookingAgent>" +
                "<PassengerGroup><Passenger Ref=\"P1\"><Person Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" /><Email Address=\"john@example.com\" /></Passenger></PassengerGroup>" +
                "<Segment JourneyTime=\"PT2H\" Distance=\"180\" DistanceUnits=\"mi\"><Ticket TicketRef=\"1\" PassengerRef=\"P1\"><Sale><Fare TotalAmount=\"15.0000\" /></Sale>" +
                EvolviLeg("1", "Train", "<TOC Code=\"10\" Name=\"LNER\" />") + EvolviLeg("2", "Bus", string.Empty) + "</Ticket></Segment></ImmediateDetail>" +
                "<ImmediateDetail IssueRef=\"XQ\" OrderItemRef=\"WXRL-2\"><Account ExternalRef=\"CLIENT9\" /><PassengerGroup /></ImmediateDetail>" +
                "<ImmediateDetail OrderItemRef=\"WXRL-3\" TransactionType=\"PreIssue\"><Account ExternalRef=\"CLIENT9\" /></ImmediateDetail>" +
                "<ImmediateDetail OrderItemRef=\"WXRL-4\"><Account ExternalRef=\"CLIENT9\" /><PassengerGroup /></ImmediateDetail></Transaction>");

            Assert.Equal(FileType.Reporting, transaction.FileType);
            // WXRL-3 yields no booking file; the others keep document order whether or not they
            // carry an IssueRef.
            Assert.Equal(new[] { "WXRL-1", "WXRL-2", "WXRL-4" }, transaction.BookingFiles.Select(b => b.FileData.Locator));
            var bf = transaction.BookingFiles[0];
            // FileReference and AgencyOfficeId are prefixed with the source code EV, Version is
            // the SequenceNumber and ClientCode the Account ExternalRef.
            Assert.Equal(new[] { "EV", "EVWXRL-1", "CLIENT9", "42", "EV-AG7", "3.1" },
                new[] { bf.FileData.GDS, bf.FileData.FileReference, bf.FileData.ClientCode, bf.FileData.Version, bf.FileData.AgencyOfficeId, bf.FileData.Attrs.SchemaVersion });
            Assert.Equal(new DateTime(2026, 12, 5, 14, 30, 0), bf.FileData.Attrs.CreateDate);
            // Props gathers OrderRef from the root, BookedBy from the booking agent's email, and
            // FulfilmentType and ToDCTR (stored as NRSBookingRef) from the detail.
            Assert.Equal("ORD1", bf.FileData.Props["OrderRef"]);
            Assert.Equal("agent@example.com", bf.FileData.Props["BookedBy"]);
            Assert.Equal("P2P", bf.FileData.Props["FulfilmentType"]);
            Assert.Equal("TL", bf.FileData.Props["NRSBookingRef"]);
            var pax = Assert.Single(bf.Passengers);
            // The passenger keeps its Ref as PaxRef and gets the title appended to the first name,
            // giving John Mr.
            Assert.Equal(new[] { "P1", "Smith", "John Mr", "john@example.com" }, new[] { pax.PaxRef, pax.LastName, pax.FirstName, pax.PaxData.EmailAddress[0] });

            Assert.Equal(2, bf.Segments.Count);
            var train = bf.Segments[0];
            // The leg's UIC code becomes the location code and its CRS code the only AltCodes
            // entry; the supplier comes from TOC, and the enclosing Ticket's Fare TotalAmount is
            // kept as written, 15.0000.
            Assert.Equal(new[] { "RAIL", "P1", "6500551", "Doncaster", "7100131", "10", "LNER", "15.0000", "Train" },
                new[] { train.SegmentType, train.PaxRef, train.StartLocation.LocationCode, train.StartLocation.LocationName, train.EndLocation.LocationCode,
                    train.Supplier.SupplierCode, train.Supplier.SupplierName, train.SegmentProps["Fare"], ((RailSegment)train.SegmentData).Mode });
            Assert.Equal("YD1", train.StartLocation.AltCodes.Single());
            Assert.Equal(new DateTime(2027, 1, 15, 1, 0, 0), train.StartDateTimeLocal);
            Assert.Equal(new DateTime(2027, 1, 15, 1, 45, 0), train.EndDateTimeLocal);
            // A leg without TOC gets supplier code Other, its transport mode as supplier name, and
            // its Ref as the rail Reference.
            Assert.Equal(new[] { "Other", "Bus", "2" }, new[] { bf.Segments[1].Supplier.SupplierCode, bf.Segments[1].Supplier.SupplierName, ((RailSegment)bf.Segments[1].SegmentData).Reference });
        }

        [Fact]
        public void TrainlineGivesABookingFilePerTicket()
        {
            // The same opening tag serves both legs; the second copy turns Outward into Return and
            // closes with an operator that has no Code.
            var leg = "<Leg Direction=\"Outward\" TransportMode=\"Train\" DepartureDateTime=\"2027-01-15T09:00:00\" ArrivalDateTime=\"2027-01-15T11:20:00\" " +
                "OriginStationCRSCode=\"KGX\" OriginStationName=\"London Kings Cross\" DestinationStationCRSCode=\"YRK\" DestinationStationName=\"York\">";
            // TL123 carries the data; TL124 has an empty Retailer and TL125 no Retailer at all,
            // and neither may raise a parse warning.
            var transaction = Import("TL", "<Tickets Schema=\"1.2\" Created=\"2026-12-05T14:30:00\"><Ticket TransactionId=\"TL123\">" +
                "<RetailingInformation><Retailer CorporateReference=\"CORP1\"><AccountDetails AccountID=\"ACC9\" /></Retailer></RetailingInformation>" +
                "<TripInformation><Trip><PassengerDetails><Passenger FirstName=\"John\" LastName=\"Smith\" Title=\"Mr\" /><Passenger FirstName=\"Ann\" LastName=\"Jones\" /></PassengerDetails>" +
                "<Journey BookingId=\"B1\"><Fare Class=\"Standard\" /><JourneyLegInformation>" + leg + "<Operator Name=\"LNER\" Code=\"GR\" /></Leg>" +
                leg.Replace("Outward", "Return") + "<Operator Name=\"Replacement Bus\" /></Leg></JourneyLegInformation></Journey></Trip></TripInformation></Ticket>" +
                "<Ticket TransactionId=\"TL124\"><RetailingInformation><Retailer /></RetailingInformation>" +
                "<TripInformation><Trip><PassengerDetails /></Trip></TripInformation></Ticket>" +
                "<Ticket TransactionId=\"TL125\"><RetailingInformation /><TripInformation><Trip><PassengerDetails /></Trip></TripInformation></Ticket></Tickets>");

            Assert.Empty(transaction.ParseWarnings);
            // This import reports FileType.Air, not Reporting as the EV import does.
            Assert.Equal(FileType.Air, transaction.FileType);
            Assert.Equal(new[] { "TL123", "TL124", "TL125" }, transaction.BookingFiles.Select(b => b.FileData.Locator));
            var bf = transaction.BookingFiles[0];
            // AgencyOfficeId is TL- plus the retailer's CorporateReference, and ClientCode its
            // AccountID.
            Assert.Equal(new[] { "TL", "TLTL123", "TL-CORP1", "ACC9", "1.2" },
                new[] { bf.FileData.GDS, bf.FileData.FileReference, bf.FileData.AgencyOfficeId, bf.FileData.ClientCode, bf.FileData.Attrs.SchemaVersion });
            // Titles are appended only when present, and PaxRef is the passenger's zero-based
            // position, since these passengers have no Ref.
            Assert.Equal(new[] { "John Mr", "Ann" }, bf.Passengers.Select(p => p.FirstName));
            Assert.Equal(new[] { "0", "1" }, bf.Passengers.Select(p => p.PaxRef));

            var outward = bf.Segments[0];
            var rail = (RailSegment)outward.SegmentData;
            // Reference is the Journey BookingId and ClassOfService the Fare Class; the start
            // location uses the CRS code and the end location the station name.
            Assert.Equal(new[] { "B1", "Outward", "Standard", "Train", "KGX", "York", "GR", "LNER" },
                new[] { rail.Reference, rail.Direction, rail.ClassOfService, rail.Mode, outward.StartLocation.LocationCode, outward.EndLocation.LocationName, outward.Supplier.SupplierCode, outward.Supplier.SupplierName });
            Assert.Equal(new DateTime(2027, 1, 15, 11, 20, 0), outward.EndDateTimeLocal);
            // An operator with no Code leaves an empty supplier code, not null, and keeps its
            // Name.
            Assert.Equal(string.Empty, bf.Segments[1].Supplier.SupplierCode);
            Assert.Equal("Replacement Bus", bf.Segments[1].Supplier.SupplierName);
        }
    }
}
