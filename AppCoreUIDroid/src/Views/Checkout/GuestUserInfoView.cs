/*
 * Shows the guest details screen: once the view exists, it sets the localized title and registers
 * the continue-guest-checkout command for focus handling.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCoreUI.DroidResources;
using System;
using AppCore.Annotations;

namespace AppCoreUI.Droid.Views.Checkout
{
    [HideBasket]
    public class GuestUserInfoView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_GuestUserInfo;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = GetLanguage("GuestUserInfo_Title");

            // Each tuple pairs an error constant from GuestUserInfoViewModel with the id of its
            // field (first name, last name, email); the list goes to AddFocusCommand with
            // ContinueGuestCheckoutCommand.
            AddFocusCommand(new List<Tuple<int, int>>
            {
                    Tuple.Create(GuestUserInfoViewModel.FirstNameError, Resource.Id.FirstName),
                    Tuple.Create(GuestUserInfoViewModel.LastNameError, Resource.Id.LastName),
                    Tuple.Create(GuestUserInfoViewModel.EmailError, Resource.Id.Email)
            }, (ViewModel as GuestUserInfoViewModel).ContinueGuestCheckoutCommand);
        }
    }
}
