/*
 * Drives the email and password sign-in screen and returns true to its caller once a user is
 * signed in, either directly or through the create-account sub-screen. Prepare stores the
 * navigation parameters, and Initialize then reads the title from them, so Prepare must run first.
 * Each sign-in action checks SupportsOloAuthentication and stops when it is off. The login command
 * also validates the form and is disabled while authenticating.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Generic;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AppCore.Extensions;
using System.Linq.Expressions;

namespace AppCore.ViewModels.User
{
    public class LoginViewModel : LoginViewModelBase,
                                  IReturn<bool>,
                                  IMvxViewModel<LoginViewModel.NavigationParameters>
    {
        NavigationParameters _parameters;
        #region Fields
        ICommand _loginCommand;
        string _email;
        string _password;
        #endregion

        #region Constants
        /// <summary>
        /// These codes travel with the validation failures, so the email and password errors can be
        /// told apart by value.
        /// </summary>
        public const int EmailError = 101;
        public const int PasswordError = 201;
        #endregion

        public class NavigationParameters : SubViewModelParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string title, IMvxLanguageBinder language)
            {
                // A null, empty or whitespace title falls back to the localized default; the
                // parameterless constructor leaves Title null.
                Title = !string.IsNullOrWhiteSpace(title) ? title : language.GetText("Login_Title");
            }

            public string Title { get; set;  }
        }

        #region Constructor

        public LoginViewModel(IMvxMessenger messenger,
                              IBasketService basketService,
                              IUserService userService,
                              IAppConfiguration configuration,
                              ILogger logger,
                              IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        public override Task Initialize()
        {
            InitSubViewModel(_parameters);

            ExternalAuthenticationProviders = LoginProviderService.GetNativeLoginProviderSlugs();
            Title = _parameters.Title;
            // Loading counts as successful only when nobody is already signed in; an existing
            // current user makes it report failure.
            LoadingSuccessful = UserService.CurrentUser == null;
            FinishedLoading(LoadingSuccessful);
            return base.Initialize();
        }

        #endregion

        #region Properties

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

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string Title { get; private set;  }
        #endregion

        #region Commands

        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = AsyncValidatedCommand(async (obj, token) =>
        {
            // When this authentication is not supported, -1 is published as the finished index and
            // no login is attempted.
            if (!SupportsOloAuthentication)
            {
                PublishCommandFinishedMessage(-1);
                return;
            }

            await SafeOperation(async () =>
            {
                await UserService.Login(Email, Password);
            }, 
            () => IsAuthenticating,
            false,
            null,
            null,
            async () =>
            {
                // On a successful login the caller receives true through ReturnResult.
                await ReturnResult(true);
                return OperationResult.NoMessage();
            }, false);
        }, ValidateForm, (obj) => !IsAuthenticating));


        /// <summary>
        /// A new command is built on every read; it opens the bundled licenses page in the web
        /// view.
        /// </summary>
        public ICommand ViewLicensesCommand => new MvxAsyncCommand(() => NavigationService.Navigate<WebViewModel, WebViewModel.NavigationParameters>(
            new WebViewModel.NavigationParameters("local://Licenses.html", "Licenses", false)));

        private CommandValidationResult ValidateForm()
        {
            CurrentCommand = LoginCommand;
            // The email is checked first, so only one failure is ever returned. A valid email with
            // a blank or whitespace password yields PasswordError.
            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("Login_InvalidEmail", EmailError);
            else if (string.IsNullOrWhiteSpace(Password))
                return CommandValidationLocalizedFailure("Login_InvalidPassword", PasswordError);

            return CommandValidationResult.Success();
        }

        public ICommand CreateAccountCommand => new MvxAsyncCommand(() =>
        {
            if (!SupportsOloAuthentication) return Task.CompletedTask;

            return this.ShowSubViewModel<CreateAccountViewModel, bool, CreateAccountViewModel.NavigationParameters>(
                new CreateAccountViewModel.NavigationParameters(),
                async (successful) =>
                {
                    // The sub-screen's result alone is not enough: login completes only when it
                    // reports success and a current user now exists.
                    if (!successful || CurrentUser == null) return;
                    await ReturnResult(true);
                });
        });

        /// <summary>
        /// Like CreateAccountCommand, this creates a fresh command on each read instead of caching
        /// one.
        /// </summary>
        public ICommand ForgotPasswordCommand => new MvxAsyncCommand(async () =>
        {
            if (!SupportsOloAuthentication) return;

            await NavigationService.Navigate<ForgotPasswordViewModel>();
        });

        #endregion

        public void Prepare(NavigationParameters parameter)
        {
            // This only stores the parameters. Initialize dereferences them, so if this call is
            // skipped, Initialize fails.
            _parameters = parameter;
        }
    }
}
