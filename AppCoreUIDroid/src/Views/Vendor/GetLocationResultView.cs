using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Views.Toolbars;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Vendor
{
    /// <summary>
    /// Location picker (for a basket transfer or feedback) with the same search as FindLocationsView.
    /// </summary>
    public class GetLocationResultView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Vendor_GetLocationResult;

        public override string ToolbarFragmentTag => nameof(FindLocationsToolbarFragment);

        // The toolbar reads the search and the view type from this screen's view model.
        public override OloFragmentBase CreateToolbarFragment() => new FindLocationsToolbarFragment { ViewModel = ViewModel };

        private GetLocationResultViewModel ViewModel => (GetLocationResultViewModel) base.ViewModel;
    }
}
