/*
 * Drives the order setup screen, where the user picks a delivery mode, a time mode and, for
 * delivery, an address before ordering from one vendor or from the whole brand. Prepare stores the
 * navigation parameters, and Initialize then loads the vendor or the brand, saved addresses and
 * the instruction length limit. Initialize also resets the shared handoff selection and fills it
 * with defaults. Delivery mode, time mode and wanted time live in
 * StateManager.CurrentHandoffSelection rather than in fields, so their setters write there and
 * raise change events for every dependent property. ContinueCommand validates the time and
 * address, stores the address in that selection, and navigates to the vendor menu or to location
 * search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Vendor;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    /// <summary>
    /// Reads its NavigationParameters in Prepare, which runs before Initialize, and both the mode
    /// and the vendor id are used during Initialize.
    /// </summary>
    public class OrderSetupViewModel : ViewModelBase, IMvxViewModel<OrderSetupViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        private readonly ISearchService _searchService;

        public class NavigationParameters
        {
            /// <summary>
            /// Builds the parameters with the mode stored as a string through the OrderMode cast.
            /// Leaving vendorId at its default of 0 makes Initialize take the brand-wide path
            /// instead of loading a vendor.
            /// </summary>
            public static NavigationParameters CreateOrderSetup(OrderMode mode, long vendorId = 0) => new NavigationParameters { OrderMode = (string)mode, VendorId = vendorId };

            public string OrderMode { get; set; }

            public long VendorId { get; set; }
        }

        public OrderSetupViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, IAppConfiguration configuration, IUserService userService,
            ILogger logger, IContactlessDeliveryRules contactlessDeliveryRules, IAnalyticsDispatcher analyticsEngine, IMvxLanguageBinder languageBinder = null, IAccessibilityManager accessibilityManager = null,
            IStateManager stateManager = null)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, languageBinder, accessibilityManager, stateManager)
        {
            _searchService = searchService;

            // Starts in the new-address view; Initialize switches to saved addresses once it finds
            // any for a logged-in user.
            AddressViewType = DeliveryAddressViewType.NewAddress;

            _contactlessDeliveryRules = contactlessDeliveryRules;
            // The banner texts are handed to the shared rules object here, so the rules can pick
            // between them when they expose BannerMessage.
            _contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("OrderSetup_ContactlessDeliveryBanner_CheckboxMessage");
            _contactlessDeliveryRules.ManualBannerMessage = Language.GetText("OrderSetup_ContactlessDeliveryBanner_ManualMessage");
        }

        public override async Task Initialize()
        {
            // Common order setup
            OrderMode = (OrderMode)_parameters.OrderMode;

            // The brand is fetched first because its instruction length limit applies in both the
            // vendor and the brand-wide case. If that fetch fails, the limit is set to 0 and brand
            // stays null, so the brand-wide branch below fetches it again.
            await SafeOperation(Task.Run(async () =>
            {
                Brand brand = null;
                try
                {
                    brand = await _searchService.GetBrand();
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
                }
                catch
                {
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
                }

                // Subscribed here and removed in OnDispose, so the banner visibility stays in step
                // with the rules for the life of the view model.
                _contactlessDeliveryRules.PropertyChanged += OnContactlessDeliveryRulesPropertyChanged;

                if (_parameters.VendorId != 0)
                {
                    // Vendor order setup
                    Vendor = await _searchService.GetRestaurant(_parameters.VendorId);

                    // Vendor values take precedence. A vendor id of 0 means no restaurant is
                    // loaded and Vendor stays null, which later selects the brand-based
                    // descriptions and the location-search navigation.
                    SupportedDeliveryModes = Vendor.GetSupportedDeliveryModes().ToList();
                    SupportedTimeModes = Vendor.SupportedTimeModes;
                    AdvancedOrderDays = Vendor.AdvanceOrderDays;
                }
                else
                {
                    // Brand-wide order setup
                    Brand = brand ?? await _searchService.GetBrand();

                    SupportedDeliveryModes = Brand.GetDeliveryModes();
                    SupportedTimeModes = Brand.GetTimeModes();
                    AdvancedOrderDays = Brand.AdvanceOrderDays;
                }

                // Delivery arguments
                if (StateManager.IsUserLoggedIn)
                {
                    // The delete command is passed to the collection so each address item can
                    // trigger DeleteDeliveryAddressAsync.
                    DeliveryAddresses = new ObservableSingleSelectCollection<DeliveryAddress>(await UserService.ListDeliveryAddresses(), DeleteDeliveryAddressCommand);
                }

                // HasSavedAddresses is false for guests and for empty lists, so they always land
                // on the new-address form.
                AddressViewType = HasSavedAddresses ? DeliveryAddressViewType.SavedAddresses : DeliveryAddressViewType.NewAddress;

                // Earlier details are cleared before the defaults are written, so a previous
                // order's address or wanted time does not carry over. The first supported delivery
                // mode becomes the default. The time mode defaults to asap when it is offered and
                // otherwise to the first supported mode.
                StateManager.CurrentHandoffSelection.ResetDetails();
                StateManager.CurrentHandoffSelection.Vendor = Vendor;
                StateManager.CurrentHandoffSelection.DeliveryMode = SupportedDeliveryModes.First();
                StateManager.CurrentHandoffSelection.TimeMode =
                    SupportedTimeModes.Any(mode => mode == "asap") ? "asap".ToEntityType<TimeMode>() : SupportedTimeModes.First();
            }), errorHandler: InitResultError, onSuccess: InitResultSuccess);

            // Base initialization runs only after the setup task has been awaited, whether it
            // succeeded or went to InitResultError.
            await base.Initialize();
        }

        protected override void OnDispose()
        {
            _contactlessDeliveryRules.PropertyChanged -= OnContactlessDeliveryRulesPropertyChanged;

            base.OnDispose();
        }

        #region Properties
        /// <summary>
        /// Step for advance order times: the minimum is rounded up to this interval, and the
        /// same-day maximum stops one interval before midnight.
        /// </summary>
        private const int WantedTimeIntervalMinutes = 15;

        /// <summary>
        /// An AdvancedOrderDays value equal to this limits advance orders to the current day; see
        /// LocalAdvanceOrderTimeMaximum.
        /// </summary>
        private const int ForceCurrentDay = 0;
        /// <summary>
        /// Set only in the brand-wide path and used for delivery mode descriptions when there is no
        /// vendor.
        /// </summary>
        private Brand Brand { get; set; }

        private bool _contactlessDelivery = false;

        private IList<TimeMode> _supportedTimeModes = new List<TimeMode>();

        private IContactlessDeliveryRules _contactlessDeliveryRules;

        private ObservableSingleSelectCollection<DeliveryAddress> _deliveryAddresses;

        private Restaurant _vendor;

        private bool _isUpdatingOrderSetup;

        private string _streetAddress;

        private string _building;

        private string _city;

        private string _zipCode;

        private string _specialInstructions;

        private bool _isDeletingDeliveryAddress;

        private DeliveryAddressViewType _addressViewType;

        public bool HasVendor => Vendor != null;
        public bool SupportsCheckinTutorial => CurrentTimeMode == "manualfire";

        /// <summary>
        /// Guests never have saved addresses, even if DeliveryAddresses holds items.
        /// </summary>
        public bool HasSavedAddresses => StateManager.IsUserLoggedIn && !DeliveryAddresses.IsNullOrEmpty();

        public bool NewAddressVisible => DeliveryIsSelected && AddressViewType == DeliveryAddressViewType.NewAddress;

        public bool SavedAddressesVisible => DeliveryIsSelected && AddressViewType == DeliveryAddressViewType.SavedAddresses;
        public bool AddressSelectorVisible => DeliveryIsSelected && HasSavedAddresses;

        public OrderMode OrderMode { get; set; }

        public int AdvancedOrderDays { get; private set; }

        public IList<DeliveryMode> SupportedDeliveryModes { get; private set; }

        /// <summary>
        /// All delivery-related visibility (address forms, selector, edit text) derives from
        /// whether the current mode is in the multi-delivery set.
        /// </summary>
        public bool DeliveryIsSelected => CurrentDeliveryMode.InMultiDelivery();

        public string TimeModeDescription => CurrentTimeMode.GetFriendlyTimeDescription(CurrentTimeWanted, Language, Vendor);

        /// <summary>
        /// Vendor and brand have different description overloads, so the choice follows whether a
        /// vendor was loaded.
        /// </summary>
        public string DeliveryModeDescription => Vendor == null ? CurrentDeliveryMode.GetFriendlyDescription(Brand, Language) : CurrentDeliveryMode.GetFriendlyDescription(Vendor);

        /// <summary>
        /// Recomputed from the clock on each read, so the earliest allowed advance time moves
        /// forward while the screen is open.
        /// </summary>
        public DateTime LocalAdvanceOrderTimeMinimum => DateTime.Now.ToNearestMinuteInterval(WantedTimeIntervalMinutes, RoundingMode.Up);

        /// <summary>
        /// Examples: ["asap"] gives false, ["advance"] gives true and ["asap","advance"] gives
        /// true. With delivery selected, ["asap","manualfire"] is filtered to ["asap"], which gives
        /// false. An empty list also gives true, because its count is not 1.
        /// </summary>
        public bool SupportsTimeModeChange => SupportedTimeModes.Count != 1 || SupportedTimeModes.SingleOrDefault() == "advance";

        /// <summary>
        /// True only when advance is the single mode left after the delivery filter.
        /// SetTimeWantedCommand then skips the mode picker and goes straight to the date picker.
        /// </summary>
        public bool SupportsAdvancedOrdersOnly => SupportedTimeModes.Count == 1 && SupportedTimeModes.Single() == "advance";

        public bool ContactlessDelivery
        {
            get => _contactlessDelivery;
            set => SetProperty(ref _contactlessDelivery, value);
        }

        /// <summary>
        /// These members forward to the shared contactless rules object. Only ShowBanner is
        /// re-raised when the rules change; see OnContactlessDeliveryRulesPropertyChanged.
        /// </summary>
        public int DeliveryInstructionsMaxLength => _contactlessDeliveryRules.DeliveryInstructionsMaxUserLength;
        public bool ShowDeliveryInstructions => _contactlessDeliveryRules.ShowDeliveryInstructionsInput;
        public bool ShowContactlessDeliveryCheckbox => _contactlessDeliveryRules.ShowCheckbox;
        public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;
        public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;
        public string ContactlessDeliveryRequest => _contactlessDeliveryRules.ContactlessDeliveryInstructions;

        public DateTime LocalAdvanceOrderTimeMaximum
        {
            get
            {
                // Same-day limit: midnight after the minimum, minus one interval. A minimum of
                // 10:15 gives 23:45 of that day. Otherwise the limit is the minimum plus
                // AdvancedOrderDays, so a minimum of 10:15 with 3 days gives 10:15 three days
                // later.
                if (AdvancedOrderDays == ForceCurrentDay)
                {
                    return LocalAdvanceOrderTimeMinimum.Date
                        .AddDays(1)
                        .AddMinutes(-WantedTimeIntervalMinutes);
                }
                else
                {
                    return LocalAdvanceOrderTimeMinimum.AddDays(AdvancedOrderDays);
                }
            }
        }

        public IList<TimeMode> SupportedTimeModes
        {
            // The manualfire mode is dropped while a delivery mode is selected, and the getter
            // builds a new list on each read in that case. Callers that index into it, such as the
            // time picker, rely on it being read consistently during one dialog.
            get => CurrentDeliveryMode.InMultiDelivery() ? _supportedTimeModes.Where(mode => mode != "manualfire").ToList() : _supportedTimeModes;
            private set
            {
                _supportedTimeModes = value;
                RaisePropertyChanged(() => SupportedTimeModes);
            }
        }

        /// <summary>
        /// Backed by the shared handoff selection, so the value survives navigation and is seen by
        /// the screens that follow.
        /// </summary>
        public DeliveryMode CurrentDeliveryMode
        {
            get => StateManager.CurrentHandoffSelection.DeliveryMode;
            protected set
            {
                StateManager.CurrentHandoffSelection.DeliveryMode = value;
                RaisePropertyChanged(() => CurrentDeliveryMode);
                RaisePropertyChanged(() => DeliveryIsSelected);
                RaisePropertyChanged(() => SavedAddressesVisible);
                RaisePropertyChanged(() => NewAddressVisible);
                RaisePropertyChanged(() => DeliveryModeDescription);
                RaisePropertyChanged(() => AddressSelectorVisible);
                RaisePropertyChanged(() => EditModeText);

                // Delivery being selected counts as the contactless banner having been seen.
                if (DeliveryIsSelected)
                    _contactlessDeliveryRules.RegisterBannerViewed();

                // Changing the delivery mode can remove the current time mode from
                // SupportedTimeModes, for example manualfire when switching to delivery. The time
                // mode then falls back to asap if it is offered, or otherwise to the first mode.
                if (!SupportedTimeModes.Contains(CurrentTimeMode))
                    CurrentTimeMode = SupportedTimeModes.Any(mode => mode == "asap") ? "asap".ToEntityType<TimeMode>() : SupportedTimeModes.First();
            }
        }

        public TimeMode CurrentTimeMode
        {
            get => StateManager.CurrentHandoffSelection.TimeMode;
            protected set
            {
                StateManager.CurrentHandoffSelection.TimeMode = value;
                RaisePropertyChanged(() => CurrentTimeMode);
                RaisePropertyChanged(() => TimeModeDescription);
                RaisePropertyChanged(() => SupportsCheckinTutorial);
            }
        }

        /// <summary>
        /// Null until the user picks a time in the advance date picker. ValidTimeAndAddress rejects
        /// advance mode while this is null.
        /// </summary>
        public DateTime? CurrentTimeWanted
        {
            get => StateManager.CurrentHandoffSelection.TimeWanted;
            protected set
            {
                StateManager.CurrentHandoffSelection.TimeWanted = value;
                RaisePropertyChanged(() => CurrentTimeWanted);
                RaisePropertyChanged(() => TimeModeDescription);
            }
        }
        
        /// <summary>
        /// Text is shown only while saved addresses are visible. Otherwise it is empty, which is
        /// why AddressViewType and CurrentDeliveryMode also raise this property.
        /// </summary>
        public string EditModeText => SavedAddressesVisible ? IsEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing") : string.Empty;

        public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                SetProperty(ref _isEditing, value);
                RaisePropertyChanged(() => EditModeText);
            }
        }

        private bool _isEditing = false;

        /// <summary>
        /// Assigned once in Initialize for logged-in users and otherwise left null;
        /// HasSavedAddresses handles the null case.
        /// </summary>
        public ObservableSingleSelectCollection<DeliveryAddress> DeliveryAddresses
        {
            get
            {
                return _deliveryAddresses;
            }

            set
            {
                _deliveryAddresses = value;
                RaisePropertyChanged(() => DeliveryAddresses);
                RaisePropertyChanged(() => HasSavedAddresses);
                RaisePropertyChanged(() => AddressSelectorVisible);
            }
        }

        public Restaurant Vendor
        {
            get => _vendor;
            protected set
            {
                _vendor = value;
                RaisePropertyChanged(() => Vendor);
                RaisePropertyChanged(() => HasVendor);
            }
        }

        /// <summary>
        /// The loading indicator is switched before the value is stored, using the same flag, so it
        /// shows and hides with each true/false assignment in Continue.
        /// </summary>
        public bool IsUpdatingOrderSetup
        {
            get => _isUpdatingOrderSetup;
            protected set
            {
                ToggleLoadingIndicator(Language.GetText("OrderSetup_Loading"), value);
                SetProperty(ref _isUpdatingOrderSetup, value);
            }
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

        /// <summary>
        /// Passed to SafeOperation in DeleteDeliveryAddressAsync as the busy-flag expression, so
        /// the indicator follows the delete call.
        /// </summary>
        public bool IsDeletingDeliveryAddress
        {
            get => _isDeletingDeliveryAddress;
            set
            {
                ToggleLoadingIndicator(Language.GetText("OrderSetup_DeletingAddress"), value);
                SetProperty(ref _isDeletingDeliveryAddress, value);
            }
        }

        public DeliveryAddressViewType AddressViewType
        {
            get => _addressViewType;
            protected set
            {
                _addressViewType = value;
                RaisePropertyChanged(() => AddressViewType);
                RaisePropertyChanged(() => NewAddressVisible);
                RaisePropertyChanged(() => SavedAddressesVisible);
                RaisePropertyChanged(() => EditModeText);
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// A new command is created on each read. A request for the saved view is turned into the
        /// new-address view when there are no saved addresses.
        /// </summary>
        public ICommand SetDeliveryAddressViewTypeCommand
        {
            get
            {
                return new MvxCommand<DeliveryAddressViewType>(requestedType =>
                {
                    AddressViewType = !HasSavedAddresses ? DeliveryAddressViewType.NewAddress : requestedType;
                });
            }
        }

        private ICommand _continueCommand;
        /// <summary>
        /// The command is cached so that CurrentCommand can be compared with the same instance.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new MvxCommand(async () => await Continue()));
        private async Task Continue()
        {
            CurrentCommand = ContinueCommand;
            // Every exit path, including the early return after a failed address check, sets this
            // back to false and publishes the finished message.
            IsUpdatingOrderSetup = true;

            if ((await ValidTimeAndAddress()))
            {
                // Resolve and validate the delivery address
                if (DeliveryIsSelected)
                {
                    DeliveryAddress address;
                    // A typed address is built with Id 0 and is not saved to the account. Fields
                    // are trimmed, and the contactless text is appended to the instructions. If
                    // SpecialInstructions is null, the result is just the contactless text,
                    // because C# concatenates null as an empty string.
                    if (AddressViewType == DeliveryAddressViewType.NewAddress)
                    {
                        var deliveryInstructions = SpecialInstructions?.Trim();

                        if (ContactlessDelivery)
                            deliveryInstructions += _contactlessDeliveryRules.ContactlessDeliveryInstructions;

                        address = new DeliveryAddress
                        {
                            Id = 0, // This address is to be used as a 'one-off'
                            StreetAddress = StreetAddress?.Trim(),
                            Building = Building?.Trim(),
                            City = City?.Trim(),
                            ZipCode = ZipCode?.Trim(),
                            SpecialInstructions = deliveryInstructions
                        };
                    }
                    else
                    {
                        address = DeliveryAddresses.GetSelectedObject();
                    }

                    // Confirm that this address is available
                    if (Vendor != null && !await ValidateDeliveryAddress(address))
                    {
                        IsUpdatingOrderSetup = false;
                        PublishCommandFinishedMessage();
                        return;
                    }
                    
                    // Stored only after validation succeeds, so later screens read the address
                    // from the shared selection.
                    StateManager.CurrentHandoffSelection.Address = address;
                }

                // Continue
                if (Vendor != null)
                    await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(Vendor.Id));
                else
                    await NavigationService.Navigate<FindLocationsViewModel, FindLocationsViewModel.NavigationParameters>(FindLocationsViewModel.NavigationParameters.CreateMenuNavigation(OrderMode));
            }
            IsUpdatingOrderSetup = false;
            PublishCommandFinishedMessage();
        }

        public ICommand ToggleContactlessDeliveryCommand => new MvxCommand(() => ContactlessDelivery = !ContactlessDelivery);

        public ICommand ShowVendorInfoCommand => new MvxAsyncCommand(async () =>
		{
			if (Vendor != null)
				await this.ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(new VendorInfoViewModel.NavigationParameters(Vendor.Id));
		});

        private ICommand _setDeliveryModeCommand;
        public ICommand SetDeliveryModeCommand => _setDeliveryModeCommand ?? (_setDeliveryModeCommand = new MvxCommand(async () =>
        {
            CurrentCommand = SetDeliveryModeCommand;

            // With one mode or none there is nothing to choose, so no dialog opens.
            if (SupportedDeliveryModes.Count <= 1)
            {
                PublishCommandFinishedMessage();
                return;
            }

            var choices = Vendor == null ? SupportedDeliveryModes.Select(mode => mode.GetFriendlyDescription(Brand, Language)).ToList() :
                SupportedDeliveryModes.Select(mode => mode.GetFriendlyDescription(Vendor)).ToList();

            // The choice labels are built in the same order as SupportedDeliveryModes, so a dialog
            // index maps straight back to a mode and to its label.
            var parameters = new ChoiceListDialogParameters
            {
                Title = Language.GetText("Basket_PickupTypePrompt"),
                Choices = choices,
                SelectedIndex = SupportedDeliveryModes.IndexOf(CurrentDeliveryMode),
                NeutralButton = Language.GetText("Basket_DialogCancelPrompt")
            };

            var selectedIndex = await InputService.GetChoiceListAsync(parameters);
            if (selectedIndex != null)
            {
                // Assigning through the setter refreshes the dependent properties and may reset
                // the time mode. The label is then taken from choices at the same position, so it
                // matches the chosen mode.
                CurrentDeliveryMode = SupportedDeliveryModes[selectedIndex.Value];

                var modeLabelIndex = SupportedDeliveryModes.IndexOf(CurrentDeliveryMode);
                StateManager.CurrentHandoffSelection.DeliveryModeLabel = choices[modeLabelIndex];
            }

            PublishCommandFinishedMessage();
        }));

        private ICommand _setTimeWantedCommand;
        public ICommand SetTimeWantedCommand => _setTimeWantedCommand ?? (_setTimeWantedCommand = new MvxCommand(async () =>
        {
            CurrentCommand = SetTimeWantedCommand;
            var continueToTimeSelection = true;

            // Get requested time mode
            if (SupportsTimeModeChange && !SupportsAdvancedOrdersOnly)
            {
                var timeModeParameters = new ChoiceListDialogParameters
                {
                    Title = Language.GetText("Basket_WantedTimePrompt"),
                    Choices = SupportedTimeModes.Select(mode => mode.GetFriendlyDescription(Language, Vendor)).ToList(),
                    SelectedIndex = SupportedTimeModes.IndexOf(CurrentTimeMode),
                    NeutralButton = Language.GetText("Basket_DialogCancelPrompt")
                };

                var selectedIndex = await InputService.GetChoiceListAsync(timeModeParameters);
                if (selectedIndex != null)
                    CurrentTimeMode = SupportedTimeModes[selectedIndex.Value];
                else
                    continueToTimeSelection = false;
            }

            // Only advance mode needs a specific time. Cancelling the mode picker also ends the
            // command here.
            if (CurrentTimeMode != "advance" || !continueToTimeSelection)
            {
                PublishCommandFinishedMessage();
                return;
            }

            // Get requested time wanted if advance order
            var timeWantedParameters = new DateTimeDialogParameters
            {
                Title = Language.GetText("Basket_WantedTimePrompt"),
                PositiveButton = Language.GetText("Basket_DialogOkPrompt"),
                NegativeButton = Language.GetText("Basket_DialogCancelPrompt"),
                InitialDate = CurrentTimeWanted ?? LocalAdvanceOrderTimeMinimum,
                MinimumDate = LocalAdvanceOrderTimeMinimum,
                MaximumDate = LocalAdvanceOrderTimeMaximum
            };

            var timeWanted = await InputService.GetDateTimeAsync(timeWantedParameters);
            // Cancelling the date picker keeps any earlier wanted time.
            if (timeWanted != null)
                CurrentTimeWanted = timeWanted.Value;

            PublishCommandFinishedMessage();
        }));

        private ICommand _manualFireTutorialCommand;
        public ICommand ManualFireTutorialCommand => _manualFireTutorialCommand ?? (_manualFireTutorialCommand = new MvxCommand(async () =>
        {
            CurrentCommand = ManualFireTutorialCommand;

            var parameters = new DialogParameters
            {
                Title = Vendor.GetAboutManualFire(Language),
                Message = Language.GetText("ManualFire_Tutorial"),
                PositiveButton = Language.GetText("Basket_DialogOkPrompt")
            };

            await InputService.GetChoiceAsync(parameters);

            PublishCommandFinishedMessage();
        }));

        private ICommand _setSavedDeliveryAddressCommand;
        public ICommand SetSavedDeliveryAddressCommand => _setSavedDeliveryAddressCommand ?? (_setSavedDeliveryAddressCommand = new MvxCommand<SelectableObject<DeliveryAddress>>(SetSavedDeliveryAddress));
        private void SetSavedDeliveryAddress(SelectableObject<DeliveryAddress> address)
        {
            CurrentCommand = SetSavedDeliveryAddressCommand;
            // Selection is made by the address object; the collection keeps the single selected
            // item that Continue and IsSavedAddressValid read.
            DeliveryAddresses.SelectObject(address.Object);
            
            PublishCommandFinishedMessage();
        }

        private ICommand _deleteDeliveryAddressCommand;
        public ICommand DeleteDeliveryAddressCommand => _deleteDeliveryAddressCommand ?? (_deleteDeliveryAddressCommand = new MvxCommand<SelectableObject<DeliveryAddress>>(DeleteDeliveryAddressAsync));
        private async void DeleteDeliveryAddressAsync(SelectableObject<DeliveryAddress> address)
        {
            CurrentCommand = DeleteDeliveryAddressCommand;
            // The position is captured before deletion and passed with the finished message on
            // every path, including when the user declines.
            var index = DeliveryAddresses.IndexOf(address);

            var inputParameters = new DialogParameters()
            {
                Title = Language.GetText("OrderSetup_DialogDeletePrompt"),
                Message = Language.GetText("OrderSetup_DialogSurePrompt"),
                PositiveButton = Language.GetText("OrderSetup_DialogYesPrompt"),
                NegativeButton = Language.GetText("OrderSetup_DialogNoPrompt")
            };
            if (await InputService.GetChoiceAsync(inputParameters) != ButtonType.Positive)
            {
                PublishCommandFinishedMessage(index);
                return;
            }

            // The server delete runs first, and the address is removed from the local list only in
            // onSuccess. If the server call fails, the list is left as it was.
            await SafeOperation(Task.Run(async () => { await UserService.DeleteDeliveryAddress(address.Object.Id); }),
                () => IsDeletingDeliveryAddress,
                errorHandler: exception =>
                {
                    PublishCommandFinishedMessage(index);
                    return false;
                },
                onSuccess: () =>
                {
                    DeliveryAddresses.RemoveObject(address.Object);

                    // When the last address goes, the view falls back to the new-address form.
                    if (!HasSavedAddresses)
                    {
                        AddressViewType = DeliveryAddressViewType.NewAddress;
                        RaisePropertyChanged(() => AddressSelectorVisible);
                    }

                    RaisePropertyChanged(() => DeliveryAddresses);

                    // The index is clamped to the shortened list. With 3 addresses, deleting
                    // position 2 leaves 2 items, so the index becomes 1. Deleting the only address
                    // gives -1.
                    if (index >= DeliveryAddresses.Count())
                    {
                        index--;
                    }

                    PublishCommandFinishedMessage(index);
                    return OperationResult.NoMessage();
                });
        }

        private ICommand _toggleEditModeCommand;
        public ICommand ToggleEditModeCommand => _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
        {
            CurrentCommand = ToggleEditModeCommand;

            IsEditing = !IsEditing;
            PublishCommandFinishedMessage();
        }));
        #endregion

        /// <summary>
        /// Checks run in order: an advance time must be set, then pickup availability at a vendor,
        /// then the delivery address. The first failure shows its dialog and returns false.
        /// </summary>
        private async Task<bool> ValidTimeAndAddress()
        {
            // Confirm that the future time is set if required
            if (CurrentTimeMode == "advance" && !CurrentTimeWanted.HasValue)
            {
                var parameters = new DialogParameters
                {
                    Title = Language.GetText("Basket_WantedTimePrompt"),
                    Message = Language.GetText("DisplayExtension_Advance_Default"),
                    PositiveButton = Language.GetText("Button_Ok")
                };

                await InputService.GetChoiceAsync(parameters);

                return false;
            }

            // If it is pickup, confirm that the wanted time is supported
            if (!DeliveryIsSelected && Vendor != null && CurrentTimeMode != "manualfire")
            {
                // Asap, or any mode without a chosen time, is checked against the current time;
                // otherwise the chosen wanted time is used.
                DateTime timeToCheck = CurrentTimeMode != "asap" && CurrentTimeWanted.HasValue ? CurrentTimeWanted.Value : DateTime.Now;

                var pickupAvailable = false;
                var checkSucceeded = false;
                await SafeOperation(Task.Run(async () =>
                {
                    pickupAvailable = await _searchService.IsAvailable(Vendor.Id, CurrentDeliveryMode, timeToCheck);
                }), onSuccess: () =>
                {
                    // checkSucceeded becomes true only in onSuccess, so a failed availability call
                    // stops Continue without the not-supported dialog.
                    checkSucceeded = true;
                    return OperationResult.NoMessage();
                });

                if (!checkSucceeded)
                    return false;

                if (!pickupAvailable)
                {
                    var mode = CurrentDeliveryMode.GetFriendlyDescription(Vendor);
                    var parameters = new DialogParameters
                    {
                        Title = Language.GetText("OrderSetup_DeliveryModeNotSupportedTitle", mode),
                        Message = Language.GetText("OrderSetup_DeliveryModeNotSupportedAtTime", Vendor.Name, mode),
                        PositiveButton = Language.GetText("Button_Ok")
                    };

                    await InputService.GetChoiceAsync(parameters);

                    return false;
                }
            }

            // Pickup needs no address. A saved view with a selected address passes without
            // checking the form fields.
            if (!DeliveryIsSelected || IsSavedAddressValid())
            {
                return true;
            }

            return await IsValidAddressFields();
        }

        private bool IsSavedAddressValid()
        {
            // A saved view with nothing selected fails here, and then IsValidAddressFields also
            // returns false for that view without showing a dialog.
            return AddressViewType == DeliveryAddressViewType.SavedAddresses && DeliveryAddresses.GetSelectedObject() != null;
        }

        private async Task<bool> IsValidAddressFields()
        {
            if (AddressViewType != DeliveryAddressViewType.NewAddress)
                return false;

            var invalidField = string.Empty;
            var invalidFieldTitle = Language.GetText("OrderSetup_InvalidAddressField_Title");

            // Each failing check overwrites invalidField, so only the last failure is shown. For
            // example, a bad zip code and an empty city show only the city message, and an empty
            // street overrides both. The length check runs last and also replaces the title.
            if (!ZipCode.IsValidZipCode())
                invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_ZipCode").ToLower());

            if (string.IsNullOrWhiteSpace(City))
                invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_City").ToLower());

            if (string.IsNullOrWhiteSpace(StreetAddress))
                invalidField = Language.GetText("OrderSetup_InvalidAddressField", Language.GetText("OrderSetup_StreetAddress").ToLower());

            // The length limit applies only while the instructions input is shown. It compares the
            // untrimmed text, without the contactless text that Continue appends.
            if (_contactlessDeliveryRules.ShowDeliveryInstructionsInput && SpecialInstructions?.Length > DeliveryInstructionsMaxLength)
            {
                invalidFieldTitle = Language.GetText("OrderSetup_OtherInstructions_MaxLengthExceeded_Title");
                invalidField = Language.GetText("OrderSetup_OtherInstructions_MaxLengthExceeded", DeliveryInstructionsMaxLength);
            }

            if (string.IsNullOrEmpty(invalidField))
                return true;

            var parameters = new DialogParameters
            {
                Title = invalidFieldTitle,
                Message = invalidField,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await InputService.GetChoiceAsync(parameters);

            return false;
        }

        /// <summary>
        /// Returns true unless the coverage result says delivery is impossible; in that case the
        /// result's own message is shown in a dialog.
        /// </summary>
        private async Task<bool> ValidateDeliveryAddress(DeliveryAddress address)
        {
            DeliveryAvailability availability = null;
            var errorMessage = string.Empty;

            await SafeOperation(Task.Run(async () =>
            {
                // Coverage is checked with the selected delivery mode, falling back to the
                // restaurant's first delivery mode; with no delivery modes the check is skipped
                // and the address is accepted.
                var supportedModes = Vendor.GetSupportedDeliveryModes().Where(m => m.InMultiDelivery()).ToList();

                if (!supportedModes.IsNullOrEmpty())
                    availability = await _searchService.CheckDeliveryCoverage(Vendor.Id, address, supportedModes.Contains(CurrentDeliveryMode) ? CurrentDeliveryMode : supportedModes.First(), CurrentTimeMode, CurrentTimeWanted);

            }), onSuccess: () =>
                {
                    // A null availability (no delivery modes to check) leaves errorMessage empty,
                    // so the address is accepted.
                    if (availability != null && !availability.CanDeliver)
                        errorMessage = availability.Message;
                    
                    return OperationResult.NoMessage();
                });

            if (string.IsNullOrEmpty(errorMessage))
                return true;

            var infoParameters = new DialogParameters
            {
                Title = Language.GetText("OrderSetup_DeliveryModeNotSupportedTitle", CurrentDeliveryMode.GetFriendlyDescription(Vendor)),
                Message = errorMessage,
                PositiveButton = Language.GetText("Button_Ok")
            };

            await InputService.GetChoiceAsync(infoParameters);

            return false;
        }

        private void OnContactlessDeliveryRulesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only banner visibility is forwarded; other rule changes do not re-raise their bound
            // properties here.
            if (e.PropertyName == nameof(IContactlessDeliveryRules.ShowBanner))
                RaisePropertyChanged(() => ShowContactlessDeliveryBanner);
        }

        public void Prepare(NavigationParameters parameter)
        {
            // Stored for Initialize, which reads OrderMode and VendorId from it.
            _parameters = parameter;
        }
    }
}
