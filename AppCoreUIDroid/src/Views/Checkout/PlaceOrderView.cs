/*
 * Checkout fragment for placing an order. After the view is created it finds two info icons, gives
 * the check-in icon a spoken description, and registers focus commands for the tip and place-order
 * actions. After loading it sets the title and wires each icon's click to a non-cancelable confirm
 * dialog. Each dialog targets this fragment with its own request code, so OnActivityResult can
 * return accessibility focus to the icon that opened it. OnDestroyView removes the click handlers.
 */
using System;

using AppCore.Annotations;
using AppCore.Extensions;
using AppCore.ViewModels.Checkout;

using AppCoreUI.Droid.Dialogs;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views.Generic;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCoreUI.DroidResources;

using MibeRex.Entities;

namespace AppCoreUI.Droid.Views.Checkout
{
    [HideBasket]
    public class PlaceOrderView : FragmentBase
    {
        /// <summary>
        /// Request codes passed with SetTargetFragment, so OnActivityResult can tell which dialog
        /// closed.
        /// </summary>
        private const int RequestCodeShowDispatchDescription = 100000;
        private const int RequestCodeShowManualFireTutorial = 100001;

        protected override int LayoutId => Resource.Layout.Checkout_PlaceOrder;

        private ImageView _dispatchDeliveryChargeDescription;
        private ImageView _checkInTutorial;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _dispatchDeliveryChargeDescription = view.FindViewById<ImageView>(Resource.Id.dispatch_deliverychargedescription);

            _checkInTutorial = view.FindViewById<ImageView>(Resource.Id.checkin_tutorial);
            _checkInTutorial.ContentDescription = ViewModel.Restaurant.GetAboutManualFire(ViewModel.Language);

            // OnTipActionFinished is registered against SetTipCommand. Its int argument is unused.
            AddFocusCommand(OnTipActionFinished, ViewModel.SetTipCommand);
            AddFocusCommand(Resource.Id.ButtonContainer, ViewModel.PlaceOrderCommand);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only the request code is read; the result code and data are ignored. The
            // null-conditional calls skip an icon that was never assigned.
            if (requestCode == RequestCodeShowDispatchDescription)
                _dispatchDeliveryChargeDescription?.DoubleSetAdaFocus();
            else if (requestCode == RequestCodeShowManualFireTutorial)
                _checkInTutorial?.DoubleSetAdaFocus();
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("PlaceOrder_Title");
            // Handlers attached here are detached in OnDestroyView. Both icons must have been
            // found in OnViewCreated, or this throws.
            _dispatchDeliveryChargeDescription.Click += ClickDispatchChargeDescription;
            _checkInTutorial.Click += ClickCheckInTutorial;
        }

        private void OnTipActionFinished(int ignored)
        {
            // A tip above zero stops here. Otherwise the add-tip button gets accessibility focus
            // after a 1000 ms delay.
            if (ViewModel.CurrentBasket.Tip > decimal.Zero)
                return; // user has added a tip. they know it exists

            // If the fragment has no view, or the button is missing, nothing is focused.
            var button = View?.FindViewById(Resource.Id.AddTipButton);
            button?.SetAdaFocus(focusDelay: 1000);
        }

        private void ClickDispatchChargeDescription(object sender, EventArgs e)
        {
            // A DeliveryMode built from the literal "dispatch" supplies the restaurant's wording
            // for dispatch, which is inserted into the dialog title.
            var dispatch = new DeliveryMode("dispatch");
            var friendlyDeliveryMode = dispatch.GetFriendlyDescription(ViewModel.Restaurant);
            var dialog = ConfirmDialogFragment.GetInstanceWithTitle(
                GetLanguage("PlaceOrder_AboutDispatch", friendlyDeliveryMode),
                GetLanguage("Dispatch_DeliveryChargeDescription"),
                "Ok"
            );
            // A non-cancelable dialog can't be dismissed by Back or by an outside touch. The
            // target fragment and request code let OnActivityResult restore focus to this icon.
            dialog.Cancelable = false;
            dialog.SetTargetFragment(this, RequestCodeShowDispatchDescription);
            dialog.Show(FragmentManager, "dispatchDeliveryChargeDescription");
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (_dispatchDeliveryChargeDescription != null)
                _dispatchDeliveryChargeDescription.Click -= ClickDispatchChargeDescription;

            if (_checkInTutorial != null)
                _checkInTutorial.Click -= ClickCheckInTutorial;
        }

        private void ClickCheckInTutorial(object sender, EventArgs e)
        {
            string checkInLabel = ViewModel.Restaurant.GetManualFireLabel(ViewModel.Language);
            var dialog = ConfirmDialogFragment.GetInstanceWithTitle(
                ViewModel.Restaurant.GetAboutManualFire(ViewModel.Language),
                GetLanguage("ManualFire_Tutorial"),
                "Ok"
            );
            dialog.Cancelable = false;
            // Uses the second request code, so focus returns to the check-in icon rather than the
            // dispatch icon.
            dialog.SetTargetFragment(this, RequestCodeShowManualFireTutorial);
            dialog.Show(FragmentManager, "checkInTutorial");
        }

        private PlaceOrderViewModel ViewModel => (PlaceOrderViewModel)base.ViewModel;
    }
}
