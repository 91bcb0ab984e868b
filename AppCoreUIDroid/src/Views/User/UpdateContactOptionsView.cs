/*
 * Shows contact-option settings. The ButtonContainer id goes to AddFocusCommand with
 * UpdateOptionsCommand, and the title depends on whether the user signed in through a third party.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    public class UpdateContactOptionsView : FragmentBase
    {
        private UpdateContactOptionsViewModel ViewModel => (UpdateContactOptionsViewModel) base.ViewModel;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            AddFocusCommand(Resource.Id.ButtonContainer,
                ViewModel.UpdateOptionsCommand
            );
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            // Third-party-authenticated users get the ordering-preferences title and all others
            // the contact-preferences title, matching the user menu's label for this screen.
            Title = ViewModel.UserIsThirdPartyAuthenticated 
                ? GetLanguage("UpdateContactOptions_Title_OrderingPreferences") 
                : GetLanguage("UpdateContactOptions_Title_ContactPreferences");
        }

        protected override int LayoutId => Resource.Layout.User_UpdateContactOptions;
    }
}
