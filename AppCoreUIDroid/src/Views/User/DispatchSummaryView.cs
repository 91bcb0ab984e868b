using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Deliveries of an order, refreshed while the screen is open; a row opens its status.
    /// </summary>
    public class DispatchSummaryView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_DispatchSummary;

        private DispatchSummaryViewModel ViewModel => (DispatchSummaryViewModel) base.ViewModel;
    }
}
