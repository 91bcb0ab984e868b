/*
 * Offers paying in store as a checkout option with no card details, returning the payment amount
 * as a decimal. Prepare stores the navigation parameters, Initialize passes them to the base
 * initialization through SafeOperation, and AddPaymentCommand returns Amount once
 * ValidateForSubmission passes.
 */
using System;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Checkout;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithPayInStoreViewModel : PaymentOptionViewModelBase, IReturn<decimal>, IMvxViewModel<PayWithPayInStoreViewModel.NavigationParameters>
    {
        public PayWithPayInStoreViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService)
            :base(messenger, basketService, configuration, userService, logger, analyticsEngine, searchService)
        {

        }

        #region Overrides

        public override async Task Initialize()
        {
            // Prepare must run first, since _parameters is handed to the base Initialize overload.
            await SafeOperation(Initialize(_parameters), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        #endregion

        #region Supporting Classes

        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public NavigationParameters()
            {

            }

            public NavigationParameters(string description, 
                decimal amount,
                decimal remainingBalance)
                : base(description, amount, remainingBalance)
            {

            }
        }

        #endregion

        private NavigationParameters _parameters;

        public void Prepare(NavigationParameters parameter)
        {
            _parameters = parameter;
        }

        /// <summary>
        /// Overridden to false, so this option reports that it cannot be saved on file.
        /// </summary>
        public override bool CanSaveOnFile => false;
        private ICommand _addPaymentCommand;
        /// <summary>
        /// Created once on first access, the command returns the base Amount as the result, with no
        /// other state to collect or check.
        /// </summary>
        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = AsyncValidatedCommand((obj, token) => ReturnResult(Amount), ValidateForSubmission));
    }
}
