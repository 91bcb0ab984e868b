/*
 * Payment option for a gift card account that also exposes the account's balance. Amount writes
 * through to the account and raises change notifications for both Amount and Total.
 */
using MibeRex.Entities;
using MvvmCross.Localization;
using AppCore.Extensions;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class PayWithNewGiftCardAccountOption : PaymentOptionBase, IPaymentOptionBalance
    {
        public PayWithNewGiftCardAccountOption(GiftCardAccount account, IMvxLanguageBinder language)
            : base(language) 
        {
            // A null account throws here, before Account is set.
            Description = account.Description + " x-" + account.CardNumber.Right(4);
            Account = account;
        }

        public override decimal Amount
        {
            get { return Account.Amount; }
            set
            {
                Account.Amount = value;
                RaisePropertyChanged(() => Amount);
                RaisePropertyChanged(() => Total);
            }
        }

        public GiftCardAccount Account { get; private set; }

        public BillingBalance Balance => Account?.Balance;
    }
}
