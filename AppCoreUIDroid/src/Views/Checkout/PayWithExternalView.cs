/*
 * Payment option screen that takes all its behaviour from PaymentOptionViewBase and only supplies
 * the Checkout_PayWithExternal layout.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using AppCore.ViewModels.Checkout;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views.Generic;
using AppCoreUI.DroidResources;
using Plugin.CurrentActivity;

namespace AppCoreUI.Droid.Views.Checkout
{
    public class PayWithExternalView : PaymentOptionViewBase
    {
        protected override int LayoutId => Resource.Layout.Checkout_PayWithExternal;
    }
}
