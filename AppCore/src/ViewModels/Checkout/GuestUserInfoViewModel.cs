/*
 * Captures a guest's first name, last name and email for checkout without an account, or lets the
 * user sign in instead. Initialize prefills the fields from guest details kept in the key-value
 * store. The continue command validates the three fields, writes them into the stored details (or
 * into new details) and moves on to payment options. The login command opens the login flow and,
 * once a user exists, moves to payment options with a bundle carrying the in-place key.
 */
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
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    [DoesNotRequireLoading]
    public class GuestUserInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Error codes sent with the command-finished message, so the view can tell which field
        /// failed validation.
        /// </summary>
        public const int FirstNameError = 101;
        public const int LastNameError = 102;
        public const int EmailError = 103;

        private readonly IKeyValueStore _keyValueStore;

        public GuestUserInfoViewModel(IMvxMessenger messenger, IBasketService basketService, IUserService userService, IAppConfiguration configuration, IKeyValueStore keyValueStore, ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
        }

        private string _firstName;
        private string _lastName;
        private string _email;
        /// <summary>
        /// Kept from Initialize so that continuing updates the same stored object and keeps its
        /// other values, such as a contact number saved on another screen.
        /// </summary>
        private GuestUserDetails _existingGuestDetails;

        public override System.Threading.Tasks.Task Initialize()
        {
            _existingGuestDetails = _keyValueStore.Get<GuestUserDetails>(StoreKey.GuestUserDetails);
            if (_existingGuestDetails != null)
            {
                FirstName = _existingGuestDetails.FirstName;
                LastName = _existingGuestDetails.LastName;
                Email = _existingGuestDetails.EmailAddress;
            }
            return base.Initialize();
        }

        public ICommand LoginCommand => new MvxAsyncCommand(() =>
        {
            // A signed-in user has nothing to log into, so the command ends at once.
            if (CurrentUser != null) return System.Threading.Tasks.Task.CompletedTask; //Should never happen, just a safe guard

            LogEvent("LoginView", "LoadedFromGuesUserInfo");
            return ShowLoginSubViewModel(successful =>
            {
                // The callback is given a success flag but checks CurrentUser instead; if no user
                // results, nothing is navigated.
                if (CurrentUser == null) return System.Threading.Tasks.Task.CompletedTask;

                var backStackNavigationParameters = new MvvmCross.ViewModels.MvxBundle(new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"__IN_PLACE__", ""}
                    });

                return NavigationService.Navigate<PaymentOptionsViewModel>(backStackNavigationParameters);
            });
        });

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                RaisePropertyChanged(() => LastName);
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        private ICommand _continueAsGuestCommand;
        public ICommand ContinueGuestCheckoutCommand
        {
            get
            {
                return _continueAsGuestCommand ?? (_continueAsGuestCommand = AsyncValidatedCommand((obj, token) =>
                {
                    // Reuses the loaded details when present, so values not set on this screen are
                    // preserved.
                    var guestDetails = _existingGuestDetails ?? new GuestUserDetails();

                    guestDetails.FirstName = FirstName;
                    guestDetails.LastName = LastName;
                    guestDetails.EmailAddress = Email;

                    // Saved before navigating, so later screens can read the guest details from
                    // the store.
                    _keyValueStore.Store(StoreKey.GuestUserDetails, guestDetails);

                    return NavigationService.Navigate<PaymentOptionsViewModel>();
                }, validateForm));
            }
        }

        private CommandValidationResult validateForm()
        {
            CurrentCommand = ContinueGuestCheckoutCommand;

            // Checks run in order and stop at the first failure: first name, then last name, then
            // email, each publishing its own error code. Whitespace-only names such as "  " fail.
            if (string.IsNullOrWhiteSpace(FirstName)) return CommandValidationResult.Failure("Please enter your first name", _ => PublishCommandFinishedMessage(FirstNameError));
            if (string.IsNullOrWhiteSpace(LastName)) return CommandValidationResult.Failure("Please enter your last name", _ => PublishCommandFinishedMessage(LastNameError));
            // The email check is an extension call, so a null Email still reaches it.
            if (!Email.IsValidEmailAddress()) return CommandValidationResult.Failure("Please enter an email address", _ => PublishCommandFinishedMessage(EmailError));

            return CommandValidationResult.Success();
        }
    }
}
