/*
 * View model for the app's outer container, which exposes commands to open the side menu, stop
 * location tracking and fetch orders for a stored customer token, and stops the location service
 * when its view is finally destroyed unless that service tracks in the background.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;

using AppCore.Services;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;

namespace AppCore.ViewModels
{
    [DoesNotRequireLoading]
    public class AppContainerViewModel
        : ViewModelBase
    {
        public AppContainerViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ILocationService locationService)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            LocationService = locationService;
        }

        public ILocationService LocationService { get; }

        /// <summary>
        /// Each read of these expression-bodied properties builds a new command instance.
        /// </summary>
        public IMvxAsyncCommand ShowSideMenuCommand
            => new MvxAsyncCommand(async () =>
                {
                    await NavigationService.Navigate<MainMenuViewModel>().ConfigureAwait(true);
                });

        public IMvxCommand StopLocationServiceCommand
            => new MvxCommand(() =>
            {
                // The null-conditional call makes this a no-op when no location service was
                // injected.
                LocationService?.Stop();

            });

        public IMvxCommand FlyBuyOrdersFetchCommand
            => new MvxAsyncCommand(async () =>
            {
                // Skips the fetch when no customer token is stored, so FetchOrdersAsync never
                // receives null or empty.
                if(!string.IsNullOrEmpty(StateManager.FlyBuyCustomerToken))
                {
                    await FlyBuyService.FetchOrdersAsync(StateManager.FlyBuyCustomerToken)
                        .ConfigureAwait(true);
                }
            });

        public bool LocationTracksInBackground
            => LocationService != null && LocationService.TracksInBackground;

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only a finishing view stops the service, and background tracking keeps it running;
            // the base call still runs in every case.
            if (viewFinishing && LocationService != null && !LocationService.TracksInBackground)
            {
                LocationService.Stop();
            }

            base.ViewDestroy(viewFinishing);
        }
    }
}
