/*
 * A key and data pair with a Reference that starts as an empty string, plus a nested Type enum.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class CustomField
    {
        public string Reference { get; set; } = string.Empty;

        public string Key { get; set; }

        public string Data { get; set; }

        public enum Type
        {
            DOC,
            PAX,
            SEG
        }
    }
}
