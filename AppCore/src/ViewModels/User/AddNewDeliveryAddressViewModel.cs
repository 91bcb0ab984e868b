/*
 * Collects a new delivery address from bound fields, validates it and returns it to the caller as
 * a DeliveryAddress. Initialize fetches the brand to set the API length limit on the shared
 * contactless delivery rules object, then initializes as a sub view model with the parameters
 * Prepare stored. Most display properties read straight from that rules object, which the
 * constructor also seeds with localized banner texts. The add command runs ValidateForm first,
 * then builds the address, appending the contactless instructions text when the checkbox is on.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    public class AddNewDeliveryAddressViewModel : ViewModelBase, IReturn<DeliveryAddress>, IMvxViewModel<AddNewDeliveryAddressViewModel.NavigationParameters>
    {
        public class NavigationParameters : SubViewModelParametersBase
        {
        }

        /// <summary>
        /// Codes sent with each validation failure so the view can tell which field failed; zip
        /// code uses 200 both for a blank value and for a bad format.
        /// </summary>
        public const int InvalidStreetAddress = 100;
        public const int InvalidZipCode = 200;
        public const int InvalidCity = 300;
        public const int InvalidDeliveryInstructions = 400;

        private IContactlessDeliveryRules _contactlessDeliveryRules;
        private readonly ISearchService _searchService;
        private NavigationParameters _parameters;
        private string _streetAddress;
        private string _building;
        private string _city;
        private string _zipCode;
        private string _specialInstructions;
        private ICommand _registerDeliveryBannerDisplayedCommand;
        private ICommand _addNewDeliveryAddressCommand;
        private bool _contactlessDelivery = false;

        public AddNewDeliveryAddressViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService, IContactlessDeliveryRules contactlessDeliveryRules) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
            _contactlessDeliveryRules = contactlessDeliveryRules;
            // Both banner texts are handed over up front; ContactlessDeliveryBannerMessage later
            // reads whichever text the rules object exposes as BannerMessage.
            _contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("AddNewDeliveryAddress_ContactlessDeliveryBanner_CheckboxMessage");
            _contactlessDeliveryRules.ManualBannerMessage = Language.GetText("AddNewDeliveryAddress_ContactlessDeliveryBanner_ManualMessage");
        }

        public override async Task Initialize()
        {
            // Brand lookup errors are caught inside the task and turned into a limit of 0, so
            // InitResultError only sees failures outside that inner try.
            await SafeOperation(Task.Run(async () =>
            {
                try
                {
                    var brand = await _searchService.GetBrand();
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
                }
                catch (Exception)
                {
                    // fallback to 0
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
                }
            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);
            // Runs only after the brand lookup has finished, using the parameters Prepare stored,
            // so Prepare has to come before Initialize.
            InitSubViewModel(_parameters);

            await base.Initialize();
        }

        public string StreetAddress
        {
            get => _streetAddress;
            set
            {
                _streetAddress = value;
                RaisePropertyChanged(() => StreetAddress);
            }
        }

        public string Building
        {
            get => _building;
            set
            {
                _building = value;
                RaisePropertyChanged(() => Building);
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                RaisePropertyChanged(() => City);
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                RaisePropertyChanged(() => ZipCode);
            }
        }

        public string SpecialInstructions
        {
            get => _specialInstructions;
            set
            {
                _specialInstructions = value;
                RaisePropertyChanged(() => SpecialInstructions);
            }
        }

        public bool ContactlessDelivery
        {
            get => _contactlessDelivery;
            set => SetProperty(ref _contactlessDelivery, value);
        }

        /// <summary>
        /// The user-facing limit comes from the rules object's user length, not directly from the
        /// API length set in Initialize.
        /// </summary>
        public int DeliveryInstructionsMaxLength => _contactlessDeliveryRules.DeliveryInstructionsMaxUserLength;

        public bool ShowDeliveryInstructions => _contactlessDeliveryRules.ShowDeliveryInstructionsInput;

        public bool ShowContactlessDeliveryCheckbox => _contactlessDeliveryRules.ShowCheckbox;

        public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;

        public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;

        public string ContactlessDeliveryRequest => _contactlessDeliveryRules.ContactlessDeliveryInstructions;

        /// <summary>
        /// Created on first access and cached in the field, so the view always binds the same
        /// instance.
        /// </summary>
        public ICommand RegisterDeliveryBannerDisplayedCommand => _registerDeliveryBannerDisplayedCommand ?? (_registerDeliveryBannerDisplayedCommand = new MvxCommand(() =>
        {
            _contactlessDeliveryRules.RegisterBannerViewed();
        }));

        public ICommand AddNewDeliveryAddressCommand => _addNewDeliveryAddressCommand ?? (_addNewDeliveryAddressCommand = AsyncValidatedCommand(
            async (obj, token) =>
            {
                // When SpecialInstructions is null, instructions stays null and += with the
                // contactless text gives just that text, as null concatenates as empty.
                var instructions = SpecialInstructions?.Trim();
                if (ContactlessDelivery)
                    instructions += _contactlessDeliveryRules.ContactlessDeliveryInstructions;

                var result = new DeliveryAddress
                {
                    StreetAddress = StreetAddress,
                    Building = Building,
                    City = City,
                    ZipCode = ZipCode.FormatZipCode(),
                    SpecialInstructions = instructions
                };
                // The finished message goes out before the result is handed back to the caller.
                PublishCommandFinishedMessage();

                await ReturnResult(result);
            },
            ValidateForm
        ));

        /// <summary>
        /// Unlike the two cached commands, this one is built anew on every access.
        /// </summary>
        public ICommand ToggleContactlessDeliveryCommand => new MvxCommand(() => ContactlessDelivery = !ContactlessDelivery);

        private CommandValidationResult ValidateForm()
        {
            // The add command is recorded as current before any failure can be returned.
            CurrentCommand = AddNewDeliveryAddressCommand;
            // Checks run in order and the first failure wins: street, city, blank zip, zip format,
            // then instructions length; Building is optional.
            if (string.IsNullOrWhiteSpace(StreetAddress))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingStreet"), InvalidStreetAddress);

            if (string.IsNullOrWhiteSpace(City))
            {
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingCity"), InvalidCity);
            }

            if (string.IsNullOrWhiteSpace(ZipCode))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingZipCode"), InvalidZipCode);

            if (!ZipCode.IsValidZipCode())
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_InvalidZipCode"), InvalidZipCode);

            // Length is checked only when the input is shown and is measured before trimming, and
            // without the appended contactless text; a null value compares false and passes. With
            // a limit of 100, a 101 character entry fails.
            if (_contactlessDeliveryRules.ShowDeliveryInstructionsInput &&
                (SpecialInstructions?.Length > DeliveryInstructionsMaxLength))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_DeliveryInstructionsMaxLengthExceeded"), InvalidDeliveryInstructions);

            return CommandValidationResult.Success();
        }
        /// <summary>
        /// Stores the parameters for InitSubViewModel in Initialize.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
