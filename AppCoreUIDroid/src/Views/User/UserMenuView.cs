/*
 * Builds the account menu. Each row gets a pressed-state background in the theme's background
 * color. The user-info row responds to clicks and shows its icon only when ShouldUpdateUserInfo is
 * true, and the contact row's label follows the third-party sign-in state. In this class, only the
 * user-info row gets a click handler, and it runs UpdateUserInfoCommand.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using AppCore.Extensions;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    public class UserMenuView : FragmentBase
    {
        private View _userInfoItem;

        protected override int LayoutId => Resource.Layout.User_Menu;

        protected override int InitialAdaFocusDelay => 500;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The theme color is read once and reused for every row, cast to int for
            // AddPressedBackgroundState.
            var color = ContextExtensions.GetThemeColor(Activity, Resource.Attribute.olo_color_background);

            var userInfoImage = view.FindViewById<ImageView>(Resource.Id.ImageViewIcon);
            
            _userInfoItem = view.FindViewById(Resource.Id.UserInfoItem);
            // When false, the row gets no pressed state and no click handler, and its icon is
            // hidden.
            if (ViewModel.ShouldUpdateUserInfo)
            {
                _userInfoItem.AddPressedBackgroundState((int) color);
                _userInfoItem.Click += UserInfoItem_Click;
                userInfoImage.Visibility = ViewStates.Visible;
            }
            else
            {
                userInfoImage.Visibility = ViewStates.Gone;
            }
            
            var contactOptionsItem = view.FindViewById<TextView>(Resource.Id.ContactOptionsItem);
            contactOptionsItem.AddPressedBackgroundState((int) color);
            // Uses the same third-party test as the contact-options screen's title, so the label
            // and that title agree.
            contactOptionsItem.Text = ViewModel.UserIsThirdPartyAuthenticated 
                ? GetLanguage("UserMenu_OrderingPreferencesLabel") 
                : GetLanguage("UserMenu_ContactPreferencesLabel");
            
            view.FindViewById(Resource.Id.PasswordItem)
                .AddPressedBackgroundState((int) color);
            view.FindViewById(Resource.Id.LogoutItem)
                .AddPressedBackgroundState((int) color);
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("UserMenu_Title");
        }

        private void UserInfoItem_Click(object sender, EventArgs e)
        {
            // The command is run with a null parameter.
            ViewModel.UpdateUserInfoCommand.Execute(null);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Removing a handler that was never added, when ShouldUpdateUserInfo was false, leaves
            // the event unchanged.
            _userInfoItem.Click -= UserInfoItem_Click;
        }

        private UserMenuViewModel ViewModel => (UserMenuViewModel) base.ViewModel;
    }
}
