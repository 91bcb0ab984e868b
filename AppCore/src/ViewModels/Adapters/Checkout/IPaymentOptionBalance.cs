/*
 * Exposes a billing balance as its own interface, separate from IPaymentOption.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public interface IPaymentOptionBalance
    {
        BillingBalance Balance { get; }
    }
}
