/*
 * A chosen option with an id, name and quantity; new items start with a quantity of one.
 */
namespace AppCore.Data.Entities
{
    public class OptionSelectionItem
    {
        public OptionSelectionItem()
        {
            Quantity = 1;
        }

        public long Id { get; set; }
        public int Quantity { get; set; }
        public string Name { get; set; }
    }
}
