using AppCore.Annotations;
using AppCore.ViewModels.Checkout;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Base of the screens that add one payment; the title is the payment's description, and each
    /// subclass names only its layout.
    /// </summary>
    [HideBasket]
    public abstract class PaymentOptionViewBase : FragmentBase<PaymentOptionViewModelBase>
    {
        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = ViewModel.PaymentDescription;
        }
    }
}
