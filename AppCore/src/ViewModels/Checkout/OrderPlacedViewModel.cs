/*
 * Drives the order-placed confirmation screen on top of OrderDisplayViewModelBase. It turns off
 * reorder and the placed time, and shows the thank-you section only when the vendor supplies a
 * header or instruction text. It also builds a curbside vendor key and offers a command that asks
 * for always-on location permission when curbside is supported. Prepare forwards the parameters to
 * the base class unchanged.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System;

namespace AppCore.ViewModels.Checkout
{
    public class OrderPlacedViewModel : OrderDisplayViewModelBase, IMvxViewModel<OrderPlacedViewModel.NavigationParameters>
    {
        private readonly IPermissionsService _permissionsService;
        private System.Windows.Input.ICommand _displayLocationPermissionPromptCommand;

        public OrderPlacedViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IDialogInputService inputService,
            IKeyValueStore keyValueStore,
            IPermissionsService permissionsService,
            IAccessibilityManager accessibilityManager,
            IMvxLanguageBinder languageBinder,
            IStateManager stateManager,
            ILoginProviderService loginProviderService)
            : base(
                messenger, 
                basketService, 
                configuration, 
                userService, 
                searchService, 
                logger, 
                analyticsEngine, 
                inputService,
                accessibilityManager,
                keyValueStore,
                loginProviderService,
                languageBinder,
                stateManager)
        {
            _permissionsService = permissionsService;
        }

        public override bool CanReOrder => false;
        
        public override bool ShowTimePlaced => false;

        /// <summary>
        /// For example, a blank header with a non-blank instruction still shows the thank-you
        /// section. It stays hidden only when both are null, empty or whitespace.
        /// </summary>
        public override bool ShowThankYou => !string.IsNullOrWhiteSpace(VendorThankYouHeader)
            || !string.IsNullOrWhiteSpace(VendorThankYouInstruction);

        /// <summary>
        /// Joins the configured curbside account name and the restaurant's external reference with
        /// an underscore. For example, "Acct" and "123" give "Acct_123". Restaurant must already be
        /// set.
        /// </summary>
        public string CurbsideVendor => Configuration.CurbsideAccountName + "_" + Restaurant.ExternalReference;

        public System.Windows.Input.ICommand DisplayLocationPermissionPromptCommand
        {
            get
            {
                // The command is created once and cached. When curbside is not supported, it
                // returns before publishing the finished message, so no CurrentCommand update
                // happens in that case.
                return _displayLocationPermissionPromptCommand ?? (_displayLocationPermissionPromptCommand = new MvxCommand(
                    async () => 
                    {
                        if(!SupportsCurbside) return;
                        
                        // If the service says the permission can still be requested, the app asks
                        // with rationale text. The grant event is logged only when location
                        // permission is granted afterwards. Otherwise, the user is pointed to the
                        // app settings.
                        if (await _permissionsService.ShouldRequestPermissionAsync(PermissionsHolder.LocationAlways.Value))
                        {
                            await _permissionsService.RequestPermissionAsync(
                                PermissionsHolder.LocationAlways.Value,
                                Language.GetText("PermissionService_PermissionRequestRationale_Location_Title"),
                                Language.GetText("PermissionService_PermissionRequestRationale_Location_Message"));

                            if (await _permissionsService.LocationPermissionIsGrantedAsync())
                                LogEvent("PermissionService-Location", "PermissionGranted", "OrderPlaced");
                        }
                        else
                        {
                            await _permissionsService.DisplayAppSettingsPromptAsync(
                                PermissionsHolder.LocationAlways.Value,
                                Language.GetText("PermissionService_AppSettingsPrompt_Location_Title"),
                                Language.GetText("PermissionService_AppSettingsPrompt_Location_Message"));
                        }

                        // Runs after either branch, so the finished message is published whether
                        // or not the permission was granted.
                        CurrentCommand = DisplayLocationPermissionPromptCommand;
                        PublishCommandFinishedMessage(NoError);
                    }));
            }
        }

        public void Prepare(NavigationParameters parameter)
        {
            base.Prepare(parameter);
        }

        /// <summary>
        /// The new keyword hides the base NavigationParameters. The constructor forwards the order
        /// id, contact number, vehicle details and wanted time to NavigationParametersBase.
        /// </summary>
        public new class NavigationParameters : NavigationParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string orderId, string contactNumber, string vehicleMake, string vehicleModel, string vehicleLicensePlate, string vehicleColor, DateTime timeWanted) : base(orderId, contactNumber, vehicleMake, vehicleModel, vehicleLicensePlate, vehicleColor, timeWanted)
            {
            }
        }
    }
}
