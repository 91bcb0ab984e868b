/*
 * Collects an email address so the user can ask to be notified when ordering becomes available at
 * a vendor. Prepare stores the vendor id and a prefilled email, and Initialize loads the
 * restaurant on a worker task. NotifyCommand validates the email and sends the request with the
 * loaded restaurant's id. On success it shows a confirmation dialog and then closes the screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Plugin.Messenger;
using AppCore;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Extensions;
using System.Diagnostics.CodeAnalysis;
using MibeRex.Entities;
using AppCore.Logging;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Vendor
{
    public class NotifyOrderingAvailableViewModel : ViewModelBase, IMvxViewModel<NotifyOrderingAvailableViewModel.NavigationParameters>
    {
        public class NavigationParameters
        {
            public long VendorId { get; set; }

            public string Email { get; set; }
            
            public NavigationParameters()
            {
            }

            public NavigationParameters(long vendorId, string email)
            {
                VendorId = vendorId;
                Email = email;
            }
        }

        private NavigationParameters _parameters;

        /// <summary>
        /// Public code passed with the invalid-email validation failure.
        /// </summary>
        public const int InvalidEmail = 100;
        
        private readonly ISearchService _searchService;

        private Restaurant _restaurant;
        private string _email;
        private bool _isNotifyingOrderingAvailability;
        private ICommand _notifyCommand;

        public NotifyOrderingAvailableViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IDialogInputService inputService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, inputService: inputService)
        {
            _searchService = searchService;
        }

        public override async Task Initialize()
        {
            // Copied before loading, so the field is filled even if the restaurant load fails.
            Email = _parameters.Email;

            // Failures go to InitResultError and success to InitResultSuccess. LoadRestaurant sets
            // Restaurant as a side effect.
            await SafeOperation(Task.Run(async () => await LoadRestaurant()),
                                 errorHandler: InitResultError,
                                 onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        private async Task<Restaurant> LoadRestaurant()
        {
            // Assigns through the property so bindings are notified, and returns the same value.
            return Restaurant = await _searchService.GetRestaurant(_parameters.VendorId);
        }

        public Restaurant Restaurant
        {
            get
            {
                return _restaurant;
            }

            set
            {
                _restaurant = value;

                RaisePropertyChanged(() => Restaurant);
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                _email = value;

                RaisePropertyChanged(() => Email);
            }
        }

        public bool IsNotifyingOrderingAvailability
        {
            get
            {
                return _isNotifyingOrderingAvailability;
            }

            set
            {
                // The indicator is toggled on every set, before the stored value changes.
                ToggleLoadingIndicator(Language.GetText("NotifyOrderingAvailable_LoadingIndicator_Message"), value);

                SetProperty(ref _isNotifyingOrderingAvailability, value);
            }
        }

        /// <summary>
        /// Cached on first read, and Validate runs before the send. Restaurant.Id is read when the
        /// command executes, so the send depends on the restaurant having loaded.
        /// </summary>
        public ICommand NotifyCommand => _notifyCommand ??
                                         (_notifyCommand = AsyncValidatedCommand(
                                                            async (obj, token) =>
                                                            {
                                                                await SafeOperation(UserService.NotifyOrderingAvailable(Restaurant.Id, Email),
                                                                                    () => IsNotifyingOrderingAvailability,
                                                                                    onSuccessAsync: OnNotifyOrderingAvailableSuccess);
                                                            },
                                                            Validate));

        private async Task<OperationResult> OnNotifyOrderingAvailableSuccess()
        {
            // Awaited, so the screen closes only after the dialog call returns.
            await InputService.GetChoiceAsync(new DialogParameters
            {
                Title = Language.GetText("NotifyOrderingAvailable_AlertMessageTitle"),
                Message = Language.GetText("NotifyOrderingAvailable_AlertMessage"),
                PositiveButton = Language.GetText("DefaultDialogOKText")
            });

            await NavigationService.Close(this);

            return OperationResult.NoMessage();
        }

        private CommandValidationResult Validate()
        {
            // Reading NotifyCommand here returns the cached instance, since Validate is only wired
            // into that command.
            CurrentCommand = NotifyCommand;

            // A failing address stops the command before any request is sent, and the failure
            // carries code InvalidEmail (100).
            if (!Email.IsValidEmailAddress())
            {
                return CommandValidationFailure(Language.GetText("NotifyOrderingAvailable_Error_InvalidEmail"), InvalidEmail);
            }

            return CommandValidationResult.Success();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
