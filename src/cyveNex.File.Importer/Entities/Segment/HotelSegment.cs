/*
 * Holds the hotel part of a segment: room count, name, address lines, place, confirmation and
 * property code. Address is get-only and starts empty, so callers append lines.
 */
using System;
using System.Collections.Generic;

namespace cyveNex.Entities
{
    [Serializable]
    public class HotelSegment
    {
        public int NbrRooms { get; set; }

        public string HotelName { get; set; }

        public List<string> Address { get; } = new List<string>();

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        public string PostCode { get; set; }

        public string ConfirmationNbr { get; set; }

        public string PropertyCode { get; set; }
    }
}
