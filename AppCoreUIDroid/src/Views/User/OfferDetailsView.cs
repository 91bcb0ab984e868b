/*
 * Shows an offer and applies it through ApplyOfferCommand. If applying it would replace something
 * already applied (a different reward or a coupon), it first asks for confirmation. Each conflict
 * opens a confirm dialog targeted at this fragment with its own request code. The answer comes
 * back through OnActivityResult, which dismisses the dialog and then either runs the command or
 * returns accessibility focus to the apply button. With no conflict the command runs at once, and
 * OnApplyOfferCommandFinished is handed to AddFocusCommand alongside it.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using AppCore.Extensions;
using AppCore.ViewModels.User;
using AppCoreUI.Droid.Dialogs;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MibeRex.Entities;

namespace AppCoreUI.Droid.Views.User
{
    public class OfferDetailsView : FragmentBase
    {
        /// <summary>
        /// The two request codes tell the dialogs apart, but OnActivityResult treats both the same
        /// way.
        /// </summary>
        private const int REQUEST_CODE_OFFER_ALREADY_APPLIED_WARNING_DIALOG = 20006;
        private const int REQUEST_CODE_COUPON_ALREADY_APPLIED_WARNING_DIALOG = 20007;

        /// <summary>
        /// Kept so OnActivityResult can dismiss the dialog. If the field is null there, the dialog
        /// is found by its tag instead.
        /// </summary>
        private ConfirmDialogFragment _applyOfferWarningDialog;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            view.FindViewById<TextView>(Resource.Id.ApplyOfferButton).Click += OnApplyOfferClicked;

            Title = GetLanguage("OfferDetails_Title");

            AddFocusCommand(OnApplyOfferCommandFinished, ViewModel.ApplyOfferCommand);
        }

        private void OnApplyOfferClicked(object sender, EventArgs e)
        {
            // The reward check comes first. When the applied reward has the same reference as this
            // offer, no reward warning is shown, and the coupon check still follows.
            if (ViewModel.CurrentlyAppliedReward != null && 
                ViewModel.CurrentlyAppliedReward.Reference != ViewModel.Offer.Reference)
            {
                var currentOffer = ViewModel.CurrentlyAppliedReward.Label;
                _applyOfferWarningDialog = ConfirmDialogFragment.GetInstanceWithTitle(GetLanguage("OfferDetails_ApplyOffer_ConfirmationTitle"),
                    GetLanguage("OfferDetails_ApplyOffer_RemoveAppliedOfferWarning", currentOffer),
                    GetLanguage("Button_Ok"),
                    GetLanguage("Button_Cancel"));
                _applyOfferWarningDialog.SetTargetFragment(this, REQUEST_CODE_OFFER_ALREADY_APPLIED_WARNING_DIALOG);
                // Both dialogs share one tag, which OnActivityResult uses as its fallback lookup.
                _applyOfferWarningDialog.Show(FragmentManager, "textInputDlg");
            }
            else if (ViewModel.IsCouponApplied) 
            {
                _applyOfferWarningDialog = ConfirmDialogFragment.GetInstanceWithTitle(GetLanguage("OfferDetails_ApplyOffer_ConfirmationTitle"),
                    GetLanguage("OfferDetails_ApplyOffer_RemoveCouponWarning"),
                    GetLanguage("Button_Ok"),
                    GetLanguage("Button_Cancel"));
                _applyOfferWarningDialog.SetTargetFragment(this, REQUEST_CODE_COUPON_ALREADY_APPLIED_WARNING_DIALOG);
                _applyOfferWarningDialog.Show(FragmentManager, "textInputDlg");
            }
            else
            {
                ViewModel.ApplyOfferCommand.Execute(null);
            }
        }

        private void SetAdaFocusOnApplyButton(bool canceled = false)
        {
            // View is null once the view is gone, and then nothing is focused.
            var applyButton = View?.FindViewById(Resource.Id.ApplyOfferButton);
            if (applyButton == null)
            {
                return;
            }

            if (canceled)
            {
                applyButton.DoubleSetAdaFocus();
                return;
            }

            applyButton.SetAdaFocus();
        }

        private void OnApplyOfferCommandFinished(int resultCode)
        {
            // A result code equal to Result.Ok selects the double-focus variant, and any other
            // code uses single focus.
            SetAdaFocusOnApplyButton(resultCode == (int) Android.App.Result.Ok);
        }

        protected override int LayoutId => Resource.Layout.User_OfferDetails;

        /// <summary>
        /// The hard cast throws InvalidCastException for any other view model type.
        /// </summary>
        private OfferDetailsViewModel ViewModel => (OfferDetailsViewModel) base.ViewModel;

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Other request codes fall through untouched.
            if (requestCode == REQUEST_CODE_OFFER_ALREADY_APPLIED_WARNING_DIALOG ||
                requestCode == REQUEST_CODE_COUPON_ALREADY_APPLIED_WARNING_DIALOG)
            {
                (_applyOfferWarningDialog ?? FragmentManager?.FindFragmentByTag("textInputDlg") as ConfirmDialogFragment)?.Dismiss();

                // Any result other than Ok, including a cancel, puts focus back on the apply
                // button with the double-focus variant.
                if (resultCode == (int) Android.App.Result.Ok)
                { 
                    ViewModel.ApplyOfferCommand.Execute(null);
                }
                else
                {
                    SetAdaFocusOnApplyButton(true);
                }
            }
        }
    }
}
