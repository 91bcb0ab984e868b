/*
 * A payment option that only sets its Description from the constructor argument and relies on
 * PaymentOptionBase for amount, tip and total.
 */
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithExternalOption : PaymentOptionBase
    {
        public PayWithExternalOption(string description, IMvxLanguageBinder language)
            : base(language)
        {
            Description = description;
        }
    }
}
