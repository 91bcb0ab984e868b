/*
 * Payment option for entering a new credit card under a billing scheme. Its description is a fixed
 * localized text, and the scheme stays settable.
 */
using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithNewCreditCardOption : PaymentOptionBase
    {
        public PayWithNewCreditCardOption(BillingScheme scheme, IMvxLanguageBinder language)
            : base(language)
        {
            Description = Language.GetText("PaymentOptions_NewCreditCard");
            Scheme = scheme;
        }

        public BillingScheme Scheme { get; set; }
    }
}
