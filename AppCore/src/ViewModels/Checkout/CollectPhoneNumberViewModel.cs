/*
 * Collects a contact phone number before the order is placed and stores it on the current basket.
 * Initialize loads the basket's restaurant and prefills the number. For a signed-in user the
 * number comes from the basket; otherwise it comes from the guest details saved in the key-value
 * store. The collect command validates the number and writes it to the basket. For a user who is
 * not logged in, it also saves the number into the stored guest details, and then it navigates to
 * the order placement screen.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class CollectPhoneNumberViewModel : ViewModelBase
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly ISearchService _searchService;
        /// <summary>
        /// Guest details from the store, loaded in Initialize for guests and reloaded or created in
        /// SavePhoneNumber when still null.
        /// </summary>
        private GuestUserDetails _guestUserDetails;

        public CollectPhoneNumberViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, IKeyValueStore keyValueStore, IMvxJsonConverter jsonConverter, ISearchService searchService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IStateManager stateManager)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
            _searchService = searchService;
        }


        private Restaurant _restaurant;

        public Restaurant Restaurant
        {
            get { return _restaurant; }
            private set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        private string _contactNumber;

        public string ContactNumber
        {
            get { return _contactNumber; }
            set
            {
                _contactNumber = value;
                RaisePropertyChanged(() => ContactNumber);
            }
        }

        public override Task Initialize()
        {
            // The base initialization is chained with ContinueWith, so it runs whether the lookup
            // succeeded or failed.
            return SafeOperation(async () =>
            {
                // The restaurant is looked up by the vendor id of the current basket.
                Restaurant = await _searchService.GetRestaurant(CurrentBasket.VendorId);
                if (CurrentUser != null)
                {
                    ContactNumber = CurrentBasket.ContactNumber;
                }
                else
                {
                    _guestUserDetails = _keyValueStore.Get<GuestUserDetails>(StoreKey.GuestUserDetails);
                    // With no stored guest details the number stays null, and the field starts
                    // empty.
                    ContactNumber = _guestUserDetails?.ContactNumber;
                }

            }, onSuccess: InitResultSuccess, errorHandler: InitResultError).ContinueWith(_ => base.Initialize());
        }

        protected CommandValidationResult ValidateForContinue()
        {
            CurrentCommand = CollectNumberCommand;

            // IsValidPhoneNumber is an extension method, so it is still called when ContactNumber
            // is null.
            if (!ContactNumber.IsValidPhoneNumber()) return CommandValidationLocalizedFailure("Phone_Validation_InvalidNumber");

            return CommandValidationResult.Success();
        }

        private ICommand _collectNumberCommand;
        public ICommand CollectNumberCommand => _collectNumberCommand ?? (_collectNumberCommand = AsyncValidatedCommand(SavePhoneNumber, ValidateForContinue));

        private Task SavePhoneNumber(object obj, CancellationToken token)
        {
            try
            {
                // Written to the basket for every user, logged in or not.
                CurrentBasket.ContactNumber = _contactNumber;

                if (!StateManager.IsUserLoggedIn)
                {
                    // Falls back to a new object when nothing is stored, so the write below always
                    // has details to save.
                    if (_guestUserDetails == null) _guestUserDetails = _keyValueStore.Get<GuestUserDetails>(StoreKey.GuestUserDetails) ?? new GuestUserDetails();

                    _guestUserDetails.ContactNumber = _contactNumber;

                    _keyValueStore.Store(StoreKey.GuestUserDetails, _guestUserDetails);
                }

                return NavigationService.Navigate<PlaceOrderViewModel>();
            }
            catch (Exception e)
            {
                // On failure the error is reported along with an action that clears the navigation
                // stack back to the home screen. A completed task is returned so the command still
                // finishes.
                ReportError(new ExceptionMessagePayload(e, task: () => ClearStackAndShowViewModel<HomeViewModel, HomeViewModel.NavigationParameters>(null)));
                return Task.CompletedTask;
            }
        }
    }
}
