/*
 * Shows a web page for linking an external loyalty account. Once the page reaches the success
 * address, it returns the basket's loyalty schemes to the caller. Initialize copies the URL, title
 * and action visibility from the navigation parameters supplied by Prepare, and clears any earlier
 * result. When the web view reports an accepted URL, ProcessUrlAsync refreshes the basket and
 * loads its loyalty schemes. ProcessUrlSuccess then returns those schemes before the base success
 * handling runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Generic;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class LinkLoyaltyWebViewModel : WebViewModel, IReturn<IList<LoyaltyScheme>>, IMvxViewModel<LinkLoyaltyWebViewModel.NavigationParameters>
    {
        public LinkLoyaltyWebViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        private NavigationParameters _parameters;

        public override Task Initialize()
        {
            InitSubViewModel(_parameters);

            Url = _parameters.Url;
            Title = _parameters.Title;
            HideActions = _parameters.HideActions;

            // Cleared so that schemes from an earlier visit are not returned again.
            _loyaltySchemes = null;

            return base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        private const string LoyaltyLinkedUrlSuffix = "://externalloyaltylink/success";

        public override bool ShouldHandleUrlInApp(string url)
        {
            // Both the base check and the suffix test must pass. The suffix match ignores case, so
            // a URL ending in "://ExternalLoyaltyLink/Success" qualifies.
            return base.ShouldHandleUrlInApp(url) && url.EndsWith(LoyaltyLinkedUrlSuffix, StringComparison.CurrentCultureIgnoreCase);
        }

        private IList<LoyaltyScheme> _loyaltySchemes;

        protected override async Task ProcessUrlAsync(string url)
        {
            // The basket is refreshed first, so the scheme list read next reflects the new link.
            await BasketService.RefreshBasket();
            _loyaltySchemes = await BasketService.GetLoyaltySchemes();
        }

        protected override async Task<OperationResult> ProcessUrlSuccess()
        {
            // The result is returned before the base success step runs.
            await ReturnResult(_loyaltySchemes);

            return await base.ProcessUrlSuccess();
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public string Url { get; set; }
            public string Title { get; set; }
            public bool HideActions { get; set; }

            public NavigationParameters() { }

            /// <summary>
            /// hideActions defaults to false, so the actions show unless the caller asks otherwise.
            /// </summary>
            public NavigationParameters(string url, string title, bool hideActions = false)
            {
                Url = url;
                Title = title;
                HideActions = hideActions;
            }
        }
    }
}
