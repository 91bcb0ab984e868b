using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Handoff modes to choose from when a held order is released.
    /// </summary>
    public class ManualFireHandoffChoicesView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_ManualFireHandoffChoices;

        private ManualFireHandoffChoicesViewModel ViewModel => (ManualFireHandoffChoicesViewModel) base.ViewModel;
    }
}
