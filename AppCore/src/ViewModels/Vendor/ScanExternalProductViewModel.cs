/*
 * Lets a user scan a product code and add that product to the basket of one restaurant. Navigation
 * passes the restaurant id in through Prepare, and the scan command sends the code and that id to
 * the basket service inside SafeOperation. After a successful add the screen moves to the basket
 * view model. After a failure it reports an error whose task closes this screen. Cancelling closes
 * the screen when there is no current basket and otherwise moves to the basket.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Vendor
{
    [DoesNotRequireLoading]
    public class ScanExternalProductViewModel : ViewModelBase,  IMvxViewModel<ScanExternalProductViewModel.NavigationParameters>
    {
        /// <summary>
        /// Carries the restaurant id into Prepare; the parameterless constructor leaves it at zero.
        /// </summary>
        public class NavigationParameters
        {
            public long RestaurantId { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(long restaurantId)
            {
                RestaurantId = restaurantId;
            }
        }

        /// <summary>
        /// Set only by Prepare and read on every scan, so a scan before Prepare sends zero as the
        /// restaurant id.
        /// </summary>
        private long _restaurantId;
        private bool _isAddingToBasket;

        public ScanExternalProductViewModel(IMvxMessenger messenger,
            IBasketService basketService, 
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) :
            base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {}

        public void Prepare(NavigationParameters parameter)
        {
            _restaurantId = parameter.RestaurantId;
        }

        /// <summary>
        /// The scanned code arrives as the command parameter and goes to the basket service
        /// together with the stored restaurant id; the IsAddingToBasket property is passed to
        /// SafeOperation as a getter lambda.
        /// </summary>
        public ICommand CodeScannedCommand => new MvxAsyncCommand<string>(
            async code =>
            {
                await SafeOperation(
                    () => BasketService.AddScannedProductToBasket(code, _restaurantId),
                    () => IsAddingToBasket,
                    errorHandler: OnCodeScannedFailure,
                    onSuccessAsync: OnCodeScannedSuccess);
            });

        /// <summary>
        /// The error payload carries OnExit as its task, so acting on the reported error closes
        /// this screen; the handler then returns true to SafeOperation.
        /// </summary>
        private bool OnCodeScannedFailure(Exception exception)
        {
            ReportError(new ExceptionMessagePayload(exception, null, task: OnExit));
            return true;
        }

        private async Task<OperationResult> OnCodeScannedSuccess()
        {
            // The bundle holds the single key __IN_PLACE__ with an empty value; the cancel command
            // builds the same bundle for its own move to the basket.
            var presentationBundle = new MvxBundle(new Dictionary<string, string> {
                { "__IN_PLACE__", "" } }
            );

            await NavigationService.Navigate<BasketViewModel>(presentationBundle);

            return OperationResult.NoMessage();
        }

        public ICommand CancelScanningCommand => new MvxAsyncCommand(
            async () =>
            {
                // With no current basket the screen simply closes; otherwise it moves to the
                // basket the same way a successful scan does.
                if (CurrentBasket == null)
                {
                    await NavigationService.Close(this);
                }
                else
                {
                    var presentationBundle = new MvxBundle(new Dictionary<string, string> {
                            { "__IN_PLACE__", "" } }
                    );

                    await NavigationService.Navigate<BasketViewModel>(presentationBundle);
                }
            });

        async Task OnExit()
        {
            await NavigationService.Close(this);
        }

        public bool IsAddingToBasket
        {
            get { return _isAddingToBasket; }
            // The change is raised on every set, even when the value is unchanged.
            set
            {
                _isAddingToBasket = value;
                RaisePropertyChanged(() => IsAddingToBasket);
            }
        }
    }
}
