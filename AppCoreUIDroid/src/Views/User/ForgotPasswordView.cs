/*
 * Shows the forgot-password screen. Once loading completes, it sets the title and hands the Email
 * field to AddFocusCommand together with ResetPasswordCommand.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AppCore.Annotations;

namespace AppCoreUI.Droid.Views.User
{
    [HideBasket]
    public class ForgotPasswordView : FragmentBase
    {
        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("ForgotPassword_Title");

            // The Email field is looked up after loading completes, not at view creation.
            AddFocusCommand(View.FindViewById(Resource.Id.Email), ViewModel.ResetPasswordCommand);
        }

        protected override int LayoutId => Resource.Layout.User_ForgotPassword;

        private ForgotPasswordViewModel ViewModel => (ForgotPasswordViewModel) base.ViewModel;
    }
}
