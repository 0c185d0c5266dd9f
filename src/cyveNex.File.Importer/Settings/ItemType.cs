/*
 * Kinds of contact item; TravelportPaxItemConfig.ItemType holds one of these.
 */
namespace cyveNex.Settings
{
    public enum ItemType
    {
        Business,
        Mobile,
        Home,
        Email
    }
}
