/*
 * Shows the current basket as a fragment: the wanted time, the delivery mode, an optional delivery
 * address, one inflated row per product, and the applied rewards. OnViewCreated looks up the views
 * and pairs view-model commands with views or callbacks through AddFocusCommand. OnLoadingComplete
 * fills the UI and subscribes to view-model property changes, which refill it when the basket or
 * loyalty scheme arrives later, and OnDestroyView unsubscribes. Each product row gets a long-click
 * handler that opens a removal confirmation dialog, and a click handler only in "orderahead" mode.
 * The dialog's answer returns through OnActivityResult, matched by request code, and per-row
 * handlers are kept by row index so CleanHandlers can detach them.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.Annotations;
using AppCore.Converters;
using AppCore.Extensions;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using AppCoreUI.Droid.Accessibility;
using AppCoreUI.Droid.Dialogs;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using MibeRex.Entities;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AppCoreUI.Droid.Views.Checkout
{
    [HideBasket]
    public class BasketView : FragmentBase
    {
        /// <summary>
        /// Request code given to SetTargetFragment for the remove-product confirmation dialog and
        /// matched in OnActivityResult.
        /// </summary>
        private const int REQUEST_CODE_REMOVE_ITEM = 20010;
        /// <summary>
        /// Id used when no specific product is known, so OnRemoveProductActionFinished falls back
        /// to the first row unless some row carries this tag.
        /// </summary>
        private const int UnknownProductId = -1;
        /// <summary>
        /// Request code for the manual-fire tutorial dialog; its result only returns focus to the
        /// tutorial icon.
        /// </summary>
        private const int RequestCodeShowManualFireTutorial = 20015;

        /// <summary>
        /// One converter instance serves every row; UpdateUIFromBasket calls Convert directly with
        /// the product instead of going through a binding.
        /// </summary>
        private readonly BasketProductDescriptionValueConverter _productDescriptionConverter = new BasketProductDescriptionValueConverter();
        private readonly BasketProductNameValueConverter _productNameConverter = new BasketProductNameValueConverter();
        private const string FRAGMENT_TAG_APPLY_REWARD_OVER_COUPON_DIALOG = "applyRewardOverCouponDialog";

        private TextView _textAppliedRewards;
        private TextView _buttonRewards;

        private TextView _deliveryAddressDescription;
        private TextView _deliveryModeDescription;
        private TextView _wantedTimeDescription;

        private LinearLayout _deliveryModeContainer;
        private LinearLayout _wantedTimeContainer;
        private LinearLayout _deliveryAddressContainer;
        private LinearLayout _productList;
        private LinearLayout _rewardsContainer;

        private View _couponInfo;
        private TextView _checkoutButton;
        private ImageView _checkInTutorial;
        private ImageView _dispatchDeliveryChargeDescription;

        /// <summary>
        /// Delegates attached to product rows, keyed by the row's position in _productList, so
        /// CleanHandlers can detach exactly the same instances. Click entries exist only for rows
        /// built in "orderahead" mode.
        /// </summary>
        private Dictionary<int, EventHandler> _clickHandlers = new Dictionary<int, EventHandler>();
        private Dictionary<int, EventHandler<View.LongClickEventArgs>> _longClickHandlers = new Dictionary<int, EventHandler<View.LongClickEventArgs>>();

        private BasketViewModel ViewModel => (BasketViewModel)base.ViewModel;

        protected override int LayoutId => Resource.Layout.Checkout_Basket;


        /// <summary>
        /// ViewModel.Restaurant must already be set here, because the tutorial icon's content
        /// description is read from it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The coupon area is announced to accessibility services as a button, and tapping it
            // runs ModifyCouponCommand.
            _couponInfo = view.FindViewById(Resource.Id.CouponInfo);
            _couponInfo.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new ButtonTypeDecorator()));
            _couponInfo.Click += OnCouponInfoClicked;

            _productList = View.FindViewById<LinearLayout>(Resource.Id.LinearLayoutItems);
            _wantedTimeContainer = view.FindViewById<LinearLayout>(Resource.Id.WantedTimeContainer);
            _wantedTimeDescription = view.FindViewById<TextView>(Resource.Id.WantedTimeDescription);
            _deliveryModeContainer = view.FindViewById<LinearLayout>(Resource.Id.DeliveryModeContainer);
            _deliveryModeDescription = view.FindViewById<TextView>(Resource.Id.DeliveryModeDescription);
            _deliveryAddressContainer = view.FindViewById<LinearLayout>(Resource.Id.DeliveryAddressContainer);
            _deliveryAddressDescription = view.FindViewById<TextView>(Resource.Id.DeliveryAddressDescription);
            _buttonRewards = View.FindViewById<TextView>(Resource.Id.ButtonRewards);
            _rewardsContainer = View.FindViewById<LinearLayout>(Resource.Id.RewardsContainer);
            _checkInTutorial = view.FindViewById<ImageView>(Resource.Id.checkin_tutorial);
            _checkInTutorial.ContentDescription = ViewModel.Restaurant.GetAboutManualFire(ViewModel.Language);
            _checkInTutorial.Click += ClickCheckInTutorial;
            _dispatchDeliveryChargeDescription = view.FindViewById<ImageView>(Resource.Id.dispatch_deliverychargedescription);
            _checkoutButton = view.FindViewById<TextView>(Resource.Id.ButtonContainer);

            // Both lambdas ignore their argument. The loyalty callback focuses the rewards button
            // with a 500 ms delay. The remove callback passes the sentinel id, so focus goes to
            // the first remaining row or to the subtotal row.
            AddFocusCommand(_ => OnRewardsActionFinished(focusDelay: 500), ViewModel.LoyaltyCommand);
            AddFocusCommand(_ => OnRemoveProductActionFinished(productId: UnknownProductId), ViewModel.RemoveProductCommand);
            // The remaining calls pair a view with each command.
            AddFocusCommand(_checkoutButton, ViewModel.CheckoutCommand);
            AddFocusCommand(_dispatchDeliveryChargeDescription, ViewModel.DisplayCustomerHandoffChargeInfoCommand);
            AddFocusCommand(_deliveryModeContainer, ViewModel.OrderTypeCommand);
            AddFocusCommand(_deliveryAddressContainer, ViewModel.ListAddressesCommand);
            AddFocusCommand(_wantedTimeContainer, ViewModel.TimeWantedCommand);
            AddFocusCommand(_couponInfo, ViewModel.ModifyCouponCommand);
        }

        private void OnRewardsActionFinished(int focusDelay = 0)
        {
            _buttonRewards.SetAdaFocus(focusDelay: focusDelay);
        }

        /// <summary>
        /// Chooses where focus lands after a removal attempt: the subtotal row when no rows are
        /// left, otherwise the row tagged with productId, otherwise the first row. For example,
        /// cancelling removal of product 42 focuses row 42, while the sentinel -1 focuses row 0.
        /// </summary>
        private void OnRemoveProductActionFinished(long productId = UnknownProductId)
        {
            if (_productList.ChildCount == 0)
            {
                //Focus on Subtotal row because it's the last row available
                View.FindViewById<TableRow>(Resource.Id.SubtotalRow).SetAdaFocus(focusDelay: 360);
                return;
            }

            // FindViewWithTag returns null when no row matches, which triggers the first-row
            // fallback.
            var removedView = _productList.FindViewWithTag(productId) ?? _productList.GetChildAt(0);
            removedView.SetAdaFocus(focusDelay: 360);
        }

        private void OnCouponInfoClicked(object sender, EventArgs e)
        {
            ViewModel.ModifyCouponCommand.Execute();
        }

        /// <summary>
        /// The subscription comes after the first fill, so property changes trigger refreshes only
        /// once loading has completed.
        /// </summary>
        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = GetLanguage("Basket_Title");

            UpdateUIFromBasket();
            UpdateRewardsUI();

            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }


        /// <summary>
        /// Detaches the handlers this class attached itself, including the per-row ones, so the
        /// destroyed views no longer call back into the fragment.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            _checkInTutorial.Click -= ClickCheckInTutorial;
            _couponInfo.Click -= OnCouponInfoClicked;

            CleanHandlers();
        }


        /// <summary>
        /// Both branches require a non-null basket. A CurrentBasket change refreshes both sections,
        /// while a LoyaltyScheme change refreshes only the rewards.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            //The basket may be loaded after this fragment UI is already created.
            //When the basket is actually loaded, it's necessary to then update the UI.
            if (args.PropertyName == nameof(ViewModel.CurrentBasket) && ViewModel.CurrentBasket != null)
            {
                UpdateUIFromBasket();
                UpdateRewardsUI();
            }

            //This is needed because we need to display and apply the Basket's current LoyaltyScheme.
            //This happens in an async way, hence the need to subscribe to property changed and update rewards UI.
            if (args.PropertyName == nameof(ViewModel.LoyaltyScheme) && ViewModel.CurrentBasket != null)
            {
                UpdateRewardsUI();
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the rewards container shows in either of two
        /// cases. In the first, the restaurant supports loyalty, a scheme and a user exist, and the
        /// offers inbox is off. In the second, the offers inbox is on and the basket has at least
        /// one applied reward. Otherwise the container is set to Gone, so it takes no layout space.
        /// </summary>
        private void UpdateRewardsUI()
        {
            if (ViewModel.Restaurant != null && ViewModel.Restaurant.SupportsLoyalty && ViewModel.LoyaltyScheme != null &&
                ViewModel.CurrentUser != null && !ViewModel.Configuration.SupportsOffersInbox ||
                ViewModel.Configuration.SupportsOffersInbox && ViewModel.CurrentBasket != null && ViewModel.CurrentBasket.AppliedRewards.Any())
            {
                _rewardsContainer.Visibility = ViewStates.Visible;
                // The applied-rewards text view is looked up on each refresh rather than cached in
                // OnViewCreated.
                _textAppliedRewards = View.FindViewById<TextView>(Resource.Id.TextAppliedRewards);
                _textAppliedRewards.Text = GetAppliedRewardsDescriptions();
            }
            else
            {
                if (_rewardsContainer.Visibility == ViewStates.Visible)
                {
                    _rewardsContainer.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Joins reward labels with a comma and a space, for example "A, B". With no applied
        /// rewards the result is an empty string.
        /// </summary>
        private string GetAppliedRewardsDescriptions()
        {
            var descriptions = new List<string>();
            foreach (var reward in ViewModel.CurrentBasket.AppliedRewards)
            {
                descriptions.Add(reward.Label);
            }

            return string.Join(", ", descriptions);
        }

        /// <summary>
        /// Walks the current rows and detaches whatever handlers are stored under each row's index,
        /// removing those entries. This must run before RemoveAllViews: after that, ChildCount is 0
        /// and the loop would reach no rows.
        /// </summary>
        private void CleanHandlers()
        {
            for (int i = 0; i < _productList.ChildCount; i++)
            {
                var view = _productList.GetChildAt(i);
                if (_clickHandlers.ContainsKey(i))
                {
                    view.Click -= _clickHandlers[i];
                    _clickHandlers.Remove(i);
                }

                if (_longClickHandlers.ContainsKey(i))
                {
                    view.LongClick -= _longClickHandlers[i];
                    _longClickHandlers.Remove(i);
                }
            }
        }

        /// <summary>
        /// Does nothing until the views are found, loading has finished and a basket exists. Calls
        /// from OnLoadingComplete or property changes that come too early simply return.
        /// </summary>
        private void UpdateUIFromBasket()
        {
            if (_wantedTimeContainer == null || _deliveryModeContainer == null || _productList == null || ViewModel.IsLoading || ViewModel.CurrentBasket == null)
            {
                return;
            }

            _wantedTimeDescription.Text = ViewModel.CurrentBasket.GetFriendlyTimeDescription(ViewModel.Language, ViewModel.Restaurant);
            _deliveryModeDescription.Text = ViewModel.CurrentBasket.DeliveryMode.GetFriendlyDescription(ViewModel.Restaurant);

            // The address row is shown only for delivery modes that need an address. It shows a
            // prompt until an address is chosen.
            _deliveryAddressContainer.Visibility = ViewModel.CurrentDeliveryModeRequiresAddress ? ViewStates.Visible : ViewStates.Gone;
            _deliveryAddressDescription.Text = ViewModel.CurrentBasket.DeliveryAddress == null
                ? GetLanguage("Basket_SelectAddress")
                : ViewModel.CurrentBasket.DeliveryAddress.StreetAddress;

            // Detaches handlers while the old rows still exist, removes those rows, then rebuilds
            // them with index restarting at 0, so the dictionary keys match the new positions.
            CleanHandlers();
            _productList.RemoveAllViews();
            var index = 0;
            foreach (var product in ViewModel.CurrentBasket.Products)
            {
                var singleProduct = product;
                // Tapping a row opens product editing, but only in "orderahead" mode; in any other
                // mode the row is made non-clickable.
                EventHandler clickHandler = (s, e) => ViewModel.EditProductCommand.Execute(singleProduct);

                var itemView = this.BindingInflate(Resource.Layout.Checkout_Basket_Item, null);
                if (ViewModel.CurrentBasket.Mode == "orderahead")
                {
                    itemView.Click += clickHandler;

                    _clickHandlers.Add(index, clickHandler);
                }
                else
                {
                   itemView.Clickable = false;
                }

                // A long press asks the user to confirm removal. The product id, wrapped in a
                // Java.Lang.Long, travels as the dialog's user data and comes back to
                // OnActivityResult under REQUEST_CODE_REMOVE_ITEM.
                EventHandler<View.LongClickEventArgs> longClickHandler = (sender, e) =>
                {
                    var dialog = ConfirmDialogFragment.GetInstance(GetLanguage("Basket_RemoveProductPrompt", singleProduct.Name),
                        GetLanguage("Basket_DialogRemovePrompt"), GetLanguage("Basket_DialogCancelPrompt"), null, new Java.Lang.Long(singleProduct.Id));
                    dialog.SetTargetFragment(this, REQUEST_CODE_REMOVE_ITEM);
                    dialog.Show(FragmentManager, "removeItemDlg");
                };
                itemView.LongClick += longClickHandler;

                _longClickHandlers.Add(index, longClickHandler);

                itemView.FindViewById<TextView>(Resource.Id.TextViewDescription).Text = (string)_productDescriptionConverter.Convert(product, null, null, null);
                itemView.FindViewById<TextView>(Resource.Id.TextViewProductName).Text = (string)_productNameConverter.Convert(product, null, null, null);

                // Tagging the row with the product id lets OnRemoveProductActionFinished find it
                // again through FindViewWithTag.
                itemView.Tag = singleProduct.Id;

                itemView.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new ButtonTypeDecorator()));
                _productList.AddView(itemView);

                index++;
            }
        }

        /// <summary>
        /// Shows the restaurant's manual-fire text in a dialog with a single "Ok" button.
        /// Cancelable is false, so the dialog cannot be dismissed by pressing back or touching
        /// outside it.
        /// </summary>
        private void ClickCheckInTutorial(object sender, EventArgs e)
        {
            var dialog = ConfirmDialogFragment.GetInstanceWithTitle(ViewModel.Restaurant.GetAboutManualFire(ViewModel.Language),
                                                                    GetLanguage("ManualFire_Tutorial"), "Ok");
            dialog.Cancelable = false;
            dialog.SetTargetFragment(this, RequestCodeShowManualFireTutorial);
            dialog.Show(FragmentManager, "checkInTutorial");
        }

        /// <summary>
        /// Request codes not listed here are ignored.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            switch (requestCode)
            {
                case REQUEST_CODE_REMOVE_ITEM:
                    OnRemoveItemDialogFinished(resultCode, data);
                    break;

                case RequestCodeShowManualFireTutorial:
                    _checkInTutorial?.DoubleSetAdaFocus();
                    break;
            }
        }

        /// <summary>
        /// Reads back the product id stored by the long-click handler. On Ok, it removes the
        /// product with that id; Single throws unless exactly one product matches. On any other
        /// result, focus returns to that product's row.
        /// </summary>
        private void OnRemoveItemDialogFinished(int resultCode, Intent data)
        {
            var productId = (long)(Java.Lang.Long)data.GetSerializableExtra(ConfirmDialogFragment.ResultUserData);
            if (resultCode == (int)Result.Ok)
            {
                ViewModel?.RemoveProductCommand.Execute(ViewModel.CurrentBasket?.Products?.Where(prod => prod.Id == productId).Single());
                return;
            }

            OnRemoveProductActionFinished(productId);
        }
    }
}
