/*
 * First step of the feedback flow: it records what the feedback is about and moves on to choosing
 * a category.
 */
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Feedback
{
    [DoesNotRequireLoading]
    public class FeedbackTargetViewModel : FeedbackViewModelBase, IMvxViewModel<FeedbackViewModelBase.FeedbackData>
    {
        #region Constructors

        public FeedbackTargetViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        #region Commands

        public ICommand SelectTargetCommand => new MvxAsyncCommand<string>(async target =>
        {
            // Creates the FeedbackData when the flow starts here without one, so later steps get
            // an object to fill; any order details given through Prepare are kept.
            if (Data == null)
                Data = new FeedbackData();

            Data.Target = target;
            // Data is handed over as the navigation parameter that the category step's Prepare
            // stores.
            await NavigationService.Navigate<FeedbackCategoryViewModel, FeedbackData>(Data);
        });

        #endregion

        public void Prepare(FeedbackData data)
        {
            Data = data;
        }
    }
}
