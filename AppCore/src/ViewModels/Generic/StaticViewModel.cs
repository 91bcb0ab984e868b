/*
 * A view model with no behaviour of its own: its constructor only forwards the injected services
 * to ViewModelBase, and the class carries the DoesNotRequireLoading marker.
 */
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Generic
{
    [DoesNotRequireLoading]
    public class StaticViewModel : ViewModelBase
    {
        public StaticViewModel(IMvxMessenger messenger, IBasketService basketService, Configuration.IAppConfiguration configuration,
            IUserService userService, Logging.ILogger logger, Logging.IAnalyticsDispatcher analyticsEngine) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }
    }
}
