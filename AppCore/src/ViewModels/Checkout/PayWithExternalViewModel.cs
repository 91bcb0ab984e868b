/*
 * Records a payment taken outside the app by noting how much of the basket it covers, and returns
 * that amount as a decimal. The flow matches the billing-account option. Prepare stores the
 * navigation parameters. Initialize runs the shared base setup through SafeOperation with the init
 * error and success handlers. AddPaymentCommand returns Amount once validation passes. Saving on
 * file is turned off.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;

namespace AppCore.ViewModels.Checkout
{
    public class PayWithExternalViewModel : PaymentOptionViewModelBase, IReturn<decimal>, MvvmCross.ViewModels.IMvxViewModel<PayWithExternalViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        private ICommand _addPaymentCommand;

        public override bool CanSaveOnFile => false;
        public override ICommand AddPaymentCommand
        {
            get
            {
                // Created on first access and reused afterwards. The lambda ignores its argument
                // and token and only returns the current Amount.
                return _addPaymentCommand ?? (_addPaymentCommand = AsyncValidatedCommand(
                    (obj, token) =>
                    {
                        return ReturnResult(Amount);
                    },
                    ValidateForSubmission));
            }
        }

        public PayWithExternalViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService)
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
            // Depends on _parameters having been set by Prepare, which MvvmCross calls before
            // Initialize.
            await SafeOperation(Initialize(_parameters), null, false, InitResultError, InitResultSuccess);

            await base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        /// <summary>
        /// Has no fields of its own beyond the base description, amount and remaining balance.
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
