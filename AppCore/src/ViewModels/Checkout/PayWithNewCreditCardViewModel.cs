/*
 * Collects new credit card details for a payment and returns them as a CreditCardAccount. The
 * bound fields write straight into a private _account object, except the expiry month. The month
 * is held as trimmed text and only parsed into the account when the payment is added. Initialize
 * loads the restaurant and amounts through the base class and fetches the billing scheme. It then
 * either starts a fresh account for that scheme or restores one from JSON in the navigation
 * parameters. ValidateForSubmission checks the card fields in a fixed order, then the base amount
 * rules, and AddPaymentCommand completes the account and returns it.
 */
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using AppCore.ViewModels.Base;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithNewCreditCardViewModel : PaymentOptionViewModelBase, IReturn<CreditCardAccount>, MvvmCross.ViewModels.IMvxViewModel<PayWithNewCreditCardViewModel.NavigationParameters>
    {
        private readonly IMvxJsonConverter _jsonConverter;
        /// <summary>
        /// Backs every card property below. When a serialized account is restored, this object is
        /// replaced outright, so the property setters are bypassed.
        /// </summary>
        private CreditCardAccount _account;
        /// <summary>
        /// Loaded in Initialize. It stays null if the scheme cannot be found, which makes
        /// CanSaveOnFile false.
        /// </summary>
        private BillingScheme _billingScheme;
        private NavigationParameters _parameters;
        /// <summary>
        /// Raw month text kept apart from _account, so input such as "07" stays as typed until it
        /// is parsed.
        /// </summary>
        private string _expiryMonth;
        private ICommand _selectCountryCommand;
        private ICommand _addPaymentCommand;

        /// <summary>
        /// Field-specific codes returned with validation failures. 105 is used both for a missing
        /// zip code and an invalid one.
        /// </summary>
        public const int CreditCardNumberError = 101;
        public const int ExpirationMonthError = 102;
        public const int ExpirationYearError = 103;
        public const int CvvError = 104;
        public const int BillingZipCodeError = 105;

        public PayWithNewCreditCardViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, IMvxJsonConverter jsonConverter, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService, IDialogInputService inputService)
            : base(
                  messenger,
                  basketService,
                  configuration,
                  userService,
                  logger,
                  analyticsEngine,
                  searchService,
                  inputService)
        {
            _jsonConverter = jsonConverter;
            _account = new CreditCardAccount();
        }

        public string CardNumber
        {
            get => _account.CardNumber;
            set
            {
                _account.CardNumber = value;
                RaisePropertyChanged(() => CardNumber);
            }
        }

        public int? ExpiryYear
        {
            // A stored year of zero or less is exposed as null, so an unset field shows empty.
            // Setting null stores 0, so null becomes 0 and reads back as null.
            get => _account.ExpiryYear <= 0 ? null : (int?)_account.ExpiryYear;
            set
            {
                _account.ExpiryYear = value ?? 0;
                RaisePropertyChanged(() => ExpiryYear);
            }
        }

        /// <summary>
        /// Format ourselves so we can support leading zeros
        /// </summary>
        public string ExpiryMonth
        {
            get => _expiryMonth;
            set
            {
                var trimmed = value?.Trim();
                // For example, "  7 " is kept as "7", while empty or whitespace-only input becomes
                // null. ParseInt later turns that null into -1.
                _expiryMonth = string.IsNullOrEmpty(trimmed) ? null : trimmed;
                RaisePropertyChanged(() => ExpiryMonth);
            }
        }

        public string CVV
        {
            get => _account.CVV;
            set
            {
                _account.CVV = value;
                RaisePropertyChanged(() => CVV);
            }
        }

        public string ZipCode
        {
            get => _account.ZipCode;
            set
            {
                _account.ZipCode = value;
                RaisePropertyChanged(() => ZipCode);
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

        public string BillingCountry
        {
            get => _account.BillingCountry;
            set
            {
                _account.BillingCountry = value;
                RaisePropertyChanged(() => BillingCountry);
            }
        }

        public int CardNumberFormattedMaxLength => 22;
        public int ExpiryYearMaxLength => 4;
        public int ExpiryMonthMaxLength => 2;
        public int CVVMaxLength => 4;
        /// <summary>
        /// True only when the restaurant lists more than one supported country. With one country or
        /// none, the selector is hidden.
        /// </summary>
        public bool ShowCountrySelector => !Restaurant.SupportedCountries.IsNullOrEmpty() && Restaurant.SupportedCountries.Count > 1;

        /// <summary>
        /// Needs both a logged-in user and a loaded billing scheme that allows saving. A null
        /// scheme yields false.
        /// </summary>
        public override bool CanSaveOnFile => StateManager.IsUserLoggedIn && _billingScheme?.SupportsSaveOnFile == true;

        public override async Task Initialize()
        {
            // The setup runs on a worker task. The parameters are read into a local once, so the
            // whole block uses the same object.
            await SafeOperation(Task.Run(async () =>
            {
                var parameters = _parameters;

                await Initialize(parameters);

                // Written to the current account. If a serialized account is restored below, it
                // replaces this account and its own BillingCountry wins.
                BillingCountry = parameters.VendorCountry;

                // Must be loaded before the SaveOnFile default is set below, because CanSaveOnFile
                // reads this scheme.
                _billingScheme = await BasketService.GetBillingScheme(parameters.BillingSchemeId);
                if (string.IsNullOrEmpty(parameters.SerializedCreditCardAccount))
                {
                    // A missing or non-credit-card scheme is only logged. Setup continues, and the
                    // account still takes the requested scheme id.
                    if (_billingScheme == null)
                        Logger.Error(new Exception($"Unable to load billing scheme with id {parameters.BillingSchemeId}"));
                    else if (_billingScheme.Type != "creditcard")
                        Logger.Error(new Exception($"Billing scheme with id {parameters.BillingSchemeId} is not a credit card billing scheme"));

                    _account.BillingSchemeId = parameters.BillingSchemeId;
                    _account.SaveOnFile = CanSaveOnFile;
                }
                else
                {
                    // Replacing _account fires no setters. The month is copied into its text
                    // field, and each bound property is raised by hand so the view refreshes.
                    _account = _jsonConverter.DeserializeObject<CreditCardAccount>(parameters.SerializedCreditCardAccount);
                    ExpiryMonth = _account.ExpiryMonth.ToString();
                    RaisePropertyChanged(() => CardNumber);
                    RaisePropertyChanged(() => ExpiryYear);
                    RaisePropertyChanged(() => CVV);
                    RaisePropertyChanged(() => ZipCode);
                    RaisePropertyChanged(() => BillingCountry);
                    RaisePropertyChanged(() => SaveOnFile);
                }
            }), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        public ICommand SelectCountryCommand => _selectCountryCommand ?? (_selectCountryCommand = new MvxAsyncCommand(async () =>
        {
            // Marks which command is running. Both exit paths publish the finished message,
            // including the early one.
            CurrentCommand = SelectCountryCommand;

            if (!ShowCountrySelector)
            {
                PublishCommandFinishedMessage();
                return;
            }

            var dialogParams = new ChoiceListDialogParameters
            {
                Title = Language.GetText("PayWithNewCreditCard_SelectCountryLabel"),
                Choices = Restaurant.SupportedCountries.Select(c => c.GetFullCountryName()).ToList(),
                NeutralButton = Language.GetText("Button_Cancel")
            };
            var selection = await InputService.GetChoiceListAsync(dialogParams);
            // The chosen index maps back into SupportedCountries because the choice list was built
            // from it in the same order. Cancelling leaves the country unchanged.
            if (selection.HasValue)
                BillingCountry = Restaurant.SupportedCountries[selection.Value];

            PublishCommandFinishedMessage();
        }));

        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = AsyncValidatedCommand((obj, token) =>
        {
            // Runs only after validation has passed, so the parsed month is already between 1 and
            // 12. The zip code is normalized just before the account is returned.
            _account.ExpiryMonth = ParseInt(_expiryMonth);
            _account.Amount = Amount;
            _account.ZipCode = _account.ZipCode.FormatZipCode();
            return ReturnResult(_account);
        }, ValidateForSubmission));

        public enum CardScanEventType
        {
            Opened,
            Cancelled,
            Failed,
            Completed
        }

        /// <summary>
        /// Logs the enum member's name as the action, so Cancelled is logged as "Cancelled".
        /// </summary>
        public void LogCardScanEvent(CardScanEventType eventType)
        {
            LogEvent("CardScan", eventType.ToString(), "CardIO");
        }

        protected override CommandValidationResult ValidateForSubmission()
        {
            // Stops at the first failure, in this order: card number, CVV, zip presence, zip
            // format, month, year, expiry date, then the base amount checks.
            CurrentCommand = AddPaymentCommand;
            var expiryMonth = ParseInt(_expiryMonth);

            if (!CardNumber.IsValidCreditCardNumber())
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_CreditCardNumber", CreditCardNumberError);

            // Accepts 3 or 4 characters. Only the length is checked, not whether the characters
            // are digits.
            if (string.IsNullOrWhiteSpace(CVV) || CVV.Length < 3 || CVV.Length > 4)
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_Cvv", CvvError);

            if (string.IsNullOrWhiteSpace(ZipCode))
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_MissingBillingZipCode", BillingZipCodeError);

            if (!ZipCode.IsValidZipCode())
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_InvalidBillingZipCode", BillingZipCodeError);

            // A missing or non-numeric month parses to -1 and fails here.
            if (expiryMonth < 1 || expiryMonth > 12)
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_ExpirationMonth", ExpirationMonthError);

            if (!ExpiryYear.HasValue)
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_ExpirationYear", ExpirationYearError);

            // Uses the last day of the expiry month, so the card stays valid through that whole
            // month. Month 2 of a leap year gives day 29.
            var expiry = new DateTime(ExpiryYear.Value, expiryMonth, DateTime.DaysInMonth(ExpiryYear.Value, expiryMonth));

            // Compared against today at midnight, so a card whose last valid day is today still
            // passes. This failure uses the general error code rather than a field code.
            if (expiry.Ticks < DateTime.Now.Date.Ticks)
                return CommandValidationLocalizedFailure("PayWithNewCreditCard_Validation_ErrorMessage_ExpirationInPast", GeneralError);

            return base.ValidateForSubmission();
        }

        private int ParseInt(string value)
        {
            // Returns -1 for null, empty or non-numeric text, a value that the month check always
            // rejects.
            var result = -1;
            return int.TryParse(value, out result) ? result : -1;
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            /// <summary>
            /// JSON of a previously entered card. When set, Initialize restores the form from it
            /// instead of starting empty.
            /// </summary>
            public string SerializedCreditCardAccount { get; set; }
            public string VendorCountry { get; set; }
            public long BillingSchemeId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string description, decimal amount, decimal remainingBalance,
                long? billingSchemeId = null, string serializedCreditCardAccount = null, string vendorCountry = null) : base(description, amount, remainingBalance)
            {
                SerializedCreditCardAccount = serializedCreditCardAccount;
                VendorCountry = vendorCountry;
                // An omitted scheme id is stored as 0.
                BillingSchemeId = billingSchemeId ?? 0;
            }
        }
    }
}
