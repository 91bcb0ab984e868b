/*
 * Collects an email address, checks that it is well formed and asks the user service to send a
 * password reset, closing the view when that succeeds. The command validates the form before it
 * runs, reports a bad address with this screen's error code, and refuses to run again while a
 * reset is in progress.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.ViewModels.Annotations;
using System.Linq.Expressions;

namespace AppCore.ViewModels.User
{
    // no loading for async validated commands
    [DoesNotRequireLoading]
    public class ForgotPasswordViewModel : ViewModelBase
    {
        #region Fields
        ICommand _resetPasswordCommand;
        string _email;
        bool _isResettingPassword;
        #endregion

        #region Constants
        /// <summary>
        /// This error code is attached to the email validation failure and differs from the login
        /// screen's codes.
        /// </summary>
        public const int EmailError = 301;
        #endregion
        
        #region Constructor

        public ForgotPasswordViewModel(IMvxMessenger messenger,
                                       IBasketService basketService,
                                       IAppConfiguration configuration,
                                       IUserService userService,
                                       ILogger logger,
                                       IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        #region Properties
        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                // The value is assigned and the change raised every time, even when the value has
                // not changed.
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public bool IsResettingPassword
        {
            get
            {
                return _isResettingPassword;
            }

            set
            {
                ToggleLoadingIndicator(Language.GetText("ForgotPassword_LoadingIndicator_Message"), value);
                SetProperty(ref _isResettingPassword, value);
            }
        }
        
        #endregion

        #region Commands

        /// <summary>
        /// The can-execute check returns false while IsResettingPassword is true, which blocks a
        /// second submission during a reset.
        /// </summary>
        public ICommand ResetPasswordCommand => _resetPasswordCommand ?? (_resetPasswordCommand = AsyncValidatedCommand(async (obj, token) =>
        {
            // This local success callback closes this view model and reports success with no
            // message.
            async Task<OperationResult> successCallback()
            {
                await NavigationService.Close(this);
                return OperationResult.NoMessage();
            }
            // ResetPassword is called when the argument is evaluated, so the request is already
            // under way by the time SafeOperation receives it.
            await SafeOperation(UserService.ResetPassword(Email), () => IsResettingPassword, false, null, null, successCallback);
        }, validateForm, (obj) => !IsResettingPassword));
        #endregion

        #region Methods
        CommandValidationResult validateForm()
        {
            // CurrentCommand is set before the check so that a validation failure is tied to this
            // command.
            CurrentCommand = ResetPasswordCommand;
            if (!Email.IsValidEmailAddress())
                return CommandValidationFailure(Language.GetText("ForgotPassword_Validation_ErrorMessage_EmailAddress"), EmailError);

            return CommandValidationResult.Success();
        }

        #endregion
    }
}
