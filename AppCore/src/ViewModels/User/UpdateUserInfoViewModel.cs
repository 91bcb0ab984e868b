/*
 * Edits the signed-in user's first name, last name and email address. Initialize copies the
 * current values from CurrentUser into the bound properties. The update command validates them,
 * sends all three to the user service, logs an event and shows a confirmation whose follow-up
 * closes the screen. IsUpdatingInfo drives the loading indicator and disables the command while
 * the update runs.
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
    [DoesNotRequireLoading]
    [UserRequired]
    public class UpdateUserInfoViewModel : ViewModelBase
    {
        //Error codes to build specific Error messages for the User Info Update function
        public const int FirstNameError = 0;
        public const int LastNameError = 1;
        public const int EmailError = 2;

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; RaisePropertyChanged(() => FirstName); }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; RaisePropertyChanged(() => LastName); }
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; RaisePropertyChanged(() => EmailAddress); }
        }

        private bool _isUpdatingInfo;
        public bool IsUpdatingInfo
        {
            get { return _isUpdatingInfo; }
            set
            {
                ToggleLoadingIndicator(Language.GetText("UpdateUserInfo_LoadingIndicator_UpdatingInfo"),
                    value);
                SetProperty(ref _isUpdatingInfo, value);
            }
        }

        private ICommand _updateInfoCommand;

        public ICommand UpdateInfoCommand => _updateInfoCommand ?? (_updateInfoCommand =
                                                 AsyncValidatedCommand(UpdateInfo, ValidateForm, (obj) => !IsUpdatingInfo));

        public UpdateUserInfoViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {}

        /// <summary>
        /// Synchronous prefill; it depends on CurrentUser being set, which the UserRequired marker
        /// on the class points to.
        /// </summary>
        public override Task Initialize()
        {
            FirstName = CurrentUser.FirstName;
            LastName = CurrentUser.LastName;
            EmailAddress = CurrentUser.EmailAddress;
            return base.Initialize();
        }

        /// <summary>
        /// Always sends all three fields, even when only one has changed.
        /// </summary>
        private Task UpdateUserInfo() => UserService.UpdateUserInfo(FirstName, LastName, EmailAddress);

        /// <summary>
        /// The email is checked first, so a form with a bad email and a blank first name reports
        /// only EmailError.
        /// </summary>
        private CommandValidationResult ValidateForm()
        {
            // Set so that a validation failure is tied to this command.
            CurrentCommand = UpdateInfoCommand;
            if (!EmailAddress.IsValidEmailAddress())
            {
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_EmailAddress", EmailError);
            }
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_FirstName", FirstNameError);
            }
            if (string.IsNullOrWhiteSpace(LastName))
            {
                return CommandValidationLocalizedFailure("UpdateUserInfo_Validation_ErrorMessage_LastName", LastNameError);
            }
            return CommandValidationResult.Success();
        }

        /// <summary>
        /// The command's argument and cancellation token are not used; the success handler is a
        /// local function that keeps its logging and follow-up together.
        /// </summary>
        private async Task UpdateInfo(object obj, System.Threading.CancellationToken token)
        {
            OperationResult HandleSuccess()
            {
                LogEvent("User", "Update", "Info");
                return OperationResult.ShowInfo(Language.GetText("UpdateUserInfo_UpdateInfoCommand_ReportInfo"),
                    NavigateBack);
            }

            // IsUpdatingInfo is passed as the busy flag, so the indicator and the command's
            // can-execute follow the request.
            await SafeOperation(UpdateUserInfo, () => IsUpdatingInfo,
                onSuccess: HandleSuccess);
        }

        private async Task NavigateBack()
        {
            await NavigationService.Close(this);
        }
    }
}
