/*
 * Sub-menu fragment that takes its title from its view model once loading completes, casting the
 * base view model to SubMenuViewModel.
 */
using AppCore.ViewModels;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views
{
    public class SubMenuView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.SubMenu;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            Title = ViewModel.Title;
        }

        private SubMenuViewModel ViewModel => (SubMenuViewModel) base.ViewModel;
    }
}
