using AppCore.Annotations;
using AppCore.ViewModels.Vendor;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// Filter options for the location results; each row toggles one option.
    /// </summary>
    [HideBasket]
    public class LocationFilterView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Vendor_LocationFilter;

        private LocationFilterViewModel ViewModel => (LocationFilterViewModel) base.ViewModel;
    }
}
