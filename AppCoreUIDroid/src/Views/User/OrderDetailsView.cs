/*
 * Shows one order's details through OrderDisplayViewBase, adding only its layout id and a title
 * set when loading completes.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AppCore;
using AppCore.ViewModels.User;
using AppCoreUI.Droid.Views.Checkout;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views.User
{
    public class OrderDetailsView : OrderDisplayViewBase
    {
        protected override int LayoutId => Resource.Layout.User_OrderDetails;

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("OrderDetails_Title");
        }

        /// <summary>
        /// The as cast yields null when the base view model is of another type.
        /// </summary>
        private OrderDetailsViewModel ViewModel => base.ViewModel as OrderDetailsViewModel;
    }
}
