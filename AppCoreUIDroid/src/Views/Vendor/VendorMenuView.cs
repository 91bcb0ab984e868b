/*
 * Shows a location's menu categories; its only logic sets the title from the view model's
 * Restaurant name once loading completes.
 */
using AppCore.ViewModels.Vendor;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// A location's menu categories.
    /// </summary>
    public class VendorMenuView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Vendor_VendorMenu;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = ViewModel.Restaurant.Name;
        }

        /// <summary>
        /// The cast throws InvalidCastException if another view model type is attached.
        /// </summary>
        private VendorMenuViewModel ViewModel => (VendorMenuViewModel) base.ViewModel;
    }
}
