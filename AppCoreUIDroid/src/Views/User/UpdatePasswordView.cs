/*
 * Sets the screen title and registers the three password fields with AddFocusCommand, pairing each
 * error constant of UpdatePasswordViewModel with its field's resource id alongside
 * UpdatePasswordCommand.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Change-password form.
    /// </summary>
    public class UpdatePasswordView : FragmentBase
    {
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The base call comes first so the base class setup is done before the title and focus
            // commands are set.
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("UpdatePassword_Title");

            // The numbers pair each field with a code passed to AddFocusCommand, 0 to 2 for the
            // current, new and confirm password fields.
            AddFocusCommand(
                new[]
                {
                    Tuple.Create(UpdatePasswordViewModel.CurrentPasswordError, Resource.Id.Password),
                    Tuple.Create(UpdatePasswordViewModel.NewPasswordError, Resource.Id.NewPassword),
                    Tuple.Create(UpdatePasswordViewModel.ConfirmPasswordError, Resource.Id.ConfirmNewPassword)
                },
                ViewModel.UpdatePasswordCommand
            );
        }

        /// <summary>
        /// The User_UpdatePassword layout must contain the Password, NewPassword and
        /// ConfirmNewPassword ids that the focus pairs refer to.
        /// </summary>
        protected override int LayoutId => Resource.Layout.User_UpdatePassword;

        /// <summary>
        /// An explicit cast, so a view model of another type throws InvalidCastException here
        /// rather than giving null.
        /// </summary>
        private UpdatePasswordViewModel ViewModel => (UpdatePasswordViewModel) base.ViewModel;
    }
}
