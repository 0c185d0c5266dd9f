/*
 * XmlSerializer mappings for parts of a ticketing-data XML document. Each class is bound to an
 * element name by XmlRoot, and each public property to a child element by XmlElement.
 * Deserialization fills them by name and ignores elements it does not know. The property type
 * decides how text is read. Strings keep text as written. Int and double use the culture-invariant
 * XML schema number format, so empty or non-numeric text makes the whole Deserialize call throw.
 * Properties typed object receive whatever the serializer builds from the raw content. Missing
 * elements leave numbers at zero and references null.
 */
using System.Xml.Serialization;
using System.Collections.Generic;


namespace cyveNex.Travelport
{

    /// <summary>
    /// XmlRoot's name applies only when this class is the document root. When nested, the
    /// containing property's XmlElement name is the one matched. FileImporter also reads
    /// RecordLocator and OwningAgencyPseudo straight from //TicketEvent by XPath.
    /// </summary>
    [XmlRoot(ElementName = "TicketEvent")]
    public class TicketEvent
    {

        [XmlElement(ElementName = "RecordLocator")]
        public string RecordLocator { get; set; }

        [XmlElement(ElementName = "OwningAgencyPseudo")]
        public string OwningAgencyPseudo { get; set; }

        [XmlElement(ElementName = "TicketStatus")]
        public string TicketStatus { get; set; }

        /// <summary>
        /// Read as double, so a 14-digit value such as 12345678901234 stays an exact whole number,
        /// being below 2^53 (about 9.0e15). Exponent forms allowed by XML schema also parse.
        /// </summary>
        [XmlElement(ElementName = "TPFTimeStamp")]
        public double TPFTimeStamp { get; set; }

        /// <summary>
        /// Kept as a string, so leading zeros and any non-digit characters survive, unlike the
        /// int-typed fields.
        /// </summary>
        [XmlElement(ElementName = "TicketNumber")]
        public string TicketNumber { get; set; }

        [XmlElement(ElementName = "ConjunctiveTicketNbr")]
        public string ConjunctiveTicketNbr { get; set; }

        [XmlElement(ElementName = "YearOfTravel")]
        public int YearOfTravel { get; set; }

        /// <summary>
        /// Typed int, so its text must be a whole number or deserialization of the entire document
        /// fails.
        /// </summary>
        [XmlElement(ElementName = "CRS")]
        public int CRS { get; set; }

        [XmlElement(ElementName = "StockType")]
        public string StockType { get; set; }

        [XmlElement(ElementName = "PseudoCity")]
        public string PseudoCity { get; set; }

        [XmlElement(ElementName = "TransactionAgent")]
        public int TransactionAgent { get; set; }

        /// <summary>
        /// Stored as raw text, and no date parsing is applied here, unlike FlightCoupon's departure
        /// date.
        /// </summary>
        [XmlElement(ElementName = "DateOfIssue")]
        public string DateOfIssue { get; set; }

        [XmlElement(ElementName = "PNRCreationDate")]
        public string PNRCreationDate { get; set; }

        /// <summary>
        /// Typed object, so no string or number conversion happens and callers must check the
        /// runtime value before use.
        /// </summary>
        [XmlElement(ElementName = "TourCode")]
        public object TourCode { get; set; }

        [XmlElement(ElementName = "ITBTIndicator")]
        public object ITBTIndicator { get; set; }

        [XmlElement(ElementName = "NRIndicator")]
        public object NRIndicator { get; set; }

        [XmlElement(ElementName = "FareCalcPriceInd")]
        public string FareCalcPriceInd { get; set; }

        [XmlElement(ElementName = "LastActAgntID")]
        public int LastActAgntID { get; set; }

        [XmlElement(ElementName = "OwningAgencyName")]
        public string OwningAgencyName { get; set; }

        [XmlElement(ElementName = "TransactionAgencyName")]
        public string TransactionAgencyName { get; set; }
    }




    /// <summary>
    /// One transaction entry of the ticketing data. Numeric fields are ints and fail on decimal
    /// text.
    /// </summary>
    [XmlRoot(ElementName = "TicketTransaction")]
    public class TicketTransaction
    {

        [XmlElement(ElementName = "TransactionType")]
        public string TransactionType { get; set; }

        [XmlElement(ElementName = "TicketType")]
        public string TicketType { get; set; }

        [XmlElement(ElementName = "RemittanceArea")]
        public object RemittanceArea { get; set; }

        [XmlElement(ElementName = "InvoiceID")]
        public object InvoiceID { get; set; }

        [XmlElement(ElementName = "RefundVoucherNbr")]
        public object RefundVoucherNbr { get; set; }

        [XmlElement(ElementName = "PlatingCarrierAlpha")]
        public string PlatingCarrierAlpha { get; set; }

        /// <summary>
        /// Leading zeros are lost, so "001" becomes 1 and is written back as "1".
        /// </summary>
        [XmlElement(ElementName = "PlatingCarrierNumeric")]
        public int PlatingCarrierNumeric { get; set; }

        [XmlElement(ElementName = "PassengerName")]
        public string PassengerName { get; set; }

        [XmlElement(ElementName = "NameRemark")]
        public object NameRemark { get; set; }

        [XmlElement(ElementName = "LastNameElementNbr")]
        public int LastNameElementNbr { get; set; }

        [XmlElement(ElementName = "PassengerElementNbr")]
        public int PassengerElementNbr { get; set; }

        [XmlElement(ElementName = "DecimalNbr")]
        public int DecimalNbr { get; set; }

        /// <summary>
        /// The percentage accepts fractional text such as "12.5". The amount below is an int, so
        /// "12.50" there would make deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "AirlineCommissionPercent")]
        public double AirlineCommissionPercent { get; set; }

        [XmlElement(ElementName = "AirlineCommissionAmount")]
        public int AirlineCommissionAmount { get; set; }
    }




    /// <summary>
    /// All indicators are kept as raw strings, with no conversion to bool.
    /// </summary>
    [XmlRoot(ElementName = "TicketModifier")]
    public class TicketModifier
    {

        [XmlElement(ElementName = "FreeTicketIndicator")]
        public string FreeTicketIndicator { get; set; }

        [XmlElement(ElementName = "BulkTicketIndicator")]
        public string BulkTicketIndicator { get; set; }

        [XmlElement(ElementName = "TaxExemptIndicator")]
        public string TaxExemptIndicator { get; set; }

        [XmlElement(ElementName = "TourTicketIndicator")]
        public string TourTicketIndicator { get; set; }

        [XmlElement(ElementName = "TourCode")]
        public object TourCode { get; set; }
    }




    /// <summary>
    /// Amount fields are ints, so fractional text is rejected. The decimal counts are separate ints
    /// stored next to them.
    /// </summary>
    [XmlRoot(ElementName = "FareAmount")]
    public class FareAmount
    {

        [XmlElement(ElementName = "AmountType")]
        public object AmountType { get; set; }

        [XmlElement(ElementName = "PaidAmountIndicator")]
        public string PaidAmountIndicator { get; set; }

        [XmlElement(ElementName = "DealCode")]
        public object DealCode { get; set; }

        [XmlElement(ElementName = "FareConstructionCode")]
        public string FareConstructionCode { get; set; }

        [XmlElement(ElementName = "JourneyType")]
        public string JourneyType { get; set; }

        [XmlElement(ElementName = "TotalFareQuote")]
        public int TotalFareQuote { get; set; }

        [XmlElement(ElementName = "BaseFareQuote")]
        public int BaseFareQuote { get; set; }

        [XmlElement(ElementName = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [XmlElement(ElementName = "BaseFareCurrencyCode")]
        public string BaseFareCurrencyCode { get; set; }

        [XmlElement(ElementName = "NbrOfDecimals")]
        public int NbrOfDecimals { get; set; }

        [XmlElement(ElementName = "BaseFareNbrOfDecimals")]
        public int BaseFareNbrOfDecimals { get; set; }

        [XmlElement(ElementName = "Endorsement")]
        public string Endorsement { get; set; }

        /// <summary>
        /// Like the other object-typed members, this value is not converted, so its runtime type
        /// depends on the serializer's handling of the element content.
        /// </summary>
        [XmlElement(ElementName = "BankSettlementRate")]
        public object BankSettlementRate { get; set; }

        [XmlElement(ElementName = "EquivFareAmount")]
        public object EquivFareAmount { get; set; }

        [XmlElement(ElementName = "EquivFareCurrencyCode")]
        public object EquivFareCurrencyCode { get; set; }
    }

    /// <summary>
    /// Holds a single text element.
    /// </summary>
    [XmlRoot(ElementName = "ManualFare")]
    public class ManualFare
    {

        [XmlElement(ElementName = "ManualFareConstruction")]
        public string ManualFareConstruction { get; set; }
    }

    /// <summary>
    /// One repeated child of FareComponent, matched by the FareSegment element name.
    /// </summary>
    [XmlRoot(ElementName = "FareSegment")]
    public class FareSegment
    {

        [XmlElement(ElementName = "SegmentNbr")]
        public int SegmentNbr { get; set; }

        [XmlElement(ElementName = "BoardPoint")]
        public string BoardPoint { get; set; }

        [XmlElement(ElementName = "OffPoint")]
        public string OffPoint { get; set; }

        [XmlElement(ElementName = "RouteCarrierCode")]
        public string RouteCarrierCode { get; set; }

        [XmlElement(ElementName = "StopoverIndicator")]
        public string StopoverIndicator { get; set; }
    }

    [XmlRoot(ElementName = "FareComponent")]
    public class FareComponent
    {

        [XmlElement(ElementName = "FareBasisCode")]
        public string FareBasisCode { get; set; }

        [XmlElement(ElementName = "TicketDesignator")]
        public object TicketDesignator { get; set; }

        [XmlElement(ElementName = "PrivateAccountCode")]
        public object PrivateAccountCode { get; set; }

        [XmlElement(ElementName = "PrivateContractCode")]
        public object PrivateContractCode { get; set; }

        [XmlElement(ElementName = "FareBasisComponentAmount")]
        public int FareBasisComponentAmount { get; set; }

        /// <summary>
        /// XmlElement on a list means repeated FareSegment elements sit directly under
        /// FareComponent with no wrapper element, and they are kept in document order.
        /// </summary>
        [XmlElement(ElementName = "FareSegment")]
        public List<FareSegment> FareSegment { get; set; }
    }




    /// <summary>
    /// Nested inside TicketFOP. TicketNbr and OriginalTicketNbr stay strings, while money and
    /// plating numbers are ints, so fractional text in any of those ints fails the read.
    /// </summary>
    [XmlRoot(ElementName = "Exchange")]
    public class Exchange
    {

        [XmlElement(ElementName = "TicketNbr")]
        public string TicketNbr { get; set; }

        [XmlElement(ElementName = "TicketNbrConjunctive")]
        public object TicketNbrConjunctive { get; set; }

        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }

        [XmlElement(ElementName = "IssueLocation")]
        public string IssueLocation { get; set; }

        [XmlElement(ElementName = "IssueDate")]
        public string IssueDate { get; set; }

        [XmlElement(ElementName = "IssueIATA")]
        public string IssueIATA { get; set; }

        [XmlElement(ElementName = "OriginalCarrierPlatingNbr")]
        public int OriginalCarrierPlatingNbr { get; set; }

        [XmlElement(ElementName = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [XmlElement(ElementName = "DecimalPlaces")]
        public int DecimalPlaces { get; set; }

        [XmlElement(ElementName = "OriginalTicketNbr")]
        public string OriginalTicketNbr { get; set; }

        [XmlElement(ElementName = "FullPartialIndicator")]
        public string FullPartialIndicator { get; set; }

        [XmlElement(ElementName = "UnusedCoupons")]
        public string UnusedCoupons { get; set; }

        [XmlElement(ElementName = "CommissionAmountOnExchange")]
        public int CommissionAmountOnExchange { get; set; }

        [XmlElement(ElementName = "CashFarePaid")]
        public int CashFarePaid { get; set; }

        [XmlElement(ElementName = "CreditCardFarePaid")]
        public object CreditCardFarePaid { get; set; }

        [XmlElement(ElementName = "TotalTaxAmountPaid")]
        public int TotalTaxAmountPaid { get; set; }

        [XmlElement(ElementName = "TotalExchangeAmount")]
        public int TotalExchangeAmount { get; set; }

        [XmlElement(ElementName = "ChangeFeePenalty")]
        public int ChangeFeePenalty { get; set; }

        [XmlElement(ElementName = "CommissionAmountOnPenalty")]
        public int CommissionAmountOnPenalty { get; set; }

        [XmlElement(ElementName = "AddCollectAmount")]
        public int AddCollectAmount { get; set; }
    }




    /// <summary>
    /// Form-of-payment element. The nested Exchange is null when the element is absent.
    /// </summary>
    [XmlRoot(ElementName = "TicketFOP")]
    public class TicketFOP
    {

        [XmlElement(ElementName = "Type")]
        public string Type { get; set; }

        [XmlElement(ElementName = "Amount")]
        public int Amount { get; set; }

        [XmlElement(ElementName = "DecimalPlaces")]
        public int DecimalPlaces { get; set; }

        [XmlElement(ElementName = "DocumentIdentifier")]
        public object DocumentIdentifier { get; set; }

        [XmlElement(ElementName = "DocumentType")]
        public int DocumentType { get; set; }

        [XmlElement(ElementName = "ApprovalType")]
        public object ApprovalType { get; set; }

        [XmlElement(ElementName = "ApprovalCode")]
        public object ApprovalCode { get; set; }

        [XmlElement(ElementName = "Exchange")]
        public Exchange Exchange { get; set; }
    }




    /// <summary>
    /// Flight coupon whose departure date is parsed into a DateTime through the string property
    /// below. All other date and time fields stay as text.
    /// </summary>
    [XmlRoot(ElementName = "FlightCoupon")]
    public class FlightCoupon
    {

        [XmlElement(ElementName = "TicketNbr")]
        public string TicketNbr { get; set; }

        [XmlElement(ElementName = "BoardPoint")]
        public string BoardPoint { get; set; }

        [XmlElement(ElementName = "OffPoint")]
        public string OffPoint { get; set; }

        [XmlElement(ElementName = "VendorCarrierCode")]
        public string VendorCarrierCode { get; set; }

        /// <summary>
        /// Has no XmlElement attribute, but as a public read-write property the serializer still
        /// maps it under its own name. If both elements appear, whichever comes later in the
        /// document sets the final value.
        /// </summary>
        public System.DateTime FlightDepartureDateTime { get; set; }

        /// <summary>
        /// The setter uses DateTime.Parse with the current culture, so empty or unrecognized text
        /// throws and fails the whole Deserialize call. The getter formats only "yyyy-MM-dd", so
        /// any time part read in is dropped when serialized back.
        /// </summary>
        [XmlElement(ElementName = "FlightDepartureDate")]
        public string FlightDepartureDateStr
        {
            get { return FlightDepartureDateTime.ToString("yyyy-MM-dd"); }
            set { FlightDepartureDateTime = System.DateTime.Parse(value); }
        }

        [XmlElement(ElementName = "ExtendedFlightDepartureDate")]
        public string ExtendedFlightDepartureDate { get; set; }

        /// <summary>
        /// Typed int, so "0123" is read as 123 and loses its leading zero.
        /// </summary>
        [XmlElement(ElementName = "FlightNbr")]
        public int FlightNbr { get; set; }

        [XmlElement(ElementName = "FlightStatus")]
        public string FlightStatus { get; set; }

        [XmlElement(ElementName = "FlightDepartureTime")]
        public string FlightDepartureTime { get; set; }

        [XmlElement(ElementName = "ClassOfService")]
        public string ClassOfService { get; set; }

        [XmlElement(ElementName = "BaggageAllowance")]
        public string BaggageAllowance { get; set; }

        [XmlElement(ElementName = "NotValidAfterDate")]
        public string NotValidAfterDate { get; set; }

        [XmlElement(ElementName = "NotValidBeforeDate")]
        public string NotValidBeforeDate { get; set; }

        [XmlElement(ElementName = "FlightSegmentNbr")]
        public int FlightSegmentNbr { get; set; }

        [XmlElement(ElementName = "FlightCouponNbr")]
        public int FlightCouponNbr { get; set; }

        [XmlElement(ElementName = "EquipmentType")]
        public string EquipmentType { get; set; }

        /// <summary>
        /// Kept as a string, so no numeric check is made on it.
        /// </summary>
        [XmlElement(ElementName = "Mileage")]
        public string Mileage { get; set; }

        [XmlElement(ElementName = "ClassOfServDesc")]
        public string ClassOfServDesc { get; set; }
    }


    /// <summary>
    /// Per-fee entry. OBFCurcyCode is object here, but string in OBFeesTotals.
    /// </summary>
    [XmlRoot(ElementName = "OBFees")]
    public class OBFees
    {

        [XmlElement(ElementName = "OBFCollectInd")]
        public string OBFCollectInd { get; set; }

        [XmlElement(ElementName = "OBFExemptInd")]
        public object OBFExemptInd { get; set; }

        [XmlElement(ElementName = "OBFCurcyCode")]
        public object OBFCurcyCode { get; set; }

        [XmlElement(ElementName = "OBFNbrDec")]
        public int OBFNbrDec { get; set; }

        [XmlElement(ElementName = "OBFCommName")]
        public object OBFCommName { get; set; }

        [XmlElement(ElementName = "OBFSubCode")]
        public object OBFSubCode { get; set; }

        [XmlElement(ElementName = "OBFAmt")]
        public int OBFAmt { get; set; }

        [XmlElement(ElementName = "OBFCommInd")]
        public object OBFCommInd { get; set; }

        [XmlElement(ElementName = "OBFInterlineInd")]
        public object OBFInterlineInd { get; set; }

        [XmlElement(ElementName = "OBFRefundInd")]
        public object OBFRefundInd { get; set; }
    }

    /// <summary>
    /// Totals entry. Its amounts are ints, and OBFNbrDec is read the same way as in OBFees.
    /// </summary>
    [XmlRoot(ElementName = "OBFeesTotals")]
    public class OBFeesTotals
    {

        [XmlElement(ElementName = "OBFCurcyCode")]
        public string OBFCurcyCode { get; set; }

        [XmlElement(ElementName = "OBFNbrDec")]
        public int OBFNbrDec { get; set; }

        [XmlElement(ElementName = "OBFTotalAmt")]
        public int OBFTotalAmt { get; set; }

        [XmlElement(ElementName = "OBFGrandTotalAmt")]
        public int OBFGrandTotalAmt { get; set; }
    }

}
