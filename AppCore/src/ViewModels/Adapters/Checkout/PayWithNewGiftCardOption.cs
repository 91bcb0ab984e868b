/*
 * Payment option for adding a new gift card of a billing scheme. Its description joins the
 * localized "new" text with the scheme's name.
 */
using MibeRex.Entities;
using MvvmCross.Localization;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithNewGiftCardOption : PaymentOptionBase
    {
        public PayWithNewGiftCardOption(BillingScheme scheme, IMvxLanguageBinder language)
            : base(language)
        {
            Description = Language.GetText("PaymentOptions_New") + " " + scheme.Name;
            Scheme = scheme;
        }

        public BillingScheme Scheme { get; set; }
    }
}
