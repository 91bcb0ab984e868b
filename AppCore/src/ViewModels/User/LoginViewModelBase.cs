using AppCore.Data.Entities;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AppCore.Logging;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    /// <summary>
    /// Shared base for sign-in view models. Both the email-and-password path and the
    /// outside-provider path report back through ReturnResult, and both drive the loading indicator
    /// through IsAuthenticating.
    /// </summary>
    public class LoginViewModelBase : ViewModelBase
    {
        public LoginViewModelBase(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, 
                                  ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, 
                                                                                               userService, logger, analyticsEngine)
        {
        }
        
        #region Public Properties

        /// <summary>
        /// Gets whether or not Advantage accepts username password authentication.
        /// </summary>
        public bool SupportsOloAuthentication => LoginProviderService.SupportsOloAuthentication;

        private IList<LoginProviderSlug> _externalAuthenticationProviders;
        /// <summary>
        /// Gets or sets a list of all external authentication providers such as Facebook, Google, Apple, etc.
        /// </summary>
        public IList<LoginProviderSlug> ExternalAuthenticationProviders
        {
            get { return _externalAuthenticationProviders; }
            set
            {
                _externalAuthenticationProviders = value;
                RaisePropertyChanged(() => ExternalAuthenticationProviders);
            }
        }

        private Uri _externalAuthUri;
        /// <summary>
        /// Gets the login URI for the selected external login provider.
        /// </summary>
        public Uri ExternalAuthUri
        {
            get { return _externalAuthUri; }
            private set
            {
                _externalAuthUri = value;
                RaisePropertyChanged(() => ExternalAuthUri);
            }
        }

        /// <summary>
        /// Gets the provider for the selected external login provider.
        /// </summary>
        public LoginProviderSlug ExternalProvider { get; private set; }

        private bool _externalLoginInProcess;
        /// <summary>
        /// Gets whether or not an external login is in process.
        /// </summary>
        public bool ExternalLoginInProcess
        {
            get { return _externalLoginInProcess; }
            set
            {
                _externalLoginInProcess = value;
                RaisePropertyChanged(() => ExternalLoginInProcess);
            }
        }

        /// <summary>
        /// Gets the <see cref="ICommand"/> to start an Advantage login with email and password.
        /// </summary>
        public ICommand StartNativeLoginCommand => new MvxAsyncCommand<AppCore.Data.Entities.User>(async (userInfo) =>
        {
            // A null user ends the flow as a failed result without calling the user service.
            if (userInfo == null)
            {
                await ReturnResult(false);
                return;
            }

            // IsAuthenticating is the busy flag passed to SafeOperation, so the "Authenticating"
            // indicator follows this call. The success callback reports true and asks for no
            // message.
            await SafeOperation(async () =>
            {
                await UserService.NativeLogin(userInfo);

            }, () => IsAuthenticating, false, null, null,
                async () =>
                {
                    await ReturnResult(true);
                    return OperationResult.NoMessage();
                });
        });

        /// <summary>
        /// Gets the <see cref="ICommand"/> to start a login with the chosen external provider.
        /// </summary>
        public ICommand StartExternalLoginCommand => new MvxAsyncCommand<LoginProviderSlug>(ExternalLoginAction);

        /// <summary>
        /// Gets the <see cref="ICommand"/> to complete any external login process after checking the validity of the token passed.
        /// </summary>
        public ICommand CompleteExternalLoginCommand => new MvxAsyncCommand<ExternalAuthenicationData>(async data =>
        {
            // Every provider needs an auth token. The "levelup" provider also needs an external
            // token. If either is missing, loading is marked failed and a false result is returned
            // before any service call.
            if (string.IsNullOrEmpty(data.AuthToken) || data.AuthenticationProvider == "levelup" && string.IsNullOrEmpty(data.ExternalToken))
            {
                LoadingSuccessful = false; 
                FinishedLoading(LoadingSuccessful);
                await ReturnResult(LoadingSuccessful);
                return;
            }

            // Cleared before the exchange starts, so the in-process state does not stay set while
            // the token is checked with the service.
            ExternalLoginInProcess = false;

            await SafeOperation(() => UserService.ExternalLogin(data.AuthToken, data.AuthenticationProvider, data.ExternalToken),
                () => IsAuthenticating, false, null, null,
                async () =>
                {
                    // LoadingSuccessful is set before FinishedLoading and ReturnResult read it, so
                    // both see the same value.
                    LoadingSuccessful = true; 
                    FinishedLoading(LoadingSuccessful);
                    await ReturnResult(LoadingSuccessful);
                    return OperationResult.NoMessage();
                }, true);
        });

        /// <summary>
        /// Sets the external authentication data for a view model representing external
        /// login views.
        /// </summary>
        /// <param name="provider">The provider to set.</param>
        public async Task SetExternalAuthData(LoginProviderSlug provider)
        {
            var externalAuthUri = await UserService.GetExternalLoginUri(provider, Configuration.ForceWebViewLogin ? null : $"{Configuration.UrlScheme}://ExternalAuth/{(string)provider}");
            // For "levelup" with QR support, "read_qr_code+" is inserted straight after "scope=".
            // For example, "...scope=profile" becomes "...scope=read_qr_code+profile".
            if (Configuration.SupportsQRCode && provider == "levelup")
            {
                string initialUri =  externalAuthUri.ToString();
                string searchString = "scope=";
                int index = initialUri.IndexOf(searchString, StringComparison.Ordinal);
                // Index 0 is skipped as well as a missing match, so the URI is only changed when
                // "scope=" appears after its start.
                if (index > 0)
                {
                    externalAuthUri = new Uri(initialUri.Insert(index + searchString.Length, "read_qr_code+"));
                }
            }
            
            // The URI is raised before ExternalProvider is set, so a view reacting to
            // ExternalAuthUri may still see the previous provider.
            ExternalAuthUri = externalAuthUri;
            ExternalProvider = provider;
        }

        #endregion

        #region Private Properties

        private async Task ExternalLoginAction(LoginProviderSlug provider)
        {
            // Providers not in ExternalAuthenticationProviders are ignored. This throws if the
            // list has not been set yet.
            if (!ExternalAuthenticationProviders.Contains(provider)) return;
            
            await SafeOperation(async () =>
            {
                await SetExternalAuthData(provider);
            }, operationFlag: () => IsAuthenticating);
        }
        
        private bool _isAuthenticating;
        public bool IsAuthenticating
        {
            get { return _isAuthenticating; }
            set
            {
                // The indicator is toggled before the value is stored, and on every assignment,
                // including ones that do not change the value.
                ToggleLoadingIndicator(Language.GetText("Login_LoadingIndicator_Authenticating"), value);
                SetProperty(ref _isAuthenticating, value);
            }
        }

        #endregion
    }
}
