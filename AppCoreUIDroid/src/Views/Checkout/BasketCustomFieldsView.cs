using AppCore.Annotations;
using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// The basket's custom fields, filled in before checkout.
    /// </summary>
    [HideBasket]
    public class BasketCustomFieldsView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_BasketCustomFields;

        private BasketCustomFieldsViewModel ViewModel => (BasketCustomFieldsViewModel) base.ViewModel;
    }
}
