using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Status of one delivery, with its call-to-action and call-store commands.
    /// </summary>
    public class DispatchStatusView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_DispatchStatus;

        private DispatchStatusViewModel ViewModel => (DispatchStatusViewModel) base.ViewModel;
    }
}
