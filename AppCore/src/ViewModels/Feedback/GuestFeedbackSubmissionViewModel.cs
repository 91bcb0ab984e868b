/*
 * Submission screen for users who are not signed in. It asks for a name and email, prefills them
 * from guest details saved in the key-value store, and saves them back after a successful send so
 * the next guest submission starts filled in. The base class drives the send; this class adds the
 * guest fields to the builder, validates them before the feedback text, and logs the event.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using MibeRex;
using AppCore.Extensions;

namespace AppCore.ViewModels.Feedback
{
    public class GuestFeedbackSubmissionViewModel : FeedbackSubmissionBase, IMvxViewModel<FeedbackViewModelBase.FeedbackData>
    {
        #region Constructors

        public GuestFeedbackSubmissionViewModel(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService, IFeedbackDataProvider dataProvider,
            ILogger logger, IAnalyticsDispatcher analyticsEngine, IKeyValueStore keyValueStore) 
            : base(messenger, basketService, configuration, userService, dataProvider, logger, analyticsEngine)
        {
            _keyValueStore = keyValueStore;
        }

        #endregion

        #region Fields

        private readonly IKeyValueStore _keyValueStore;
        private string _fullName;
        private string _email;

        #endregion

        #region Init function

        public override Task Initialize()
        {
            var details = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails);
            if (details != null)
            {
                // The name is prefilled only when at least one part has text; Trim drops the space
                // left by a missing part, so FirstName "Ann" with a null LastName gives "Ann".
                if (!string.IsNullOrWhiteSpace(details.FirstName) || !string.IsNullOrWhiteSpace(details.LastName))
                    FullName = $"{details.FirstName} {details.LastName}".Trim();
                // Email is copied even when it is null.
                Email = details.EmailAddress;
            }
            return base.Initialize();
        }

        #endregion

        public void Prepare(FeedbackData data)
        {
            Data = data;
        }
        
        #region Properties

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                RaisePropertyChanged(() => FullName);
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        #endregion

        #region Functions

        protected override void ApplySubmissionOptions(IFeedbackSubmissionBuilder builder)
        {
            builder.ForGuest(FullName, Email);
        }

        protected override void OnSuccessfulSubmission()
        {
            // Starts from the stored details, so fields not touched below keep their saved values.
            var details = _keyValueStore.Get<GuestUserDetails>(KeyValuePair.StoreKey.GuestUserDetails) ?? new GuestUserDetails();
            details.EmailAddress = Email;
            if (!string.IsNullOrWhiteSpace(FullName))
            {
                // Trimming writes back through the property, so the screen also shows the trimmed
                // value.
                FullName = FullName.Trim();
                // Splits on single spaces: "Ann Lee Smith" stores FirstName "Ann" and LastName
                // "Lee Smith", while a one-word name leaves the stored names as they were.
                var parts = FullName.Split(' ');
                if (parts.Length > 1)
                {
                    details.FirstName = parts[0];
                    details.LastName = string.Join(" ", System.Linq.Enumerable.Skip(parts, 1));
                }
            }
            _keyValueStore.Store(KeyValuePair.StoreKey.GuestUserDetails, details);
            
            LogEvent("Feedback", "Submitted", "Guest", null);
        }

        protected override CommandValidationResult Validate()
        {
            if (string.IsNullOrWhiteSpace(FullName))
                return CommandValidationLocalizedFailure("FeedbackGuestSubmission_Validation_EnterName", InvalidName);

            // Checked after the name, so a blank name is reported before a bad email.
            if (!Email.IsValidEmailAddress())
                return CommandValidationLocalizedFailure("FeedbackGuestSubmission_Validation_EnterEmailAddress", InvalidEmail);

            return CommandValidationResult.Success();
        }
        #endregion
    }
}
