/*
 * A named fee with an optional note and a decimal amount.
 */
namespace MibeRex.Entities
{
    public class CustomFees
    {
        public string Description { get; set; }

        public string Note { get; set; }

        public decimal Amount { get; set; }
    }
}
