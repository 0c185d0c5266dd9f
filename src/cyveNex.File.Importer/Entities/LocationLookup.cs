/*
 * A serializable holder for one location lookup answer: name, city, country, coordinates, time
 * zone, a converted date-time and an integer Result.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class LocationLookup
    {
        public string Name { get; set; }

        public string City { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string TimeZone { get; set; }

        public DateTime DateTimeConverted { get; set; }

        public int Result { get; set; }
    }
}
