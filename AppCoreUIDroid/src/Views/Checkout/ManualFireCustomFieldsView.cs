using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
    /// <summary>
    /// Custom fields the chosen handoff mode needs before a held order is released.
    /// </summary>
    public class ManualFireCustomFieldsView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_ManualFireCustomFields;

        private ManualFireCustomFieldsViewModel ViewModel => (ManualFireCustomFieldsViewModel) base.ViewModel;
    }
}
