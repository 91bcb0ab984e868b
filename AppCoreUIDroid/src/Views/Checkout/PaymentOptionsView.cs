/*
 * Lists payment options and lets the user long-press a stored billing account or a newly added
 * card to remove it after confirming. The long-pressed position is saved in _selectedIndex,
 * carried through the confirmation dialog, and used in OnActivityResult to run
 * DeleteBillingAccountCommand. Afterwards focus moves to the item now at that position, clamped to
 * the last item, or to the title when no view is found. The long-click handler and the adapter
 * observer are attached in OnResume and detached in OnPause, so they act only while the fragment
 * is resumed.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.ViewModels.Checkout;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;
using Java.Lang;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Dialogs;
using System;
using AppCore.Annotations;
using AppCore.ViewModels.Adapters.Checkout;

namespace AppCoreUI.Droid.Views.Checkout
{
    [HideBasket]
    public class PaymentOptionsView : FragmentBase
    {
        private const int REQUEST_CODE_REMOVE_BILLING_ACCOUNT_DIALOG = 24598;
        /// <summary>
        /// Means no long-pressed position is pending. _selectedIndex holds this value after
        /// OnCreate and after each focus move.
        /// </summary>
        private const int UnknownIndex = -1;

        private ListView _paymentOptions;
        /// <summary>
        /// Sends both changed and invalidated adapter notifications to OnDataSetChanged.
        /// </summary>
        private OloDataSetObserver _dataObserver;
        private int _selectedIndex;

        private PaymentOptionsViewModel ViewModel => (PaymentOptionsViewModel)base.ViewModel;

        protected override int LayoutId => Resource.Layout.Checkout_PaymentOptions;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _selectedIndex = UnknownIndex;
            _dataObserver = new OloDataSetObserver
            {
                OnDataSetChanged = OnDataSetChanged,
                OnDataSetInvalidated = OnDataSetChanged
            };
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Title = Language.GetText("PaymentOptions_Title");

            _paymentOptions = view.FindViewById<ListView>(Resource.Id.ListView);

            AddFocusCommand(Resource.Id.ButtonContainer, ViewModel.ContinueCommand);
            // Pairs OnDeleteCommandFinished with the delete command; its int parameter is ignored.
            AddFocusCommand(OnDeleteCommandFinished, ViewModel.DeleteBillingAccountCommand);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The list's adapter must already be set when OnResume runs, because the observer is
            // registered on it.
            _paymentOptions.ItemLongClick += OnItemLongClicked;
            _paymentOptions.Adapter.RegisterDataSetObserver(_dataObserver);
        }

        public override void OnPause()
        {
            base.OnPause();

            _paymentOptions.ItemLongClick -= OnItemLongClicked;
            _paymentOptions.Adapter.UnregisterDataSetObserver(_dataObserver);
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            // Shows RemainingBalance through the "StringFormat" converter, using the localized
            // format text.
            CreateBindingSet()
                .Bind(View.FindViewById<TextView>(Resource.Id.RemainingBalance))
                    .For(text => text.Text)
                    .To(vm => ((PaymentOptionsViewModel) vm).RemainingBalance)
                        .WithConversion("StringFormat", Language.GetText("PaymentOptions_Format"))
                .Apply();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == REQUEST_CODE_REMOVE_BILLING_ACCOUNT_DIALOG)
            {
                if (resultCode == (int) Result.Ok)
                {
                    // The position saved by OnItemLongClicked comes back as an Integer and indexes
                    // PaymentOptions, so it assumes the list has not changed since the long press.
                    var index = (int) (Integer) data.GetSerializableExtra(ConfirmDialogFragment.ResultUserData);
                    ViewModel.DeleteBillingAccountCommand.Execute(ViewModel.PaymentOptions[index]);
                }
                else
                {
                    // On cancel, focus returns to the long-pressed item.
                    SetAdaFocusAfterDeleteAction(actionCanceled: true);
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Moves focus only when the adapter's count already equals the view model's option count
        /// and a position is pending; otherwise OnDataSetChanged handles it.
        /// SetAdaFocusAfterDeleteAction clears the pending position, so focus moves at most once
        /// per removal.
        /// </summary>
        private void OnDeleteCommandFinished(int ignored = UnknownIndex)
        {
            if (_paymentOptions.Adapter.Count != ViewModel.PaymentOptions.Count || _selectedIndex == UnknownIndex)
            {
                return;
            }

            SetAdaFocusAfterDeleteAction();
        }

        /// <summary>
        /// Ordinary data changes with no pending position are ignored.
        /// </summary>
        private void OnDataSetChanged()
        {
            if (_selectedIndex == UnknownIndex)
            {
                return;
            }

            SetAdaFocusAfterDeleteAction();
        }

        /// <summary>
        /// Clears the pending position first, so a later caller finds nothing to do. If the removed
        /// item was the last one, the index is clamped. For example, removing index 3 of 4 leaves 3
        /// items, so index becomes 2. With an empty list the index becomes -1.
        /// </summary>
        private void SetAdaFocusAfterDeleteAction(bool actionCanceled = false)
        {
            var index = _selectedIndex;
            _selectedIndex = UnknownIndex;

            var numberOfItems = ViewModel.PaymentOptions.Count;
            if (index >= numberOfItems)
            {
                index = numberOfItems - 1;
            }

            var view = _paymentOptions.GetViewForPosition(index);
            if (view != null)
            {
                if (actionCanceled)
                {
                    // A cancelled removal uses DoubleSetAdaFocus; after a deletion, focus is set
                    // with a 360 ms delay instead.
                    view.DoubleSetAdaFocus();
                }
                else
                {
                    view.SetAdaFocus(focusDelay: 360);
                }
            }
            else
            {
                // With no view at that position, the title gets focus, and on cancel it gets focus
                // a second time.
                SetAdaFocusOnTitle();
                if (actionCanceled)
                {
                    SetAdaFocusOnTitle();
                }
            }
        }

        /// <summary>
        /// Every long press records its position, but only billing-account, new gift card and new
        /// credit card options open the removal dialog.
        /// </summary>
        private void OnItemLongClicked(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            _selectedIndex = e.Position;
            var option = ViewModel.PaymentOptions[e.Position];
            if (option is PayWithBillingAccountOption || option is PayWithNewGiftCardAccountOption ||
                option is PayWithNewCreditCardAccountOption)
            {
                var dialog =
                    ConfirmDialogFragment.GetInstance(Language.GetText("PaymentOptions_Remove_Template", option.Description),
                        Language.GetText("PaymentOptions_Remove"), Language.GetText("PaymentOptions_Cancel"), null, new Integer(e.Position));
                dialog.SetTargetFragment(this, REQUEST_CODE_REMOVE_BILLING_ACCOUNT_DIALOG);
                dialog.Show(FragmentManager, "removeBillingAccountDlg");
            }
        }
    }
}
