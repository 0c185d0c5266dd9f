/*
 * Settings for one passenger item: a flag, a mask, a match flag and a type flag. It also holds an
 * entry type that defaults to "P" and an ItemType.
 */
namespace cyveNex.Settings
{
    public class TravelportPaxItemConfig
    {
        public bool Item { get; set; }

        public string Mask { get; set; } = string.Empty;

        public bool AlwaysMatch { get; set; }

        public string TypeFlag { get; set; } = string.Empty;

        public string EntryType { get; set; } = "P";

        public ItemType ItemType { get; set; }
    }
}
