/*
 * Backs a screen meant only for LevelUp users. The constructor copies the tip flag from
 * configuration into a read-only property. Initialize closes the view model through navigation
 * when the current user fails the LevelUp check. Prepare ignores its parameter.
 */
using System.Threading.Tasks;
using AppCore.Services;
using AppCore.Logging;
using MvvmCross.Plugin.Messenger;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using AppCore.Extensions;
using MvvmCross.ViewModels;
using AppCore.Configuration;



namespace AppCore.ViewModels.LevelUp
{
    [UserRequired, DoesNotRequireLoading]
    public class PaymentCodeViewModel : ViewModelBase, IMvxViewModel<object>
    {
        public PaymentCodeViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            TipEnabled = configuration.LevelUpConfiguration.LevelUpTipEnabled;
        }

        public bool TipEnabled { get;  }

        public override Task Initialize()
        {
            if (!this.IsLevelUpUser())
            {
                // The close is requested and base initialization below still runs, so no early
                // return follows it.
                NavigationService.Close(this);
            }
            return base.Initialize();
        }

        public void Prepare(object parameter)
        {
        }
    }
}
