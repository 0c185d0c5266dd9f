/*
 * A serializable record of a supplier's code, name and type.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class Supplier
    {
        public string SupplierCode { get; set; }

        public string SupplierName { get; set; }

        public string SupplierType { get; set; }
    }
}
