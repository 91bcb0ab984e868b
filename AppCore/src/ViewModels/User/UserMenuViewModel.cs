/*
 * Backs the signed-in user's account menu: log out, edit profile, contact options, password and
 * the licences page. Logout goes through SafeOperation with IsLoggingOut as the busy flag and
 * closes the menu on success. Profile editing opens the external account web page when the login
 * provider is ExternalAuth and an AccountUrl is configured, and otherwise opens the in-app form.
 * The other commands only navigate, and each of them is built anew on every read.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Generic;

namespace AppCore.ViewModels.User
{
    [DoesNotRequireLoading]
    [UserRequired]
    public class UserMenuViewModel : ViewModelBase
    {
        private bool _isLoggingOut;
        public bool IsLoggingOut
        {
            get { return _isLoggingOut; }
            set
            {
                ToggleLoadingIndicator(Language.GetText("UserMenu_LoadingIndicator_LoggingOut"),
                    value);
                SetProperty(ref _isLoggingOut, value);
            }
        }

        /// <summary>
        /// True for Olo users and for ExternalAuth users with an AccountUrl, so other provider
        /// types do not offer profile editing.
        /// </summary>
        public bool ShouldUpdateUserInfo => SupportsExternalUpdate || UserService.GetUserProviderType() == LoginProviderType.Olo;

        /// <summary>
        /// Needs both the ExternalAuth provider and a non-empty AccountUrl; without the URL the web
        /// page would have nothing to load.
        /// </summary>
        public bool SupportsExternalUpdate => UserService.GetUserProviderType() == LoginProviderType.ExternalAuth && !string.IsNullOrEmpty(this.Configuration.AccountUrl);
        
        /// <summary>
        /// The async success handler closes the menu after logout; the command is disabled while
        /// IsLoggingOut is true.
        /// </summary>
        public ICommand LogoutCommand => new MvxAsyncCommand(() => SafeOperation(UserService.Logout, () => IsLoggingOut, onSuccessAsync: OnLogoutSuccess), () => !IsLoggingOut);

        private async Task<OperationResult> OnLogoutSuccess()
        {
            await NavigationService.Close(this);
            return OperationResult.NoMessage();
        }

        /// <summary>
        /// Uses the same condition as SupportsExternalUpdate, so the choice of web page or in-app
        /// form matches what ShouldUpdateUserInfo offered.
        /// </summary>
        public ICommand UpdateUserInfoCommand => new MvxAsyncCommand(()=>
        {   
            if (SupportsExternalUpdate)
            {
                return NavigationService.Navigate<WebViewModel, WebViewModel.NavigationParameters>(new WebViewModel.NavigationParameters(this.Configuration.AccountUrl, Language.GetText("UserMenu_Webview_AccountTitle")));
            }

            return NavigationService.Navigate<UpdateUserInfoViewModel>();
        });

        public ICommand UpdateContactOptionsCommand => new MvxAsyncCommand(() => NavigationService.Navigate<UpdateContactOptionsViewModel>());

        public ICommand UpdatePasswordCommand => new MvxAsyncCommand(() => NavigationService.Navigate<UpdatePasswordViewModel>());

        /// <summary>
        /// Opens a bundled local HTML page in the shared web view and uses a localized title.
        /// </summary>
        public ICommand ViewLicensesCommand => new MvxAsyncCommand(() =>
            NavigationService.Navigate<WebViewModel, WebViewModel.NavigationParameters>(new WebViewModel.NavigationParameters("local://Licenses.html", Language.GetText("UserMenu_Webview_LicensesTitle"))));

        public UserMenuViewModel(IMvxMessenger messenger,
            IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger,
            IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }
    }
}
