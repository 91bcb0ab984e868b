using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Handoff mode, time and delivery address of a new order.
    /// </summary>
    public class OrderSetupView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_OrderSetup;

        private OrderSetupViewModel ViewModel => (OrderSetupViewModel) base.ViewModel;
    }
}
