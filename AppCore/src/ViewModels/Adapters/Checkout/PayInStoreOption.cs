/*
 * A payment option whose only added behaviour is taking its Description from the constructor;
 * amount, tip and total come from PaymentOptionBase.
 */
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayInStoreOption : PaymentOptionBase
    {
        public PayInStoreOption(string description, IMvxLanguageBinder language)
            : base(language)
        {
            Description = description;
        }
    }
}
