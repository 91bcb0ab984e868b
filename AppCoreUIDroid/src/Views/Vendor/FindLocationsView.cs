using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Views.Toolbars;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// Locations near the user or an address, as a list; the search bar and the list/map tabs are in the toolbar.
    /// </summary>
    public class FindLocationsView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Vendor_FindLocations;

        public override string ToolbarFragmentTag => nameof(FindLocationsToolbarFragment);

        // The toolbar reads the search and the view type from this screen's view model.
        public override OloFragmentBase CreateToolbarFragment() => new FindLocationsToolbarFragment { ViewModel = ViewModel };

        private FindLocationsViewModel ViewModel => (FindLocationsViewModel) base.ViewModel;
    }
}
