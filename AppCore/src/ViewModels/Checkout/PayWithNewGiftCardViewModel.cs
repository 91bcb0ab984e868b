/*
 * Collects a new gift card number and optional PIN for a checkout payment, checks them against the
 * length limits of the billing scheme, and returns the account as the screen's result. Prepare
 * stores the navigation parameters; Initialize then loads the scheme, copies its number and pin
 * field limits, and either fills a fresh account or replaces it with one deserialized from the
 * parameters. AddPaymentCommand runs ValidateForSubmission, may ask the basket service whether a
 * PIN is required, and, when the scheme can check balances, returns the account only after a
 * successful lookup with a positive balance. All bindable card data lives in the shared _account
 * object.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using AppCore.ViewModels.Base;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithNewGiftCardViewModel : PaymentOptionViewModelBase, IReturn<GiftCardAccount>, IMvxViewModel<PayWithNewGiftCardViewModel.NavigationParameters>
    {
        /// <summary>
        /// Error codes passed with validation failures to mark the failing field;
        /// CreditCardNumberError is also used when the balance check rejects the card.
        /// </summary>
        public const int CreditCardNumberError = 101;
        public const int PinError = 102;
        private readonly IMvxJsonConverter _jsonConverter;
        private int _minAccountLength;
        private int _minPinLength;
        private GiftCardAccount _account;
        /// <summary>
        /// Set true only by CheckPinRequirement and reset by CardNumber and Initialize; while
        /// false, ValidateForSubmission skips the PIN rules.
        /// </summary>
        private bool _hasCheckedPinRequirement;
        /// <summary>
        /// Copied from the scheme; when false, the command returns the account without any balance
        /// lookup.
        /// </summary>
        private bool _canCheckBalance;
        private NavigationParameters _parameters;

        public PayWithNewGiftCardViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IMvxJsonConverter jsonConverter,
            ISearchService searchService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService)
        {
            _jsonConverter = jsonConverter;

            // If Initialize later deserializes an account, this object is replaced and SaveOnFile
            // comes from the serialized data instead.
            _account = new GiftCardAccount
            {
                SaveOnFile = CanSaveOnFile
            };
        }

        #region Bindable Properties

        public string CardNumber
        {
            get { return _account.CardNumber; }
            set
            {
                _account.CardNumber = value;
                // A new number invalidates the earlier PIN answer and balance, so the next submit
                // queries both again; a kept balance would leave AccountIsValid true for the old
                // card.
                _hasCheckedPinRequirement = false;
                _account.Balance = null;

                RaisePropertyChanged(() => CardNumber);
            }
        }

        public string Pin
        {
            get { return _account.Pin; }
            set
            {
                _account.Pin = value;

                RaisePropertyChanged(() => Pin);
            }
        }

        /// <summary>
        /// All three conditions must hold: a successful response with balance 0 still gives false.
        /// </summary>
        public bool AccountIsValid => _account.Balance != null && _account.Balance.Success && _account.Balance.Balance > 0;

        /// <summary>
        /// Defines max length validator for a credit card number
        /// </summary>
        public int MaxAccountLength
        {
            get { return _maxAccountLength; }
            set
            {
                _maxAccountLength = value;

                RaisePropertyChanged(() => MaxAccountLength);
            }
        }

        /// <summary>
        /// Defines max length validator for a pin number
        /// </summary>
        public int MaxPinLength
        {
            get { return _maxPinLength; }
            set
            {
                _maxPinLength = value;

                RaisePropertyChanged(() => MaxPinLength);
            }
        }

        private int _maxAccountLength;
        private int _maxPinLength;
        private bool _allowsPin;
        private bool _pinIsMandatory;

        /// <summary>
        /// Used to decide if the PIN field is displayed on the form
        /// </summary>
        public bool AllowsPin
        {
            get { return _allowsPin; }
            set
            {
                _allowsPin = value;

                RaisePropertyChanged(() => AllowsPin);
            }
        }

        /// <summary>
        /// Used to decide if the *user* is allowed to remove PIN from screen. Useful only when the base AllowsPin is already set.
        /// </summary>
        public bool PinIsMandatory
        {
            get { return _pinIsMandatory; }
            set
            {
                _pinIsMandatory = value;

                RaisePropertyChanged(() => PinIsMandatory);
            }
        }

        public bool SaveOnFile
        {
            get => _account.SaveOnFile;
            set
            {
                _account.SaveOnFile = value;

                RaisePropertyChanged(() => SaveOnFile);
            }
        }

        #endregion

        #region Overrides

        public override async Task Initialize()
        {
            // The checks below throw when the scheme is missing, is not of type giftcard, or has
            // no number field; InitResultError and InitResultSuccess are the failure and success
            // callbacks given to SafeOperation.
            await SafeOperation(Task.Run(async () =>
            {
                // Prepare must have set _parameters before this runs, since its BillingSchemeId is
                // read directly.
                await Initialize(_parameters);

                var billingSchemeId = _parameters.BillingSchemeId;

                // load the scheme immediately
                var scheme = await BasketService.GetBillingScheme(billingSchemeId);

                if (scheme == null)
                    throw new Exception($"Unable to load billing scheme with id {billingSchemeId}");

                if (scheme.Type != "giftcard")
                    throw new Exception($"Billing scheme with id {billingSchemeId} is not a gift card billing scheme");

                var numberField = scheme.Fields.FirstOrDefault(f => f.Name == "number");

                if (numberField == null)
                    throw new Exception($"Required stored value field 'number' not found for scheme with id {billingSchemeId}");

                _canCheckBalance = scheme.CanCheckBalance;

                // An empty value means a new card for this scheme; otherwise the whole account,
                // including BillingSchemeId, Description and SaveOnFile, comes from the JSON.
                if (string.IsNullOrEmpty(_parameters.SerializedGiftCardAccount))
                {
                    _account.BillingSchemeId = billingSchemeId;
                    _account.Description = scheme.Name;
                }
                else
                    _account = _jsonConverter.DeserializeObject<GiftCardAccount>(_parameters.SerializedGiftCardAccount);

                // Minimum lengths stay private for validation, while maximums are bindable so the
                // view can limit input.
                _minAccountLength = numberField.MinLength;
                MaxAccountLength = numberField.MaxLength;

                var pinField = scheme.Fields.FirstOrDefault(f => f.Name == "pin");

                // Without a pin field AllowsPin keeps its current value, and PIN validation and
                // the requirement query are skipped while it is false.
                if (pinField != null)
                {
                    AllowsPin = true;

                    _minPinLength = pinField.MinLength;
                    MaxPinLength = pinField.MaxLength;
                }

                // Cleared even for a restored account, so the first submit queries the PIN
                // requirement.
                _hasCheckedPinRequirement = false;
            }), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        protected override OperationResult InitResultSuccess()
        {
            // the user may have returned here using the up arrow from the success screen,
            // in this case, the nav params will still have their values, so we must inform 
            // MvvmCross that our data bindings should be refreshed
            if (!string.IsNullOrEmpty(CardNumber))
            {
                RaisePropertyChanged(() => CardNumber);
                RaisePropertyChanged(() => Pin);
            }

            return base.InitResultSuccess();
        }

        private bool _isAddingGiftCard;
        /// <summary>
        /// Uses <see cref="SafeOperation"/> to lock the UI when running a background process
        /// </summary>
        public bool IsAddingGiftCard
        {
            get { return _isAddingGiftCard; }
            set
            {
                // The loading indicator is toggled before the field changes; the command passes
                // this property to SafeOperation and cannot execute while it is true.
                ToggleLoadingIndicator(Language.GetText("PayWithNewGiftCard_Loading_AddingYourGiftCard"), value);

                SetProperty(ref _isAddingGiftCard, value);
            }
        }
        public event EventHandler OnPinRequested;
        public event EventHandler OnAddPaymentCommandFinished;
        private ICommand _addPaymentCommand;
        /// <summary>
        /// Built once on first access, ValidateForSubmission gates each run, and execution is
        /// blocked while IsAddingGiftCard is true.
        /// </summary>
        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = AsyncValidatedCommand(async (obj, token) =>
        {
            // These locals are written by the background task and read by successCallback after it
            // finishes.
            var pinChecked = false;
            var pinIsMandatory = PinIsMandatory;
            var needsValidAccountCheck = false;
            Func<Task<OperationResult>> successCallback = async () =>
            {
                // PinIsMandatory is changed only when this run queried the requirement; otherwise
                // the captured copy equals the current value.
                if (pinChecked)
                    PinIsMandatory = pinIsMandatory;
                // Stays false on both early returns in the task, so a PIN prompt or a scheme
                // without balance checks ends with no message.
                if (!needsValidAccountCheck)
                    return OperationResult.NoMessage();

                if (AccountIsValid)
                {
                    // this is the result targeted at the PaymentConfirmationViewModel
                    await ReturnResult(_account);
                    return OperationResult.NoMessage();
                }

                var errorMessage = Language.GetText("PayWithNewGiftCard_CardNotAddedWithBalanceZero");

                // A missing or failed lookup gets the "not verified" text, with " and/or PIN "
                // inserted when a PIN is mandatory; a successful lookup with balance 0 or less
                // keeps the zero-balance text.
                if (_account.Balance == null || !_account.Balance.Success)
                    errorMessage = Language.GetText("PayWithNewGiftCard_CardNotVerified", PinIsMandatory ? " and/or PIN " : " ");

                return OperationResult.ShowError(errorMessage, CreditCardNumberError);
            };

            await SafeOperation(Task.Run(async () =>
            {
                // The requirement is asked once per card number: on a first submit that needs a
                // PIN and has no valid balance, OnPinRequested fires and the run stops; on the
                // next submit this block is skipped and ValidateForSubmission checks the PIN.
                if (AllowsPin && !_hasCheckedPinRequirement)
                {
                    pinChecked = true;
                    pinIsMandatory = await CheckPinRequirement();
                    // set the PinIsMandatory flag, which will determine if pin is good to be checked
                    if (pinIsMandatory && !AccountIsValid)
                    {
                        OnPinRequested?.Invoke(this, EventArgs.Empty);
                        return; // OPERATION MUST end here
                    }
                }

                _account.Amount = Amount;

                // Such schemes return the account unverified; needsValidAccountCheck stays false,
                // so successCallback returns without checking a balance.
                if (!_canCheckBalance)
                {
                    OnAddPaymentCommandFinished?.Invoke(this, EventArgs.Empty);
                    await ReturnResult(_account);
                    return; // OPERATION MUST end here
                }

                needsValidAccountCheck = true;

                await GetCardBalance();

                OnAddPaymentCommandFinished?.Invoke(this, EventArgs.Empty);
            }), () => IsAddingGiftCard, false, null, null, successCallback);
        }, ValidateForSubmission, obj => !IsAddingGiftCard));

        private async Task<bool> CheckPinRequirement()
        {
            // The flag is set only after the call returns, so a failed call leaves it false and
            // the next submit asks again.
            var pinRequired = (await BasketService.CheckCardPinRequired(_account.BillingSchemeId, _account.CardNumber)).IsPinRequired;
            _hasCheckedPinRequirement = true;
            return pinRequired;
        }

        private async Task GetCardBalance()
        {
            // A valid balance is reused; a failed or zero result is fetched again on every submit.
            if(!AccountIsValid)
                _account.Balance = await BasketService.GetCardBalance(_account.BillingSchemeId, _account.CardNumber, _account.Pin);
        }

        protected override CommandValidationResult ValidateForSubmission()
        {
            CurrentCommand = AddPaymentCommand;

            // no card number
            if (string.IsNullOrWhiteSpace(CardNumber))
                return CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber", CreditCardNumberError);

            // Both bounds are inclusive: with limits 16 and 19, a 15-digit number fails with the
            // range message; with 16 and 16 the exact-length message is used.
            if (CardNumber.Length < _minAccountLength
                || CardNumber.Length > MaxAccountLength)
            {
                return _minAccountLength == MaxAccountLength
                    ? CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber_Exact", CreditCardNumberError, _minAccountLength)
                    : CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_CreditCardNumber_Between", CreditCardNumberError, _minAccountLength, MaxAccountLength);
            }

            // no pin
            if (AllowsPin
                && _hasCheckedPinRequirement
                && PinIsMandatory)
            {
                if (string.IsNullOrWhiteSpace(Pin))
                {
                    OnPinRequested?.Invoke(this, EventArgs.Empty);
                    return CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin", PinError);
                }

                if (Pin.Length < _minPinLength || Pin.Length > MaxPinLength)
                {
                    OnPinRequested?.Invoke(this, EventArgs.Empty);

                    return _minPinLength == MaxPinLength
                        ? CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin_Exact", PinError, _minPinLength)
                        : CommandValidationLocalizedFailure("PayWithNewGiftCard_Validation_ErrorMessage_Pin_Between", PinError, _minPinLength, MaxPinLength);
                }
            }

            // Base validation runs only after both card and PIN checks pass.
            return base.ValidateForSubmission();
        }

        /// <summary>
        /// Under the MvvmCross IMvxViewModel&lt;T&gt; contract, Prepare is called before
        /// Initialize, which depends on the stored parameters.
        /// </summary>
        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }

        #endregion

        #region Supporting Classes

        /// <summary>
        /// SerializedGiftCardAccount holds JSON for an existing GiftCardAccount; when null or
        /// empty, Initialize builds a new account for BillingSchemeId.
        /// </summary>
        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public long BillingSchemeId { get; set; }
            public string SerializedGiftCardAccount { get; set; }

            public NavigationParameters()
            {

            }

            public NavigationParameters(string description,
                decimal amount,
                decimal remainingBalance,
                long schemeBillingSchemeId,
                string serializedGiftCardAccount = null)
                : base(description, amount, remainingBalance)
            {
                BillingSchemeId = schemeBillingSchemeId;
                SerializedGiftCardAccount = serializedGiftCardAccount;
            }
        }

        #endregion
    }
}
