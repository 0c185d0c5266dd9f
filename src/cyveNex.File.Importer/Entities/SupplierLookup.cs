/*
 * A serializable holder for a supplier lookup answer: name, type and integer Result.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class SupplierLookup
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public int Result { get; set; }
    }
}
