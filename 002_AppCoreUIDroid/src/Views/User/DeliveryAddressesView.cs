using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Saved delivery addresses to pick from, or a new one to add.
    /// </summary>
    [HideBasket]
    public class DeliveryAddressesView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_DeliveryAddresses;

        private DeliveryAddressesViewModel ViewModel => (DeliveryAddressesViewModel) base.ViewModel;
    }
}
