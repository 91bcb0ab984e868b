using AppCore.Annotations;
using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Extra items offered before checkout; each item's quantity is entered in its row.
    /// </summary>
    [HideBasket]
    public class UpsellView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_Upsell;

        private UpsellViewModel ViewModel => (UpsellViewModel) base.ViewModel;
    }
}
