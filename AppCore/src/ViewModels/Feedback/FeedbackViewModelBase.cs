/*
 * Base for the feedback-flow steps: it holds the FeedbackData that each step's Prepare receives
 * and whose fields the step's commands fill in before navigating on.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;

namespace AppCore.ViewModels.Feedback
{
    public abstract class FeedbackViewModelBase : ViewModelBase
    {
        #region Data Classes

        public class FeedbackData
        {
            public string Target { get; set; }
            public string Category { get; set; }
            /// <summary>
            /// 0 means no restaurant; the submission attaches a restaurant only when this is
            /// non-zero.
            /// </summary>
            public long VendorId { get; set; }
            public string VendorName { get; set; }
            public string OloOrderId { get; set; }
            public string OrderId { get; set; }

            public FeedbackData()
            {
            }

            /// <summary>
            /// Used when feedback starts from an order; Target, Category and VendorId stay unset,
            /// and a non-empty OrderId later makes the category step skip the restaurant choice.
            /// </summary>
            public FeedbackData(string oloOrderId, string vendorName, string orderId)
            {
                OloOrderId = oloOrderId;
                VendorName = vendorName;
                OrderId = orderId;
            }
        }

        #endregion

        #region Constructors

        protected FeedbackViewModelBase(IMvxMessenger messenger, IBasketService basketService, 
            IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        #region Properties

        public FeedbackData Data { get; set; }

        #endregion
    }
}
