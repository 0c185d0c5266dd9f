/*
 * Air-specific segment details: carrier, flight number, class and stop-over. The code-share fields
 * start as empty strings rather than null.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class AirSegment
    {
        public string IataAirlineCode { get; set; }

        public string CodeShare { get; set; } = string.Empty;

        public string FlightNbr { get; set; }

        public string CodeShareNbr { get; set; } = string.Empty;

        public string ClassOfService { get; set; }

        public string CodeShareClass { get; set; } = string.Empty;

        public string StopOver { get; set; }
    }
}
