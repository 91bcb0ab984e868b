/*
 * Shows one location's name and address; its only logic sets the screen title from the view
 * model's Restaurant once loading completes.
 */
using AppCore.Annotations;
using AppCore.ViewModels.Vendor;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// A location's name and address.
    /// </summary>
    [HideBasket]
    public class VendorLocationView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Vendor_VendorLocation;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            // A null Restaurant at this point throws a NullReferenceException.
            Title = ViewModel.Restaurant.Name;
        }

        private VendorLocationViewModel ViewModel => (VendorLocationViewModel) base.ViewModel;
    }
}
