/*
 * One itinerary item with local and UTC times, locations, supplier, status, string properties and
 * a free-form data object.
 */
using System;
using System.Collections.Generic;

namespace cyveNex.Entities
{
    [Serializable]
    public class Segment
    {
        public int SegmentId { get; set; }

        public int SegmentNbr { get; set; }

        /// <summary>
        /// Starts as "0", not null.
        /// </summary>
        public string PaxRef { get; set; } = "0";

        public DateTime StartDateTimeLocal { get; set; }

        public DateTime EndDateTimeLocal { get; set; }

        /// <summary>
        /// BookingFile.CalculateDateLimits sorts segments by this value and reads EndDateTimeUtc
        /// from the last one.
        /// </summary>
        public DateTime StartDateTimeUtc { get; set; }

        public DateTime EndDateTimeUtc { get; set; }

        public Location StartLocation { get; set; }

        public Location EndLocation { get; set; }

        public Supplier Supplier { get; set; }

        public string Status { get; set; }

        public Dictionary<string, string> SegmentProps { get; set; } = new Dictionary<string, string>();

        public object SegmentData { get; set; }

        public string SegmentType { get; set; }
    }
}
