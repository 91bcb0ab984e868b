/*
 * A payment option tied to a stored billing account, copying the account's description once and
 * reading its balance live.
 */
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithBillingAccountOption : PaymentOptionBase, IPaymentOptionBalance
    {
        public PayWithBillingAccountOption(BillingAccount account, IMvxLanguageBinder language)
            : base(language)
        {
            Account = account;
            // Reads the account immediately, so a null account throws here; Description is not
            // refreshed if the account's description changes later.
            Description = account.Description;
        }

        public BillingAccount Account { get; private set; }

        public BillingBalance Balance
        {
            get
            {
                return Account?.Balance;
            }
        }
    }
}
