/*
 * Exposes the balance still to be paid and the total before tip, both as read-only decimals.
 */
namespace AppCore.ViewModels.Checkout
{
    public interface IPaymentSummary
    {
        decimal RemainingBalance { get; }
        decimal TiplessTotal { get; }
    }
}
