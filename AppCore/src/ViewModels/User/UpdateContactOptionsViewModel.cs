/*
 * Loads the user's contact preferences, exposes two of them for editing and saves the whole set
 * back. Initialize fetches the options. FollowUps and Upsell are kept in private fields so they
 * are returned unchanged when the editable OptIn and EmailReceipts values are saved. On success
 * the update command logs an event, shows a confirmation and closes the screen.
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

namespace AppCore.ViewModels.User
{
    [UserRequired]
    public class UpdateContactOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Not bound to the view; kept only so UpdateUserContactOptions can send back the values
        /// the server returned.
        /// </summary>
        private bool _followUps;
        private bool _upsell;

        private bool _optIn;
        public bool OptIn
        {
            get { return _optIn; }
            set { _optIn = value; RaisePropertyChanged(() => OptIn); }
        }

        private bool _emailReceipts;
        public bool EmailReceipts
        {
            get { return _emailReceipts; }
            set { _emailReceipts = value; RaisePropertyChanged(() => EmailReceipts); }
        }

        private bool _isUpdatingDetails;
        public bool IsUpdatingDetails
        {
            get { return _isUpdatingDetails; }
            set
            {
                ToggleLoadingIndicator(Language.GetText("UpdateContactOptions_LoadingIndicator_UpdatingDetails"), value);
                SetProperty(ref _isUpdatingDetails, value);
            }
        }

        private ICommand _updateContactOptionsCommand;
        /// <summary>
        /// Disabled while IsUpdatingDetails is true, which stops a second save from starting while
        /// one is running.
        /// </summary>
        public ICommand UpdateOptionsCommand => _updateContactOptionsCommand ?? (_updateContactOptionsCommand =
                                                    new MvxAsyncCommand(UpdateUserInfo, () => !IsUpdatingDetails));

    
        public UpdateContactOptionsViewModel(IMvxMessenger messenger,
            IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger,
            IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {   
        }

        public override async Task Initialize()
        {
            // Errors and success during loading go through the shared InitResultError and
            // InitResultSuccess handlers.
            await SafeOperation(GetContactOptions,
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);
            await base.Initialize();
        }

        private async Task GetContactOptions()
        {
            var options = await UserService.GetContactOptions();

            _followUps = options.FollowUps;
            _upsell = options.Upsell;
            OptIn = options.OptIn;
            EmailReceipts = options.EmailReceipts;
        }

        private async Task UpdateUserInfo()
        {
            // IsUpdatingDetails is passed as the busy flag, so the loading indicator and command
            // state follow the save.
            await SafeOperation(UpdateUserContactOptions, () => IsUpdatingDetails,
                onSuccess: UpdateOfflineSuccess);
        }

        /// <summary>
        /// The confirmation carries NavigateBack as its follow-up action, so the screen closes only
        /// through that message.
        /// </summary>
        private OperationResult UpdateOfflineSuccess()
        {
            LogEvent("User", "Update", "ContactOptions");

            return OperationResult.ShowInfo(Language.GetText("UpdateContactOptions_UpdateOptionsCommand_ReportInfo"), NavigateBack);
        }

        private async Task NavigateBack()
        {
            await NavigationService.Close(this);
        }

        /// <summary>
        /// Sends all four options, mixing the edited values with the untouched fields loaded in
        /// GetContactOptions.
        /// </summary>
        private Task UpdateUserContactOptions() => UserService.UpdateContactOptions(OptIn, _followUps, _upsell, EmailReceipts);
    }
}
