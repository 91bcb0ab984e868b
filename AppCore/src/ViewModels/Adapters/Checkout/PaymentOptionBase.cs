/*
 * Shared base for payment options. It holds the amount and tip for one option and derives Total as
 * their sum. Each setter raises its own change and Total's together, so a bound total stays
 * current.
 */
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public abstract class PaymentOptionBase : MvxNotifyPropertyChanged, IPaymentOption
    {
        private decimal _amount;
        private decimal _tip;

        /// <summary>
        /// Static, so every constructor call replaces the one binder shared by all payment option
        /// instances.
        /// </summary>
        protected static IMvxLanguageBinder Language { get; private set; }

        protected PaymentOptionBase(IMvxLanguageBinder language)
        {
            Language = language;
        }

        public string Description { get; protected set; }

        public virtual decimal Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                _ = RaisePropertyChanged(() => Amount);
                // An override of Amount must keep raising Total, or bindings to Total go stale
                // when the amount changes.
                _ = RaisePropertyChanged(() => Total);
            }
        }

        public decimal Tip
        {
            get
            {
                return _tip;
            }
            set
            {
                _tip = value;
                _ = RaisePropertyChanged(() => Tip);
                _ = RaisePropertyChanged(() => Total);
            }
        }

        public decimal Total
        {
            get
            {
                // Computed on each read; for example, an Amount of 12.50 and a Tip of 2.00 give
                // 14.50.
                return Amount + Tip;
            }
        }
    }
}
