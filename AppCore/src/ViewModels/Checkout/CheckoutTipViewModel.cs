/*
 * Lets the user set a tip, choose which tippable payment option carries it, and save the tip on
 * the basket. Initialize builds the selectable list from the state manager's current payment
 * options and preselects any option that already has a tip. If no option is tippable, Initialize
 * records an init error instead. The continue command validates the form and calls
 * BasketService.SetTip. Only after that succeeds does it write the tip onto the selected option,
 * zero it on the others and return the selected option to the caller. Prepare must run before
 * Initialize to supply the parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class CheckoutTipViewModel : ViewModelBase, IReturn<IPaymentOption>, IMvxViewModel<CheckoutTipViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        private readonly IStateManager _stateManager;

        public CheckoutTipViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IStateManager stateManager)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _stateManager = stateManager;
        }

        /// <summary>
        /// True only for a positive suggested amount on the current basket; zero counts as no
        /// suggestion.
        /// </summary>
        public bool SuggestedTipExist => _stateManager.CurrentBasket.SuggestedTipAmount > 0;

        private decimal _tip;

        /// <summary>
        /// Only update the underlying value at the end after rounding
        /// </summary>
        public decimal Tip
        {
            get { return _tip; }
            set
            {
                // Rounds to two places with halves going away from zero: 2.345 becomes 2.35,
                // -2.345 becomes -2.35 and 2.344 becomes 2.34.
                _tip = Math.Round(value, 2, MidpointRounding.AwayFromZero);
                RaisePropertyChanged(() => Tip);
            }
        }

        private bool _isUpdatingBasket;

        public bool IsUpdatingBasket
        {
            get { return _isUpdatingBasket; }
            set 
            {
                ToggleLoadingIndicator(Language.GetText("CheckoutTip_LoadingIndicator_UpdatingBasket"), value);

                SetProperty(ref _isUpdatingBasket, value);
            }
        }

        /// <summary>
        /// Only the tippable options
        /// </summary>
        public ReadOnlyCollection<SelectablePaymentOption> PaymentOptions { get; private set; }

        public override async Task Initialize()
        {
            InitSubViewModel(_parameters);

            try
            {
                // Each option starts selected if it already carries a tip above zero.
                var selectablePaymentOptions = _stateManager.CurrentPaymentOptions.GetTippableOptions().Select(paymentOption => new SelectablePaymentOption(paymentOption, paymentOption.Tip > 0)).ToList();

                // An empty list is thrown as an error so the catch below reports it through
                // InitResultError, with the localized balance message.
                if (!selectablePaymentOptions.Any()) throw new ArgumentException(Language.GetText("CheckoutTip_ErrorMessage_InvalidBalance"), nameof(IStateManager.CurrentPaymentOptions));

                // Starts from the basket's existing tip, passed through the Tip setter so it is
                // rounded.
                Tip = CurrentBasket.Tip;
                PaymentOptions = new ReadOnlyCollection<SelectablePaymentOption>(selectablePaymentOptions);

                //Do not show a tip off selection while there is nothing to select
                if (PaymentOptions.Count == 1) PaymentOptions[0].IsSelected = true;

                InitResultSuccess();
            }
            catch (Exception e)
            {
                InitResultError(e);
            }

            await base.Initialize();
        }

        public IMvxCommand<SelectablePaymentOption> SelectPaymentOptionCommand => new MvxCommand<SelectablePaymentOption>(option =>
        {
            foreach (var paymentOption in PaymentOptions)
            {
                // Reference comparison makes the tapped option selected and clears every other
                // option.
                paymentOption.IsSelected = paymentOption == option;
            }
        });

        private ICommand _continueCommand;
        public ICommand ContinueCommand =>
            _continueCommand ?? (_continueCommand = AsyncValidatedCommand(async (obj, token) =>
            {
                // Runs only after SetTip succeeds, so the options are changed only once the basket
                // holds the new tip.
                async Task<OperationResult> successCallback()
                {
                    foreach (var paymentOption in PaymentOptions)
                    {
                        // The tip goes only on selected options; every other option gets 0 so no
                        // stale tip remains.
                        paymentOption.Option.Tip = paymentOption.IsSelected ? Tip : 0;
                    }

                    // Returns the selected option, now carrying the updated tip, to the caller.
                    await ReturnResult(PaymentOptions.Single(p => p.IsSelected).Option);

                    return OperationResult.NoMessage();
                }

                // The basket update is started here and handed over as the operation, with
                // IsUpdatingBasket as its busy flag; the can-execute check blocks repeat taps
                // while the flag is true.
                await SafeOperation(BasketService.SetTip(Tip), () => IsUpdatingBasket, onSuccessAsync: successCallback);
            }, Validate, _ => !IsUpdatingBasket));

        private CommandValidationResult Validate()
        {
            CurrentCommand = ContinueCommand;

            // A tip of zero passes; only negative amounts are rejected.
            if (Tip < 0) return CommandValidationLocalizedFailure("CheckoutTip_Validation_ErrorMessage_NegativeTip");

            if (PaymentOptions.All(pm => !pm.IsSelected)) return CommandValidationLocalizedFailure("CheckoutTip_Validation_ErrorMessage_SelectPayment");

            return CommandValidationResult.Success();
        }


        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters : SubViewModelParametersBase { }
    }
}
