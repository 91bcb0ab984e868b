/*
 * Checkout fragment that collects a phone number. Once the view exists it finds the input, sets a
 * hint chosen by the accessibility setting, and opens the keyboard unless touch exploration is on.
 * While the fragment is resumed, the keyboard's Done action runs CollectNumberCommand. After
 * loading, it sets the title and registers the input with the same command through
 * AddFocusCommand.
 */
using AppCore.Annotations;
using AppCore.ViewModels.Checkout;

using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views.Generic;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Checkout
{
	[HideBasket]
	public class CollectPhoneNumberView : FragmentBase
	{
		protected override int LayoutId => Resource.Layout.Checkout_CollectPhoneNumber;

		private EditText _phoneNumber;

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
            _phoneNumber = view.FindViewById<EditText>(Resource.Id.phoneinput);
			// IsAdaEnabled selects the alternate hint text key.
			_phoneNumber.Hint = GetLanguage(IsAdaEnabled ? "Phone_NumberHint_Ada" : "Phone_NumberHint");
			if (!ViewModel.AccessibilityManager.IsTouchExploreEnabled)
				_phoneNumber.ShowSoftInput(); // only pop the keyboard when the user is not voice-contolling us
		}

		public override void OnResume()
		{
			base.OnResume();

			// Subscribing here pairs each subscription with the removal in OnPause, so repeated
			// resume cycles don't stack handlers.
			_phoneNumber.EditorAction += HandleReturn;
		}

		public override void OnPause()
		{
			base.OnPause();

			_phoneNumber.EditorAction -= HandleReturn;
		}

        private void HandleReturn(object sender, TextView.EditorActionEventArgs args)
        {
           // Other IME actions are ignored. The fragment itself is passed as the command
           // parameter.
           if (args.ActionId == ImeAction.Done)
               ViewModel.CollectNumberCommand.Execute(this);
        }

        protected override void OnLoadingComplete()
		{
			base.OnLoadingComplete();

			Title = GetLanguage("Phone_Title");
			AddFocusCommand(_phoneNumber, ViewModel.CollectNumberCommand);
		}

        private CollectPhoneNumberViewModel ViewModel => (CollectPhoneNumberViewModel) base.ViewModel;
	}
}
