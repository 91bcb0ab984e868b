/*
 * Main menu fragment hosted in the app container's MainMenuFrame, with no toolbar and not added to
 * the back stack. When its view is created it subscribes to menu-opened messages and to view-model
 * property changes, and it removes both when the view is destroyed. When the menu opens it logs an
 * event and moves accessibility focus to the first menu entry. Showing version info hides the
 * bottom image, and hiding it shows the image again.
 */
using Android.OS;
using Android.Views;
using AppCore.Messaging.Messages;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using System.ComponentModel;

namespace AppCoreUI.Droid
{
    [MvxFragmentPresentation(ActivityHostViewModelType = typeof(AppContainerViewModel))]
    public class MainMenuFragment : FragmentBase<MainMenuViewModel>, IMvxOverridePresentationAttribute
    {
        MvxSubscriptionToken _mainMenuOpenedToken;

        /// <summary>
        /// Preserve keeps the linker from removing this parameterless constructor.
        /// </summary>
        [Preserve]
        public MainMenuFragment()
        {
        }

        protected override int PresentationContentFrameId => Resource.Id.MainMenuFrame;

        protected override bool PresentationAddToBackStack => false;

        protected override int LayoutId => Resource.Layout.MainMenu;

        protected override int BottomImageResourceId => Resource.Drawable.mainmenu_bottom;

        public override string ToolbarFragmentTag
        {
            get
            {
                // A fixed tag; CreateToolbarFragment returns null, so no toolbar is created.
                return "MainMenuHasNoToolbar";
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The token is kept so OnDestroyView can unsubscribe; it stays null when there is no
            // view model or messenger.
            _mainMenuOpenedToken = ViewModel?.Messenger?.SubscribeOnMainThread<MainMenuOpenedMessage>(OnMainMenuOpened);

            var viewModel = ViewModel;
            viewModel.UnhandledMenuItem += (sender, menuItem) =>
            {
            };
            // Paired with the removal in OnDestroyView, so a recreated view does not add a second
            // handler.
            viewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        public override OloFragmentBase CreateToolbarFragment() => null;

        public override void SetInitialAdaFocus() { }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            // The token is cleared after unsubscribing, so a second destroy does not try again.
            if(_mainMenuOpenedToken != null)
            {
                ViewModel?.Messenger?.Unsubscribe<MainMenuOpenedMessage>(_mainMenuOpenedToken);
                _mainMenuOpenedToken = null;
            }
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ViewModel.ShowsVersionInfo))
            {
                if(ViewModel.ShowsVersionInfo)
                {
                    HideBottomImage();
                }
                else
                {
                    ShowBottomImage();
                }
            }
        }

        private void OnMainMenuOpened(MainMenuOpenedMessage message)
        {
            ViewModel.LogEvent("MainMenu", "Opened", "", null);

            // With no fragment view the whole chain gives null, and an empty list also gives null
            // from GetChildAt; both cases return early.
            var selectedItem = View?.FindViewById<ViewGroup>(Resource.Id.MainMenuList).GetChildAt(0);
            if (selectedItem == null)
                return;

            selectedItem.SetAdaFocus(360);
        }

        /// <summary>
        /// Hides the base ViewModel with the menu type; the getter casts, and the setter writes
        /// through to the base.
        /// </summary>
        new MainMenuViewModel ViewModel
        {
            get { return (MainMenuViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
