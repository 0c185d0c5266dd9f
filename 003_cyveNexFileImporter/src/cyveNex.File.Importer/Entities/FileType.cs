using System;

namespace cyveNex.Entities
{
    [Serializable]
    public enum FileType
    {
        Information,
        Ticketing,
        Void
    }
}
