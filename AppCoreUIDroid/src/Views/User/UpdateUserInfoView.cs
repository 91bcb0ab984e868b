/*
 * Edits the user's email, first name and last name. The title is set at view creation, and
 * UpdateInfoCommand is handed to AddFocusCommand with a table that pairs each error constant of
 * the view model with the id of its field.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppCore.Annotations;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    public class UpdateUserInfoView : FragmentBase
    {
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("UpdateUserInfo_Title");

            // Each error constant maps to the field of the same name: EmailError to Email,
            // FirstNameError to FirstName and LastNameError to LastName, as on the login screen.
            AddFocusCommand(
                new[]
                {
                    Tuple.Create(UpdateUserInfoViewModel.EmailError, Resource.Id.Email),
                    Tuple.Create(UpdateUserInfoViewModel.FirstNameError, Resource.Id.FirstName),
                    Tuple.Create(UpdateUserInfoViewModel.LastNameError, Resource.Id.LastName)
                },
                ViewModel.UpdateInfoCommand
            );
        }

        protected override int LayoutId => Resource.Layout.User_UpdateUserInfo;

        /// <summary>
        /// The hard cast throws InvalidCastException for any other view model type.
        /// </summary>
        private UpdateUserInfoViewModel ViewModel => (UpdateUserInfoViewModel) base.ViewModel;
    }
}
