/*
 * Holds the amount logic shared by the payment options. It tracks how much this payment covers and
 * how much of the basket's tipless total is left. It also runs the checks made before a payment is
 * added. Initialize works out how much other payment methods already cover from the navigation
 * parameters, then sets Amount. From then on, the Amount setter keeps RemainingBalance in step.
 * Subclasses supply AddPaymentCommand and may extend ValidateForSubmission.
 */
using System;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    /// <inheritdoc />
    /// <summary>
    /// Base ViewModel for pages which add a payment to a basket
    /// </summary>
    [BasketRequired]
    public abstract class PaymentOptionViewModelBase : ViewModelBase, IPaymentSummary
    {
        /// <summary>
        /// Codes returned with the two amount validation failures.
        /// </summary>
        public const int NegativeAmountError = 1;
        public const int ExtraChargeError = 2;

        private readonly ISearchService _searchService;
        /// <summary>
        /// The part of the tipless total covered by other payment methods. It is set in Initialize
        /// and read by the Amount setter, so it must be set before Amount.
        /// </summary>
        private decimal _paidWithOtherMethodsBalance;
        private decimal _amount;
        private decimal _remainingBalance;

        public string PaymentDescription { get; private set; }
        public Restaurant Restaurant { get; private set; }

        /// <summary>
        /// Payment amount
        /// </summary>
        public decimal Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                RaisePropertyChanged(() => Amount);
                // Every change to the amount recomputes the balance. For example, a total of 50,
                // 20 paid elsewhere and an amount of 25 give 5.
                RemainingBalance = TiplessTotal - _paidWithOtherMethodsBalance - _amount;
            }
        }

        /// <summary>
        /// The remaining balance on the basket
        /// </summary>
        public decimal RemainingBalance
        {
            get => _remainingBalance;
            set
            {
                _remainingBalance = value;
                RaisePropertyChanged(() => RemainingBalance);
            }
        }

        /// <summary>
        /// Recomputed from the current basket on every access.
        /// </summary>
        public decimal TiplessTotal => CurrentBasket.TiplessTotal();

        /// <summary>
        /// Subclasses narrow this further or turn saving off.
        /// </summary>
        public virtual bool CanSaveOnFile => StateManager.IsUserLoggedIn;

        public abstract System.Windows.Input.ICommand AddPaymentCommand { get; }

        protected PaymentOptionViewModelBase(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService, IDialogInputService inputService = null)
            : base(
                  messenger,
                  basketService,
                  configuration,
                  userService,
                  logger,
                  analyticsEngine,
                  null,
                  null,
                  null,
                  inputService)
        {
            _searchService = searchService;
        }

        protected virtual CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = AddPaymentCommand;

            if (Amount < decimal.Zero)
            {
                return CommandValidationLocalizedFailure("PaymentOptions_Validation_ErrorMessage_NegativeAmount", NegativeAmountError);
            }

            if (RemainingBalance < decimal.Zero)
            {
                // A negative balance means the amount is more than what is still owed. The message
                // includes the most that can be paid, formatted as currency. For example, a total
                // of 50, 20 paid elsewhere and an amount of 40 fail and show 30.
                return CommandValidationLocalizedFailure("PaymentOptions_Validation_ErrorMessage_ExtraChargeError", ExtraChargeError, (TiplessTotal - _paidWithOtherMethodsBalance).ToString("c"));
            }

            return CommandValidationResult.Success();
        }

        protected async System.Threading.Tasks.Task Initialize(PaymentOptionNavigationParametersBase parameters)
        {
            InitSubViewModel(parameters);
            Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);

            // For example, a total of 50, a remaining balance of 30 and an amount of 10 give 10
            // already paid by other methods. This must come before Amount is set, because the
            // setter reads it.
            _paidWithOtherMethodsBalance = TiplessTotal - parameters.RemainingBalance - parameters.Amount;

            PaymentDescription = parameters.Description;

            // A zero amount defaults the payment to the whole remaining balance.
            Amount = parameters.Amount == decimal.Zero ? parameters.RemainingBalance : parameters.Amount;
            // Uses the same formula as the Amount setter, so the balance left after this payment
            // is shown. With remaining 30 and amount 0 it shows 0.
            RemainingBalance = TiplessTotal - _paidWithOtherMethodsBalance - Amount;
        }

        /// <summary>
        /// Shared payload for all payment options. RemainingBalance here is the balance left after
        /// Amount is paid, as the Initialize formula assumes.
        /// </summary>
        public abstract class PaymentOptionNavigationParametersBase : SubViewModelParametersBase
        {
            public string Description { get; set; }
            public decimal Amount { get; set; }
            public decimal RemainingBalance { get; set; }

            protected PaymentOptionNavigationParametersBase()
            {
            }

            protected PaymentOptionNavigationParametersBase(string description, decimal amount, decimal remainingBalance)
            {
                Description = description;
                Amount = amount;
                RemainingBalance = remainingBalance;
            }
        }
    }
}
