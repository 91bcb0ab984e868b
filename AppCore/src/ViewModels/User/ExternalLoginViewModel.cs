/*
 * Drives a login screen for an external provider. Prepare stores the parameters, and Initialize
 * then sets up the sub-view-model state and clears the in-progress flag. It copies the title and
 * sets up the provider's authentication data inside SafeOperation before base initialization runs.
 * NavigationParameters carries the provider as a string, and the title falls back to the localized
 * login title.
 */
using System;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Helpers;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using MibeRex.Entities;

namespace AppCore.ViewModels.User
{
    public class ExternalLoginViewModel : LoginViewModelBase,
        IReturn<bool>,
        IMvxViewModel<ExternalLoginViewModel.NavigationParameters>
    {
        private readonly IAppConfiguration _configuration;

        public class NavigationParameters : SubViewModelParametersBase
        {
            public string Provider { get; set; }
            public string Title { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(LoginProviderSlug provider, IMvxLanguageBinder language, string title = null)
            {
                // Assigns a LoginProviderSlug to a string property; Initialize converts it back
                // with a cast.
                Provider = provider;
                // A null, empty or whitespace-only title falls back to the localized default.
                Title = !string.IsNullOrWhiteSpace(title) ? title : language.GetText(StringResources.Login_Title);
            }
        }

        public string Title { get; private set; }

        private NavigationParameters _parameters;

        public ExternalLoginViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Read from configuration on each access, so it reflects the current setting.
        /// </summary>
        public bool ForceWebView => _configuration.ForceWebViewLogin;
        
        public override async Task Initialize()
        {
            // Prepare must run first; with _parameters null, this line and those below throw.
            InitSubViewModel(_parameters);
            // Reset on every initialization, so a reused instance starts with no login in
            // progress.
            ExternalLoginInProcess = false;
            Title = _parameters.Title;

           await SafeOperation(async () =>
            {
                // Casts the stored string back to LoginProviderSlug before asking the base class
                // to prepare that provider's authentication data.
                await SetExternalAuthData((LoginProviderSlug) _parameters.Provider);

            }, null, false, InitResultError, InitResultSuccess, null);
            
            await base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
