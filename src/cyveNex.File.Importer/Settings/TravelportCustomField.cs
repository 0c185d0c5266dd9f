/*
 * Pairs a custom field's name with a regex pattern string.
 */
namespace cyveNex.Settings
{
    public class TravelportCustomField
    {
        public string Name { get; set; }

        public string Regex { get; set; }
    }
}
