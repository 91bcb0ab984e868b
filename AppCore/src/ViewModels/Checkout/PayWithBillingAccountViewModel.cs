/*
 * Lets the user put part or all of the basket total on a billing account and returns the chosen
 * amount as a decimal to the caller. MvvmCross calls Prepare with the navigation parameters before
 * Initialize. Initialize passes them to the shared base setup, which fills in the amount and
 * balances. AddPaymentCommand then validates and returns Amount. Saving on file is never offered
 * for this option.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;
using AppCore.Extensions;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithBillingAccountViewModel : PaymentOptionViewModelBase, IReturn<decimal>, MvvmCross.ViewModels.IMvxViewModel<PayWithBillingAccountViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        private ICommand _addPaymentCommand;

        public override bool CanSaveOnFile => false;
        /// <summary>
        /// Built on first access and cached. The base ValidateForSubmission checks the amount and
        /// balance before the amount is returned.
        /// </summary>
        public override ICommand AddPaymentCommand => _addPaymentCommand ?? (_addPaymentCommand = AsyncValidatedCommand((obj, token) => ReturnResult(Amount), ValidateForSubmission));

        public PayWithBillingAccountViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService)
            : base(
                  messenger,
                  basketService,
                  configuration,
                  userService,
                  logger,
                  analyticsEngine,
                  searchService)
        {
        }

        public override async System.Threading.Tasks.Task Initialize()
        {
            // Reads the parameters that Prepare stored, so Prepare must run first. The payment
            // fields are set up before the base initialization runs.
            await SafeOperation(Initialize(_parameters), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        /// <summary>
        /// Adds nothing beyond the description, amount and remaining balance that every payment
        /// option carries.
        /// </summary>
        public class NavigationParameters : PaymentOptionNavigationParametersBase
        {
            public NavigationParameters()
            {
            }

            public NavigationParameters(string description, decimal amount, decimal remainingBalance) : base(description, amount, remainingBalance)
            {
            }
        }
    }
}
