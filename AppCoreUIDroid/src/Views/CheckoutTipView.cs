/*
 * Checkout tip screen: the tip control is filled from the current basket, each payment option row
 * is wired to select its option, and the continue button copies the chosen tip to the view model
 * before running the continue command. Handlers added while loading are kept in a list so that
 * OnDestroyView can detach them.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.Annotations;
using AppCore.ViewModels.Checkout;
using Humanizer;
using AppCoreUI.Droid;
using AppCoreUI.Droid.Controls;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views
{
	[HideBasket]
	public class CheckoutTipView : FragmentBase
	{
		private  CheckoutTipViewModel ViewModel => (CheckoutTipViewModel)base.ViewModel;
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			_tipView = view.FindViewById<TipView>(Resource.Id.LinearLayoutTip);

			var buttonTextView = view.FindViewById<TextView>(Resource.Id.ButtonContainer);
			buttonTextView.Click += OnButtonClicked;
		}

		protected override void OnLoadingComplete()
		{
			base.OnLoadingComplete();

			Title = GetLanguage("CheckoutTip_Title");

			if (_tipView == null)
				return;

			_tipView.Value = ViewModel.CurrentBasket.Tip;
			_tipView.SuggestedTipPercentage = ViewModel.CurrentBasket.SuggestedTipPercentage;
			_tipView.SuggestedTipAmount = ViewModel.CurrentBasket.SuggestedTipAmount;
			_tipView.SubTotal = ViewModel.CurrentBasket.SubTotal;
		    var paymentOptionsLinearLayout = View.FindViewById<LinearLayout>(Resource.Id.PaymentOptionsContainer);
            if (paymentOptionsLinearLayout == null)
                return;

		    // Children are matched to ViewModel.PaymentOptions by index, so child i selects option
		    // i; the list needs at least as many entries as there are children.
		    for (int i = 0; i < paymentOptionsLinearLayout.ChildCount; i++)
		    {
		        // Declared inside the loop, so each handler captures its own option rather than
		        // the last one.
		        var paymentOption = ViewModel.PaymentOptions[i];
		        var handler = new EventHandler((sender, e) =>
		        {
		            ViewModel.SelectPaymentOptionCommand.Execute(paymentOption);
		        });
		        var paymentOptionView = paymentOptionsLinearLayout.GetChildAt(i);
		        paymentOptionView.Click += handler;
		        _tapHandlers.Add((paymentOptionView, handler));
		    }
		}

		public override void OnDestroyView()
		{
			var buttonTextView = View.FindViewById<TextView>(Resource.Id.ButtonContainer);
			buttonTextView.Click -= OnButtonClicked;

			foreach (var (view, handler) in _tapHandlers)
			    view.Click -= handler;

			_tapHandlers.Clear();

			base.OnDestroyView();
		}
		
		private List<(View view, EventHandler handler)> _tapHandlers = new List<(View, EventHandler)>();
		protected override int LayoutId => Resource.Layout.Checkout_TipView;

		private TipView _tipView;

		private void OnButtonClicked(object sender, EventArgs e)
		{
			// The tip is set first so the continue command sees the value entered in the tip
			// control.
			ViewModel.Tip = _tipView.Value;
			ViewModel.ContinueCommand.Execute(null);
		}
	}
}
