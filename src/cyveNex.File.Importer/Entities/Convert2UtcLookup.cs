/*
 * Pairs a date-time string with a UTC DateTime, an integer result and a message.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class Convert2UtcLookup
    {
        public string DateTime { get; set; }

        public DateTime UtcDateTime { get; set; }

        public int Result { get; set; }

        public string Message { get; set; }
    }
}
