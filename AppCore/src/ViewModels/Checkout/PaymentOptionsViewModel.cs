/*
 * Builds the list of ways to pay for the current basket, lets the user assign an amount to each,
 * and moves on to order placement once the balance is covered. Initialize loads billing schemes
 * and the restaurant on a background task, and UpdatePaymentOptions then fills PaymentOptions from
 * options kept in the state manager or from the schemes' saved accounts. Entries for adding a new
 * credit card, gift card or external payment are appended at the tail, and _numberOfFixedOptions
 * records how many there are. Selecting an option opens a sub view model whose result is applied
 * through ProcessPaymentOption, which runs ContinueCommand automatically when nothing remains to
 * pay. ContinueCommand validates the balance, settles the tip, saves the chosen options back to
 * the state manager and navigates.
 */
using AppCore.ViewModels.Adapters.Checkout;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using System.Collections.Specialized;
using AppCore.Configuration;
using AppCore.Services;
using AppCore.Logging;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using System.Windows.Input;
using MibeRex.Entities;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using MvvmCross.Base;
using AppCore.Extensions;
using System.Linq;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class PaymentOptionsViewModel: ViewModelBase, IPaymentSummary, IMvxViewModel<PaymentOptionsViewModel.NavigationParameters>
    {
        private const decimal ZeroAmount = 0m;

        private readonly IMvxJsonConverter _jsonConverter;
        private readonly IStateManager _stateManager;
        private readonly ISearchService _searchService;
        /// <summary>
        /// Number of "add new" entries kept at the end of PaymentOptions, so new accounts can be
        /// inserted just before them.
        /// </summary>
        private int _numberOfFixedOptions;
        private ObservableCollection<IPaymentOption> _paymentOptions;
        private Restaurant _restaurant;
        private bool _isDeletingBillingAccount;
        private ICommand _deleteAccountCommand;
        private IMvxAsyncCommand<object> _continueCommand;

        public PaymentOptionsViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration
            , IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IMvxJsonConverter jsonConverter
            , IStateManager stateManager, ISearchService searchService) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _jsonConverter = jsonConverter;
            _stateManager = stateManager;
            _searchService = searchService;
           
        }

        public ObservableCollection<IPaymentOption> PaymentOptions
        {
            get { return _paymentOptions; }
            set
            {
                _paymentOptions = value;
                RaisePropertyChanged(() => PaymentOptions);
            }
        }

        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        /// <summary>
        /// Basket total without the tip; amounts on the options are measured against this figure.
        /// </summary>
        public decimal TiplessTotal => CurrentBasket.TiplessTotal();

        /// <summary>
        /// Unpaid part of the total: for a total of 30 and option amounts of 10 and 15 this gives
        /// 5. With no options loaded it is the whole total, and it goes negative if the amounts
        /// exceed the total.
        /// </summary>
        public decimal RemainingBalance
        {
            get
            {
                var total = TiplessTotal;
                var balance = PaymentOptions?.Sum(o => o.Amount) ?? ZeroAmount;

                return total - balance;
            }
        }

        public bool IsDeletingBillingAccount
        {
            get { return _isDeletingBillingAccount; }
            set
            {
                // The loading indicator, labelled with the delete-card text, is toggled before the
                // flag is stored.
                ToggleLoadingIndicator(Language.GetText("PaymentOptions_DeleteCard"), value);
                SetProperty(ref _isDeletingBillingAccount, value);
            }
        }

        /// <summary>
        /// Carries no data; it only types the navigation to this view model.
        /// </summary>
        public class NavigationParameters
        {
        }

        public override async Task Initialize()
        {
            // The schemes and restaurant load inside SafeOperation before the base initialization
            // runs.
            await SafeOperation(Task.Run(UpdatePaymentMethodsAndBalance), null, false, InitResultError, InitResultSuccess);
            await base.Initialize();
        }

        public void Prepare(NavigationParameters parameter)
        {
        }

        private void UpdatePaymentOptions(IList<BillingScheme> schemes)
        {
            // Works on a new collection seeded from the stored options, or an empty one when none
            // are stored.
            var paymentOptions = new ObservableCollection<IPaymentOption>(_stateManager.CurrentPaymentOptions ?? Enumerable.Empty<IPaymentOption>());
        
            // does basket have existing payments
            if (_stateManager.CurrentPaymentOptions != null)
            {
                // Iterates over a snapshot so that removing entries does not disturb the
                // enumeration.
                foreach (var option in paymentOptions.ToList())
                {
                    // basket transfer -> delete anything that doesnt exist anymore
                    if (_stateManager.BasketTransfered && SchemeChanged(option, schemes))
                        paymentOptions.Remove(option);

                    // reset values
                    else
                        option.Amount = ZeroAmount;
                }

                // The transfer flag is cleared so a later load does not prune the options again.
                _stateManager.BasketTransfered = false;
            }
            else
            {
                // First visit: each pay-in-store scheme yields one option, and every other scheme
                // yields one option per saved account, with a null account list treated as empty.
                foreach (var scheme in schemes)
                {
                    if (scheme.Type == "payinstore")
                    {
                        paymentOptions.Add(new PayInStoreOption(scheme.Name, Language));
                        continue;
                    }

                    var accounts = scheme.Accounts ?? new List<BillingAccount>();

                    foreach (var account in accounts)
                        paymentOptions.Add(new PayWithBillingAccountOption(account, Language));
                }
            }

            // Fixed entries are rebuilt from the schemes on every load and added after all account
            // options.
            var fixedOptions = new List<PaymentOptionBase>();

            foreach (var scheme in schemes)
            {
                switch (scheme.Type)
                {
                    case "creditcard":
                        fixedOptions.Add(new PayWithNewCreditCardOption(scheme, Language));
                        break;

                    case "giftcard":
                        fixedOptions.Add(new PayWithNewGiftCardOption(scheme, Language));
                        break;

                    // External payment is offered only to a signed-in user and only when no
                    // external option is already in the list, for example one restored from the
                    // state manager.
                    case "external":
                        //dont allow two external cards 
                        if (CurrentUser != null && paymentOptions.All(o => o.GetType() != typeof(PayWithExternalOption)))
                            fixedOptions.Add(new PayWithExternalOption(scheme.Name, Language));
                        break;
                }
            }

            // Later inserts rely on this count matching the tail of the list.
            _numberOfFixedOptions = fixedOptions.Count;

            foreach (var option in fixedOptions)
                paymentOptions.Add(option);

            PaymentOptions = paymentOptions;
        }

        /// <summary>
        /// Returns false as soon as some scheme still backs the option: a pay-in-store or external
        /// scheme for those option types, or an account with the same AccountId for a saved
        /// account. An option matching none of these checks counts as changed.
        /// </summary>
        private bool SchemeChanged(IPaymentOption option, IEnumerable<BillingScheme> schemes)
        {
            foreach (var scheme in schemes)
            {
                if (option is PayInStoreOption && scheme.Type == "payinstore")
                    return false;

                if (option is PayWithExternalOption && scheme.Type == "external")
                    return false;

                var accounts = scheme.Accounts ?? new List<BillingAccount>();

                foreach (var account in accounts)
                {
                    if (option is PayWithBillingAccountOption billingAccount && billingAccount.Account?.AccountId == account.AccountId)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the list holds a saved account or a card added in this session.
        /// </summary>
        public bool CanEdit =>
            PaymentOptions != null && PaymentOptions.Any(o => o is PayWithBillingAccountOption || o is PayWithNewCreditCardAccountOption
                                                                                               || o is PayWithNewGiftCardAccountOption);

        /// <summary>
        /// Fires only when entries are added, removed or replaced; amount changes on existing
        /// entries are announced by ProcessPaymentOption instead.
        /// </summary>
        private void OnPaymentOptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => RemainingBalance);
        }

        /// <summary>
        /// A new command object is created on each read of the property.
        /// </summary>
        public ICommand SelectPaymentOptionCommand => new MvxAsyncCommand<IPaymentOption>(SelectPaymentOption);

        private async Task SelectPaymentOption(IPaymentOption paymentOption)
        {
            // Without split payments only one option may carry an amount, so every amount is reset
            // first. Pay-in-store, saved account and external options then take the whole balance
            // and continue at once; new card options still open their editors below.
            if (!_restaurant.SupportsSplitPayments)
            {
                foreach (var option in PaymentOptions)
                    option.Amount = ZeroAmount;

                if (paymentOption is PayInStoreOption || paymentOption is PayWithBillingAccountOption || paymentOption is PayWithExternalOption)
                {
                    // Since all amounts were just zeroed, this equals the full tipless total.
                    paymentOption.Amount = RemainingBalance;
                    await ContinueCommand.ExecuteAsync();

                    return;
                }
            }

            Action<decimal> processAmountChange = amount =>
            {
                paymentOption.Amount = amount;
            };

            Action<IPaymentOption> processNewOption = option =>
            {
                // Inserts before the fixed tail: with 6 entries and 2 fixed, the new account goes
                // to index 4.
                PaymentOptions.Insert(PaymentOptions.Count - _numberOfFixedOptions, option);
            };

            Action<IPaymentOption> processEditedNewOption = editedOption =>
            {
                // Replaces the edited entry in place; its old tip is carried over only when the
                // new amount is above zero.
                var index = PaymentOptions.IndexOf(paymentOption);

                if (editedOption.Amount > ZeroAmount) //dont wipe out tip on new payment option
                    editedOption.Tip = PaymentOptions[index].Tip;

                PaymentOptions[index] = editedOption;
            };

            if (paymentOption is PayInStoreOption)
            {
                // Each branch opens a sub view model with the option's current amount and the
                // remaining balance; the returned result is applied by the matching processor.
                await this.ShowSubViewModel<PayWithPayInStoreViewModel, decimal, PayWithPayInStoreViewModel.NavigationParameters>(new PayWithPayInStoreViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance),
                    amount => ProcessPaymentOption(amount, processAmountChange));
            }
            else if (paymentOption is PayWithExternalOption)
            {
                await this.ShowSubViewModel<PayWithExternalViewModel, decimal, PayWithExternalViewModel.NavigationParameters>(new PayWithExternalViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance),
                    amount => ProcessPaymentOption(amount, processAmountChange));
            }
            else if (paymentOption is PayWithBillingAccountOption billingAccountOption)
            {
                await this.ShowSubViewModel<PayWithBillingAccountViewModel, decimal, PayWithBillingAccountViewModel.NavigationParameters>(new PayWithBillingAccountViewModel.NavigationParameters(billingAccountOption.Account.Description, paymentOption.Amount, RemainingBalance),
                    amount => ProcessPaymentOption(amount, processAmountChange));
            }
            else if (paymentOption is PayWithNewCreditCardOption creditCardOption)
            {
                // A new card starts with a zero amount and yields an account that is wrapped in a
                // new option and inserted.
                await this.ShowSubViewModel<PayWithNewCreditCardViewModel, CreditCardAccount, PayWithNewCreditCardViewModel.NavigationParameters>(new PayWithNewCreditCardViewModel.NavigationParameters(paymentOption.Description, ZeroAmount, RemainingBalance,
                     creditCardOption.Scheme?.Id, null, _restaurant?.Country), account => ProcessPaymentOption(new PayWithNewCreditCardAccountOption(account, Language), processNewOption));
            }
            else if (paymentOption is PayWithNewGiftCardOption)
            {
                var giftCardOption = (PayWithNewGiftCardOption) paymentOption;
                await this.ShowSubViewModel<PayWithNewGiftCardViewModel, GiftCardAccount, PayWithNewGiftCardViewModel.NavigationParameters>(new PayWithNewGiftCardViewModel.NavigationParameters(giftCardOption.Description, ZeroAmount, RemainingBalance,
                     giftCardOption.Scheme.Id), account => ProcessPaymentOption(new PayWithNewGiftCardAccountOption(account, Language), processNewOption));

            }
            else if (paymentOption is PayWithNewCreditCardAccountOption creditCardAccountOption)
            {
                // The already entered account is serialized to JSON so the card editor can start
                // from it.
                var serializedAccount = _jsonConverter.SerializeObject(creditCardAccountOption.Account);
                await this.ShowSubViewModel<PayWithNewCreditCardViewModel, CreditCardAccount, PayWithNewCreditCardViewModel.NavigationParameters>(new PayWithNewCreditCardViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance,
                        creditCardAccountOption.Account?.BillingSchemeId, serializedAccount, _restaurant?.Country), 
                        account => ProcessPaymentOption(new PayWithNewCreditCardAccountOption(account, Language), processEditedNewOption));
            }
            else if (paymentOption is PayWithNewGiftCardAccountOption giftCardOption)
            {
                var serializedAccount = _jsonConverter.SerializeObject(giftCardOption.Account);
                await this.ShowSubViewModel<PayWithNewGiftCardViewModel, GiftCardAccount, PayWithNewGiftCardViewModel.NavigationParameters>(new PayWithNewGiftCardViewModel.NavigationParameters(paymentOption.Description, paymentOption.Amount, RemainingBalance,
                        giftCardOption.Account.BillingSchemeId, serializedAccount),
                        account => ProcessPaymentOption(new PayWithNewGiftCardAccountOption(account, Language), processEditedNewOption));
            }
        }

        /// <summary>
        /// Applies the result, continues automatically when the balance reaches exactly zero, then
        /// announces the new balance.
        /// </summary>
        private async Task ProcessPaymentOption<T>(T result, Action<T> processor)
        {
            processor(result);

            if (RemainingBalance == ZeroAmount)
                await ContinueCommand.ExecuteAsync();

            await RaisePropertyChanged(() => RemainingBalance);
        }

        public ICommand DeleteBillingAccountCommand =>
            _deleteAccountCommand ??
            (_deleteAccountCommand = new MvxAsyncCommand<IPaymentOption>(async option =>
            {
                // Set inside the background task and read by the success callback, which removes
                // the entry afterwards.
                var removeOption = false;

                Func<OperationResult> successCallback = () =>
                {
                    if (removeOption)
                        PaymentOptions.Remove(option);

                    return OperationResult.NoMessage();
                };

                await SafeOperation(Task.Run(async () =>
                {
                    CurrentCommand = DeleteBillingAccountCommand;

                    if (option is PayWithBillingAccountOption billingOption)
                    {
                        // Saved accounts are deleted through the user service first; cards added
                        // in this session are only in the list and are removed without a call.
                        await UserService.DeleteBillingAccount(billingOption.Account.AccountId);
                        removeOption = true;
                    }
                    else if (option is PayWithNewGiftCardAccountOption || option is PayWithNewCreditCardAccountOption)
                    {
                        removeOption = true;
                    }
                }), () => IsDeletingBillingAccount, onSuccess: successCallback);
            }));

        #region Commands

        public IMvxAsyncCommand<object> ContinueCommand =>
            _continueCommand ??
            (_continueCommand = AsyncValidatedCommand(async (obj, token) =>
            {
                Func<Task<OperationResult>> successCallback = async () =>
                {
                    // The "add new" placeholders are left out because UpdatePaymentOptions
                    // rebuilds them from the schemes.
                    _stateManager.CurrentPaymentOptions = PaymentOptions.Where(o => !(o is PayWithNewCreditCardOption) && !(o is PayWithNewGiftCardOption));

                    // Restaurants that need a phone number get a collection step before placing
                    // the order.
                    if (Restaurant.RequiresPhoneNumber)
                        await NavigationService.Navigate<CollectPhoneNumberViewModel>();
                    else
                        await NavigationService.Navigate<PlaceOrderViewModel>();

                    return OperationResult.NoMessage();
                };

                // SanitizeTip is the guarded operation, and navigation happens in its success
                // callback.
                await SafeOperation(SanitizeTip(), null, false, null, null, successCallback);
            }, ValidateForSubmission));

        /// <summary>
        /// Leaves the basket tip on at most one option. With no tip or no option carrying an
        /// amount, every tip is cleared. With one paying option, that option gets the whole tip and
        /// the others get zero. With several, the tip stays only when exactly one option holds all
        /// of it and carries an amount: tip 5 with A.Tip = 5 and A.Amount = 20 is kept, while a
        /// split of 3 and 2 is cleared.
        /// </summary>
        private async Task SanitizeTip()
        {
            async Task WipeTip()
            {
                // The basket's tip is reset through the service only when one is set; the options
                // are cleared either way.
                if (CurrentBasket.Tip > ZeroAmount)
                    await BasketService.SetTip(ZeroAmount);

                foreach (var option in PaymentOptions)
                {
                    option.Tip = ZeroAmount;
                }
            }

            var chosenPayments = PaymentOptions.Where(o => o.Amount > ZeroAmount).ToArray();

            if (CurrentBasket.Tip == ZeroAmount || chosenPayments.Length == 0)
            {
                await WipeTip();
                return;
            }

            if (chosenPayments.Length == 1)
            {
                var chosenPayment = chosenPayments[0];
                foreach (var option in PaymentOptions)
                    option.Tip = ReferenceEquals(option, chosenPayment) ? CurrentBasket.Tip : ZeroAmount;

                return;
            }

            var tipOptions = PaymentOptions.Where(o => o.Tip > ZeroAmount).ToArray();

            if (tipOptions.Length == 1 && tipOptions[0].Tip == CurrentBasket.Tip && tipOptions[0].Amount > ZeroAmount)
                return;

            await WipeTip();
        }

        /// <summary>
        /// An exact zero balance passes. Otherwise, when split payments are allowed and the list
        /// has more than one entry, the fixed ones included, the message shows the remaining
        /// balance formatted as currency; in every other case the user is asked to choose a
        /// payment.
        /// </summary>
        private CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = ContinueCommand;

            if (RemainingBalance == ZeroAmount)
                return CommandValidationResult.Success();

            if (_restaurant.SupportsSplitPayments && PaymentOptions.Count() > 1)
                return CommandValidationLocalizedFailure("PaymentOptions_BalanceRemaining", languageParams: RemainingBalance.ToString("C"));
            
            return CommandValidationLocalizedFailure("PaymentOptions_ChoosePayment");
        }
        #endregion

        protected override void OnDispose()
        {
            // Detaches the handler added in UpdatePaymentMethodsAndBalance.
            if (PaymentOptions != null)
                PaymentOptions.CollectionChanged -= OnPaymentOptionsChanged;

            base.OnDispose();
        }

        private async Task UpdatePaymentMethodsAndBalance()
        {
            // Without a basket nothing loads and PaymentOptions stays null.
            if (CurrentBasket is null)
                return;

            var schemes = await BasketService.GetBillingSchemes();
            Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);
            
            UpdatePaymentOptions(schemes);
            // Subscribes after the setter has stored the new collection, so the handler is
            // attached to the list actually shown.
            PaymentOptions.CollectionChanged += OnPaymentOptionsChanged;
        }
    }
}
