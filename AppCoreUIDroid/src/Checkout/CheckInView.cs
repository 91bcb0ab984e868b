/*
 * Check-in screen fragment that shows the parking-location length text when its view is created
 * and sets its title once loading completes.
 */
using AppCore.ViewModels.Checkout;
using Android.OS;
using AppCore.Annotations;
using AppCoreUI.Droid.Views;
using Android.Views;
using Android.Widget;
using Android.Content;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Checkout
{
    [HideBasket]
    public class CheckInView : FragmentBase
    {
        private TextView _parkingLocationMaxLength;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _parkingLocationMaxLength = view.FindViewById<TextView>(Resource.Id.ParkingLocationMaxLength);
            // The view model's maximum length is passed as a format argument to the localized
            // text, so the view model must be set before OnViewCreated runs.
            _parkingLocationMaxLength.Text = GetLanguage("CheckIn_ParkingLocation_MaxLength", ViewModel.MaxParkingLocationLength);
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            Title = GetLanguage("CheckIn_Title");
        }

        protected override int LayoutId => Resource.Layout.Checkout_CheckIn;

        /// <summary>
        /// A hard cast, so a view model of another type throws on access.
        /// </summary>
        private CheckInViewModel ViewModel => (CheckInViewModel)base.ViewModel;
    }
}
