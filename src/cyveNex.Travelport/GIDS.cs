/*
 * Maps a GIDS XML document onto objects for System.Xml.Serialization. GIDS is the root and holds
 * one TicketingData, which collects the ticket's child elements plus the QueueFlags and LogFlags
 * groups. Every element name is pinned by an attribute, so renaming a property does not change the
 * XML it reads or writes.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace cyveNex.Travelport
{
    /// <summary>
    /// Each flag is kept as raw string text with no parsing, so any value in the XML passes through
    /// unchanged. An absent element leaves its property null.
    /// </summary>
    [XmlRoot(ElementName = "QueueFlags")]
    public class QueueFlags
    {
        [XmlElement(ElementName = "ADTR")]
        public string ADTR { get; set; }
        [XmlElement(ElementName = "ETRK")]
        public string ETRK { get; set; }
        [XmlElement(ElementName = "VTRP")]
        public string VTRP { get; set; }
        [XmlElement(ElementName = "JRPR")]
        public string JRPR { get; set; }
        [XmlElement(ElementName = "TBFA")]
        public string TBFA { get; set; }
    }

    /// <summary>
    /// Uses the same string-only mapping as QueueFlags, here for six log elements.
    /// </summary>
    [XmlRoot(ElementName = "LogFlags")]
    public class LogFlags
    {
        [XmlElement(ElementName = "LTPF")]
        public string LTPF { get; set; }
        [XmlElement(ElementName = "LGIDS")]
        public string LGIDS { get; set; }
        [XmlElement(ElementName = "LAMEX")]
        public string LAMEX { get; set; }
        [XmlElement(ElementName = "LJRPR")]
        public string LJRPR { get; set; }
        [XmlElement(ElementName = "LETRK")]
        public string LETRK { get; set; }
        [XmlElement(ElementName = "LVTRP")]
        public string LVTRP { get; set; }
    }

    /// <summary>
    /// XmlRoot applies only when TicketingData is serialized on its own. Under GIDS, the XmlElement
    /// name on the property decides the element name.
    /// </summary>
    [XmlRoot(ElementName = "TicketingData")]
    public class TicketingData
    {
        [XmlElement(ElementName = "TicketEvent")]
        public TicketEvent TicketEvent { get; set; }
        [XmlElement(ElementName = "TicketTransaction")]
        public TicketTransaction TicketTransaction { get; set; }
        [XmlElement(ElementName = "TicketModifier")]
        public TicketModifier TicketModifier { get; set; }
        [XmlElement(ElementName = "FareAmount")]
        public FareAmount FareAmount { get; set; }
        [XmlElement(ElementName = "ManualFare")]
        public ManualFare ManualFare { get; set; }
        [XmlElement(ElementName = "FareComponent")]
        public FareComponent FareComponent { get; set; }
        [XmlElement(ElementName = "TicketFOP")]
        public TicketFOP TicketFOP { get; set; }
        /// <summary>
        /// XmlElement on a List means repeated FlightCoupon elements sit directly under
        /// TicketingData, with no wrapping element. For example, three sibling FlightCoupon
        /// elements become a list of three.
        /// </summary>
        [XmlElement(ElementName = "FlightCoupon")]
        public List<FlightCoupon> FlightCoupon { get; set; }
        [XmlElement(ElementName = "OBFees")]
        public OBFees OBFees { get; set; }
        [XmlElement(ElementName = "OBFeesTotals")]
        public OBFeesTotals OBFeesTotals { get; set; }
        [XmlElement(ElementName = "QueueFlags")]
        public QueueFlags QueueFlags { get; set; }
        [XmlElement(ElementName = "LogFlags")]
        public LogFlags LogFlags { get; set; }
    }

    /// <summary>
    /// The document element is GIDS, and it must match this name for deserialization to succeed.
    /// </summary>
    [XmlRoot(ElementName = "GIDS")]
    public class GIDS
    {
        [XmlElement(ElementName = "TicketingData")]
        public TicketingData TicketingData { get; set; }
    }
}
