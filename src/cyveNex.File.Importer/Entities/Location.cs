/*
 * A serializable record of one location: codes, names, country, coordinates and time zone.
 * AltCodes is get-only and starts empty, so callers add codes rather than assign a list.
 */
using System;
using System.Collections.Generic;

namespace cyveNex.Entities
{
    [Serializable]
    public class Location
    {
        public string LocationCode { get; set; }

        public string LocationName { get; set; }

        public string City { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public double Lat { get; set; }

        public double Long { get; set; }

        public string TimeZone { get; set; }

        public List<string> AltCodes { get; } = new List<string>();
    }
}
