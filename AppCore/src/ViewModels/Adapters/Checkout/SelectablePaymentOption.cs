/*
 * Pairs a payment option with a selection flag for binding. The option is fixed after
 * construction, while IsSelected raises a notification on every set, even an unchanged one.
 */
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters.Checkout
{
    public class SelectablePaymentOption : MvxNotifyPropertyChanged
    {
        public SelectablePaymentOption(IPaymentOption option, bool isSelected)
        {
            Option = option;
            IsSelected = isSelected;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public IPaymentOption Option { get; private set; }
    }
}
