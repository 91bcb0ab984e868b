/*
 * Describes one way of paying part of the bill, with an editable amount and tip and a read-only
 * total.
 */
namespace AppCore.ViewModels.Adapters.Checkout
{
    public interface IPaymentOption
    {
        string Description { get; }
        decimal Amount { get; set; }
        decimal Tip { get; set; }
        decimal Total { get; }
    }
}
