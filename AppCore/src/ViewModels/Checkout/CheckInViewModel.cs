/*
 * Lets a customer report curbside arrival for an order. The user types a parking location, and the
 * check-in command validates it and sends the order id and location to the user service. When an
 * order comes back, the command shows a thank-you dialog and hands the order's arrival status back
 * to the caller. Prepare must run before Initialize, because both Initialize and the command read
 * the order id from the stored navigation parameters. The command's validation and the button's
 * enabled state share one rule, IsValidForm, so they always agree.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    [DoesNotRequireLoading]
    public class CheckInViewModel : ViewModelBase, IReturn<ArrivalStatus>, IMvxViewModel<CheckInViewModel.NavigationParameters>
    {
        public CheckInViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, IDialogInputService dialogInputService)
			: base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, null, dialogInputService)
		{
        }

        #region Init ViewModel

        /// <summary>
        /// Set by Prepare during navigation, then read by Initialize and by the check-in command
        /// for the order id.
        /// </summary>
        private NavigationParameters _parameters;

        public override async Task Initialize()
        {
            InitSubViewModel(_parameters);
            await base.Initialize();
        }

        /// <summary>
        /// Holds the order returned by the arrival call; SuccessCallback reads it, so it must be
        /// assigned before that callback runs.
        /// </summary>
        private OrderStatus Order;

        #endregion


        /// <summary>
        /// Upper bound checked by IsValidForm: a 60-character location is accepted and a
        /// 61-character one is rejected.
        /// </summary>
        public int MaxParkingLocationLength => 60;

        private string _parkingLocation;

        public string ParkingLocation
        {
            get => _parkingLocation;
            set
            {
                _parkingLocation = value;

                RaisePropertyChanged(() => ParkingLocation);
                // The button's enabled state is computed from the location, so it is raised again
                // whenever the location changes.
                RaisePropertyChanged(() => IsCheckInButtonEnabled);
            }
        }

        public bool IsCheckInButtonEnabled
        {
            // Computed from the current parking location on every read.
            get => IsValidForm();

            set
            {
                _isCheckInButtonEnabled = value;

                RaisePropertyChanged(() => IsCheckInButtonEnabled);
            }
        }

        private bool _isCheckInButtonEnabled;

        public bool IsCheckingIn
        {
            get => _isCheckingIn;
            set
            {
                // Shows or hides the loading indicator in step with the flag before the flag is
                // stored.
                ToggleLoadingIndicator(Language.GetText("CheckIn_LoadingIndicator_Message"), value);

                SetProperty(ref _isCheckingIn, value);
            }
        }

        private bool _isCheckingIn;
        private ICommand _checkInCommand;

        public ICommand CheckInCommand =>
            _checkInCommand ?? (_checkInCommand = AsyncValidatedCommand(async (obj, token) =>
            {
                CurrentCommand = CheckInCommand;


                await SafeOperation(async () => //Operation
                {
                    // The result goes into Order so SuccessCallback can decide whether to show the
                    // dialog and which arrival status to return.
                    Order = await UserService.NotifyOloCurbsideArrival(_parameters.OrderId, ParkingLocation);
                }, () => IsCheckingIn, onSuccessAsync: SuccessCallback);
            }, ValidateForm, _ => !IsCheckingIn));

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        private CommandValidationResult ValidateForm()
        {
            CurrentCommand = CheckInCommand;

            // Uses the same rule that drives IsCheckInButtonEnabled, so a form rejected here
            // matches a disabled button.
            if (!IsValidForm())
            {
                return CommandValidationFailure(Language.GetText("CheckIn_Validation_ErrorMessage_ParkingLocation"));
            }

            return CommandValidationResult.Success();
        }

        private async Task<OperationResult> SuccessCallback()
        {
            // No order came back, so no dialog is shown and no result is returned.
            if (Order == null)
            {
                return OperationResult.NoMessage();
            }

            //Inform the user
            var inputParameters = new DialogParameters
            {
                Title = Language.GetText("CheckIn_ThankYou_Dialog_Title"),
                Message = Language.GetText("CheckIn_ThankYou_Dialog_Message"),
                PositiveButton = Language.GetText("CheckIn_ThankYou_Dialog_OkPrompt")
            };

            // The choice is awaited only to pause until the dialog is dismissed; its value is not
            // used.
            await InputService.GetChoiceAsync(inputParameters);

            PublishCommandFinishedMessage(NoError);

            // Completes the IReturn contract by giving the caller the arrival status reported for
            // the order.
            await ReturnResult(Order.ArrivalStatus);

            //Do not display message on XF
            return OperationResult.NoMessage();
        }

        private bool IsValidForm()
        {
            // Null, empty and whitespace-only values such as "   " fail here, before the length
            // check reads Length.
            if (string.IsNullOrWhiteSpace(ParkingLocation)) return false;

            if (ParkingLocation.Length > MaxParkingLocationLength) return false;

            return true;
        }

        /// <summary>
        /// Carries the order id into Prepare; the parameterless constructor leaves OrderId null.
        /// </summary>
        public class NavigationParameters : SubViewModelParametersBase
        {
            public string OrderId { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(string orderId)
            {
                OrderId = orderId;
            }
        }
    }
}
