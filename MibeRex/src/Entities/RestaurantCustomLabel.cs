/*
 * Key/value pair used for a restaurant's custom labels list.
 */
namespace MibeRex.Entities
{
    public class RestaurantCustomLabel
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
