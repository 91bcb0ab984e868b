/*
 * Confirmation screen shown after a feedback send; it carries only whether the sent feedback was a
 * compliment, which SubmitFeedback derives from the category and passes in NavigationParameters.
 */
using MvvmCross.Plugin.Messenger;
using AppCore.ViewModels.Base;
using AppCore.ViewModels.Annotations;
using MvvmCross.ViewModels;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Logging;

namespace AppCore.ViewModels.Feedback
{
    [DoesNotRequireLoading]
    public class FeedbackSubmittedViewModel : ViewModelBase, IMvxViewModel<FeedbackSubmittedViewModel.NavigationParameters>
    {
        #region Parameter Classes

        public class NavigationParameters
        {
            public bool IsCompliment { get; set; }

            /// <summary>
            /// The parameterless constructor leaves IsCompliment false.
            /// </summary>
            public NavigationParameters()
            {
            }

            public NavigationParameters(bool isCompliment)
            {
                IsCompliment = isCompliment;
            }
        }

        #endregion

        #region Fields

        private bool _isCompliment;

        #endregion

        #region Constructors

        public FeedbackSubmittedViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
        : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        /// <summary>
        /// Prepare writes the backing field directly, so no property-change notification is raised
        /// for the flag.
        /// </summary>
        public void Prepare(NavigationParameters parameters) => _isCompliment = parameters.IsCompliment;

        #region Properties

        public bool IsCompliment
        {
            get => _isCompliment;
            // The setter also writes the field without raising a change notification.
            set => _isCompliment = value;
        }

        #endregion
    }
}
