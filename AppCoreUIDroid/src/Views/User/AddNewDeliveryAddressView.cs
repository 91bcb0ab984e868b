/*
 * Screen for entering a new delivery address; its code only names a layout resource and casts the
 * base view model to the address view model type.
 */
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Form for a new delivery address.
    /// </summary>
    [HideBasket]
    public class AddNewDeliveryAddressView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_AddNewDeliveryAddress;

        private AddNewDeliveryAddressViewModel ViewModel => (AddNewDeliveryAddressViewModel) base.ViewModel;
    }
}
