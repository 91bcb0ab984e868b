/*
 * One tax line of an order: its label and decimal amount.
 */
namespace MibeRex.Entities
{
    public class TaxResult
    {
        public string Label { get; set; }

        public decimal Tax { get; set; }
    }
}
