/*
 * Runs a sign-up form. Initialize takes the supported countries and default country from the state
 * manager and marks loading successful only when no user is logged in. Picking a country from a
 * choice dialog resets the rewards opt-in, which is on for US and off otherwise. That dialog
 * appears only when more than one country is supported. The create command validates the fields in
 * order, then creates the account on a background task. If that leaves the user logged in, it
 * writes the opt-in while keeping the other fetched contact options, and success returns true to
 * the caller.
 */
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;
using AppCore.Services;
using System.Collections.Generic;
using AppCore.Logging;
using AppCore.Extensions;
using System.Linq;
using System;
using AppCore.ViewModels.Base;
using MibeRex.Entities;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using AppCore.Configuration;
using System.Threading.Tasks;

namespace AppCore.ViewModels.User
{
    public class CreateAccountViewModel : ViewModelBase, IReturn<bool>, IMvxViewModel<CreateAccountViewModel.NavigationParameters>
    {
        public class NavigationParameters : SubViewModelParametersBase
        { 
        }

        /// <summary>
        /// Codes sent with validation failures to identify the field; ConfirmPasswordError covers
        /// both a blank confirmation and a mismatch.
        /// </summary>
        public const int EmailError = 1;
        public const int PasswordError = 2;
        public const int ConfirmPasswordError = 3;
        public const int FirstNameError = 4;
        public const int LastNameError = 5;

        private const string CountryUnitedStates = "US";

        private string _email;
        private string _password;
        private string _confirmPassword;
        private string _firstName;
        private string _lastName;
        private bool _isCreatingAccount;
        private IList<string> _supportedCountries;
        private bool _optInRewardsAndDeals;
        private string _currentCountry;
        private ICommand _selectCountryCommand;
        private ICommand _createAccountCommand;
        private NavigationParameters _parameters;

        public CreateAccountViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IStateManager stateManager, IDialogInputService inputService) : base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, stateManager, inputService)
        {
        }

        public override Task Initialize()
        {
            InitSubViewModel(_parameters);

            SupportedCountries = StateManager.SupportedCountries;
            // Falls back to "US" when there is no current restaurant or its country is null. The
            // setter then sets the opt-in, so a restaurant country of "CA" starts it at false.
            CurrentCountry = StateManager.CurrentRestaurant?.Country ?? CountryUnitedStates;


            // A user who is already logged in gets FinishedLoading(false).
            LoadingSuccessful = !StateManager.IsUserLoggedIn;
            FinishedLoading(LoadingSuccessful);
            return base.Initialize();
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        public string LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }

        public bool IsCreatingAccount
        {
            get => _isCreatingAccount;
            set
            {
                // The loading indicator is toggled on every assignment, even when the value is
                // unchanged, before the value is stored.
                ToggleLoadingIndicator(Language.GetText("CreateAccount_LoadingIndicator"), value);
                SetProperty(ref _isCreatingAccount, value);
            }
        }

        /// <summary>
        /// True only when at least two countries are supported; a single country leaves nothing to
        /// choose.
        /// </summary>
        public bool ShowCountrySelector => !SupportedCountries.IsNullOrEmpty() && SupportedCountries.Count > 1;

        public IList<string> SupportedCountries
        {
            get => _supportedCountries;
            private set
            {
                SetProperty(ref _supportedCountries, value);
                // ShowCountrySelector is computed from this list, so its change is raised by hand.
                RaisePropertyChanged(() => ShowCountrySelector);
            }
        }

        public bool OptInRewardsAndDeals
        {
            get => _optInRewardsAndDeals;
            set => SetProperty(ref _optInRewardsAndDeals, value);
        }

        public string CurrentCountry
        {
            get => _currentCountry;
            private set
            {
                SetProperty(ref _currentCountry, value);
                // Any country assignment overwrites the user's opt-in choice: "US" sets it true,
                // anything else sets it false.
                OptInRewardsAndDeals = _currentCountry == CountryUnitedStates;
            }
        }

        public ICommand SelectCountryCommand => _selectCountryCommand ?? (_selectCountryCommand = new MvxCommand(async () =>
        {
            CurrentCommand = SelectCountryCommand;
            // With no selector to show, the command finishes at once without opening a dialog.
            if (!ShowCountrySelector)
            {
                PublishCommandFinishedMessage();
                return;
            }

            var dialogParams = new ChoiceListDialogParameters
            {
                Title = Language.GetText("CreateAccount_SelectCountry"),
                Choices = SupportedCountries.Select(country => country.GetFullCountryName()).ToList(),
                NeutralButton = Language.GetText("Button_Cancel")
            };
            var selection = await InputService.GetChoiceListAsync(dialogParams);
            // A selection with no value leaves the current country and opt-in unchanged.
            if (selection.HasValue)
                CurrentCountry = SupportedCountries[selection.Value];

            PublishCommandFinishedMessage();
        }));

        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = AsyncValidatedCommand(
            async (obj, token) =>
            {
                await SafeOperation(Task.Run(async () =>
                {
                    await UserService.CreateAccount(FirstName, LastName, Email, Password);

                    // Contact options are written only if CreateAccount left the user logged in.
                    // They are fetched first, so follow-ups, upsell and email receipts keep their
                    // current values and only the rewards opt-in is replaced.
                    if (StateManager.IsUserLoggedIn)
                    {
                        var contactOptions = await UserService.GetContactOptions();
                        await UserService.UpdateContactOptions(OptInRewardsAndDeals,
                                                               contactOptions.FollowUps,
                                                               contactOptions.Upsell,
                                                               contactOptions.EmailReceipts);
                    }
                }), () => IsCreatingAccount, onSuccessAsync: OnCreateAccountSuccess);
            },
                ValidateForm,
            obj => !IsCreatingAccount
        ));

        /// <summary>
        /// Built anew on every access, unlike the cached commands.
        /// </summary>
        public ICommand ToggleOptInRewardsAndDealsCommand => new MvxCommand(() => OptInRewardsAndDeals = !OptInRewardsAndDeals);

        private async Task<OperationResult> OnCreateAccountSuccess()
        {
            // True is returned only for a logged-in user; either way the operation reports no
            // message.
            if (StateManager.IsUserLoggedIn) await ReturnResult(true);
            return OperationResult.NoMessage();
        }

        private CommandValidationResult ValidateForm()
        {
            // The create command is recorded as current before any failure can be returned.
            CurrentCommand = CreateAccountCommand;

            // Checks run in order and the first failure wins. With a valid email and password but
            // a mismatched confirmation, ConfirmPasswordError is reported even if the first name
            // is blank.
            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_Email", EmailError);

            if (!Password.IsValidPassword())
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_Password", PasswordError);

            if (string.IsNullOrWhiteSpace(ConfirmPassword))
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_ConfirmPassword", ConfirmPasswordError);

            if (Password != ConfirmPassword)
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_PasswordsDoNotMatch", ConfirmPasswordError);

            if (string.IsNullOrWhiteSpace(FirstName))
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_FirstName", FirstNameError);

            if (string.IsNullOrWhiteSpace(LastName))
                return CommandValidationLocalizedFailure("CreateAccount_Validation_ErrorMessage_LastName", LastNameError);

            return CommandValidationResult.Success();
        }
        /// <summary>
        /// Stores the parameters that Initialize passes to InitSubViewModel.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
