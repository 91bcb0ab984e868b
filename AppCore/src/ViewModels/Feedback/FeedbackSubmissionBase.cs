/*
 * Shared submit step of the feedback flow: it validates the form, builds a submission from the
 * collected FeedbackData and the typed text, sends it, then clears the navigation stack and shows
 * the confirmation screen. Subclasses plug in through Validate for extra field checks,
 * ApplySubmissionOptions to identify the sender, and OnSuccessfulSubmission for work after a send
 * that did not throw. SubmitFeedbackCommand ties these together, with ValidateForm as its
 * validation and SubmitFeedback as its action.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugin.Messenger;
using MibeRex;

namespace AppCore.ViewModels.Feedback
{
    [DoesNotRequireLoading]
    public abstract class FeedbackSubmissionBase : FeedbackViewModelBase
    {
        #region Constructors

        protected FeedbackSubmissionBase(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService, IFeedbackDataProvider dataProvider,
            ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _dataProvider = dataProvider;
        }

        #endregion

        #region Validation Codes

        /// <summary>
        /// These codes go with each validation failure to tag the failing field; the guest form
        /// uses the name and email codes.
        /// </summary>
        public const int InvalidFeedback = 100;
        public const int InvalidEmail = 200;
        public const int InvalidName = 300;

        #endregion

        #region Fields

        private readonly IFeedbackDataProvider _dataProvider;
        private string _feedback;
        private bool _isSubmittingFeedback;
        private ICommand _submitFeedbackCommand;

        #endregion

        #region Abstract functions

        protected abstract void ApplySubmissionOptions(IFeedbackSubmissionBuilder builder);

        #endregion

        #region Properties

        public string Feedback
        {
            get => _feedback;
            set
            {
                _feedback = value; 
                RaisePropertyChanged(() => Feedback);
            }
        }

        public bool IsSubmittingFeedback
        {
            get => _isSubmittingFeedback;
            set
            {
                // The loading indicator is toggled before the field is set, on every assignment,
                // even when the value is unchanged.
                ToggleLoadingIndicator(Language.GetText("FeedbackSubmission_Loading"), value);
                SetProperty(ref _isSubmittingFeedback, value);
            }
        }

        #endregion

        #region Functions

        protected virtual CommandValidationResult Validate()
        {
            return CommandValidationResult.Success();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Cached in the field, so repeated reads, including the one in ValidateForm, return one
        /// instance; can-execute is false while IsSubmittingFeedback is true.
        /// </summary>
        public ICommand SubmitFeedbackCommand => _submitFeedbackCommand ?? (_submitFeedbackCommand = AsyncValidatedCommand(
            async (arg, token) =>
            {
                // SubmitFeedback() is called here, so its task is already running when
                // SafeOperation receives it together with the busy-flag property expression.
                await SafeOperation( SubmitFeedback(), () => IsSubmittingFeedback);
            } // Command
            , ValidateForm, arg => !IsSubmittingFeedback)); // Validation

        #endregion

        #region Private Functions

        private async Task SubmitFeedback()
        {
            var feedback = UserService.BuildFeedbackSubmission()
                .Provide(Data.Category)
                .About(Data.Target)
                .WithExtraData(_dataProvider.GetData())
                .WithFeedback(Feedback);

            if (CurrentBasket != null)
                feedback.WithBasket(CurrentBasket.Id);

            // VendorId 0 means general feedback about no restaurant, as set by the context step.
            if (Data.VendorId != 0)
                feedback.WithRestaurant(Data.VendorId);

            if (!string.IsNullOrEmpty(Data.OrderId))
                feedback.WithOrder(Data.OrderId);

            ApplySubmissionOptions(feedback);

            await feedback.SubmitAsync();

            OnSuccessfulSubmission();

            // Ordinal, case-sensitive comparison, so only the exact value "compliment" marks the
            // confirmation as a compliment.
            var feedbackIsCompliment = Data.Category == "compliment";

            await ClearStackAndShowViewModel<FeedbackSubmittedViewModel, FeedbackSubmittedViewModel.NavigationParameters>(new FeedbackSubmittedViewModel.NavigationParameters(feedbackIsCompliment));
        }

        protected virtual void OnSuccessfulSubmission()
        {
        }

        private CommandValidationResult ValidateForm()
        {
            // Set before any check, so CurrentCommand points at the submit command whether
            // validation passes or fails.
            CurrentCommand = SubmitFeedbackCommand;

            // Subclass checks run first: a guest with a blank name and blank feedback gets the
            // name failure (code 300), not the feedback one.
            var result = Validate();

            if (!result.IsValid)
                return result;

            if (string.IsNullOrWhiteSpace(Feedback))
                return CommandValidationLocalizedFailure("FeedbackSubmission_Validation_EnterFeedback", InvalidFeedback);

            return CommandValidationResult.Success();
        }

        #endregion
    }
}
