/*
 * Lets a signed-in user change their password and then sign in again with it. The command
 * validates the three fields before it calls the user service. On success it logs an event, clears
 * the stored user and shows a message whose follow-up opens the login view. After that login the
 * app returns to a fresh home screen only if the user really is logged in.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.Extensions;

namespace AppCore.ViewModels.User
{
    [UserRequired]
    [DoesNotRequireLoading]
    public class UpdatePasswordViewModel : ViewModelBase
    {
        //Error codes to build specific Error messages for the Update Password function
        public const int CurrentPasswordError = 0;
        public const int NewPasswordError = 1;
        public const int ConfirmPasswordError = 2;

        private readonly IDialogInputService _inputService;

        private string _currentPassword;
        public string CurrentPassword
        {
            get { return _currentPassword; }
            set { _currentPassword = value; RaisePropertyChanged(() => CurrentPassword); }
        }

        private string _newPassword;
        public string NewPassword
        {
            get { return _newPassword; }
            set { _newPassword = value; RaisePropertyChanged(() => NewPassword); }
        }

        private string _confirmNewPassword;
        public string ConfirmNewPassword
        {
            get { return _confirmNewPassword; }
            set { _confirmNewPassword = value; RaisePropertyChanged(() => ConfirmNewPassword); }
        }

        private bool _isUpdatingPassword;
        public bool IsUpdatingPassword
        {
            get { return _isUpdatingPassword; }
            set
            {
                ToggleLoadingIndicator(Language.GetText("UpdatePassword_LoadingIndicator_UpdatingPassword"),
                    value);
                SetProperty(ref _isUpdatingPassword, value);
            }
        }

        private ICommand _updatePasswordCommand;

        /// <summary>
        /// Validation runs before UpdatePassword, and the command is disabled while
        /// IsUpdatingPassword is true.
        /// </summary>
        public ICommand UpdatePasswordCommand => _updatePasswordCommand ??
                                                 (_updatePasswordCommand = AsyncValidatedCommand(UpdatePassword, ValidateForm, (obj) => !IsUpdatingPassword));

        public UpdatePasswordViewModel(IMvxMessenger messenger,
            IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger,
            IAnalyticsDispatcher analyticsEngine, IDialogInputService inputService) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _inputService = inputService;
        }

        /// <summary>
        /// The busy flag selector lets SafeOperation drive IsUpdatingPassword and so the loading
        /// indicator.
        /// </summary>
        private Task UpdatePassword(object obj, System.Threading.CancellationToken cancellationToken) => SafeOperation(()=>UserService.UpdatePassword(CurrentPassword, NewPassword), () => IsUpdatingPassword,
            onSuccess: OnUpdatePasswordSuccess);

        private OperationResult OnUpdatePasswordSuccess()
        {
            LogEvent("User", "Update", "Password");

            // The current user is cleared after the change, which is why the follow-up must ask
            // for a fresh login.
            UserService.ClearUser();

            return OperationResult.ShowInfo(Language.GetText("UpdatePassword_UpdatePasswordCommand_ReportInfo"),
                NavigateToLogin);
        }

        private Task NavigateToLogin()
        {
            // ask the user to log in again, then return home once logged in
            return ShowLoginSubViewModel(successful =>
            {
                // The callback ignores its successful argument and checks StateManager instead; if
                // the user is still not logged in, for example after closing the login view,
                // nothing more happens.
                if (!StateManager.IsUserLoggedIn)
                {
                    return Task.CompletedTask;
                }

                // Clearing the stack to Home means Back cannot lead into the password or menu
                // screens again.
                return ClearStackAndShowViewModel<HomeViewModel, HomeViewModel.NavigationParameters>();
            });
        }

        private CommandValidationResult ValidateForm()
        {
            // Set before any check so a failure is reported against this command.
            CurrentCommand = UpdatePasswordCommand;
            
            // Checks run in order and the first failure is returned. Example: current "oldpass1",
            // new "newpass12", confirm "newpass13" passes the first three checks and fails the
            // mismatch check, which is reported with NewPasswordError, not ConfirmPasswordError.
            if (!CurrentPassword.IsValidPassword())
            {
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_EmptyCurrentPassword", CurrentPasswordError);
            }
            if (!NewPassword.IsValidPassword())
            {
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_MinimumPasswordCharacter", NewPasswordError);
            }
            // The confirm field is checked only for blank input; its match with the new password
            // is checked next.
            if (string.IsNullOrWhiteSpace(ConfirmNewPassword))
            {
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_ConfirmPassword", ConfirmPasswordError);
            }
            if (NewPassword != ConfirmNewPassword)
            {
                return CommandValidationLocalizedFailure("UpdatePassword_Validation_ErrorMessage_PasswordNotMatch", NewPasswordError);
            }
            return CommandValidationResult.Success();
        }
    }
}
