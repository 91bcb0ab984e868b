/*
 * Android fragment for the vendor screen that offers notification when ordering becomes available.
 * Once loading completes, it sets a localized title. Through AddFocusCommand paired with the view
 * model's NotifyCommand, it moves focus to the email field when that command reports the
 * invalid-email code.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

using MvvmCross;
using MvvmCross.ViewModels;

using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Views;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;

using MvvmCross.Commands;

namespace AppCore.Droid.Views.Vendor
{
    public class NotifyOrderingAvailableView : FragmentBase
    {
        /// <summary>
        /// The as cast yields null when the base view model is of another type.
        /// </summary>
        private NotifyOrderingAvailableViewModel ViewModel
        {
            get => base.ViewModel as NotifyOrderingAvailableViewModel;
            set => base.ViewModel = value;
        }

        protected override int LayoutId => Resource.Layout.Vendor_NotifyOrderingAvailable;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            Title = GetLanguage("NotifyOrderingAvailable_Title");

            AddFocusCommand(
                errorCode =>
                {
                    if (errorCode == NotifyOrderingAvailableViewModel.InvalidEmail)
                        View.FindViewById(Resource.Id.EmailAddress).SetAdaFocus(360, true);
                },
                ViewModel.NotifyCommand);
        }
    }
}
