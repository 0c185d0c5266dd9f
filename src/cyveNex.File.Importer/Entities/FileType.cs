/*
 * Lists the kinds of file that Transaction.FileType can record.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public enum FileType
    {
        Information,
        Ticketing,
        Void,
        Itinerary,
        Air,
        Export,
        Normal,
        Reporting,
        FoodForThought
    }
}
