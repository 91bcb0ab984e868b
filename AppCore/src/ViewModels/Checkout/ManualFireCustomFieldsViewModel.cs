/*
 * Collects custom field values before manually firing an existing order with a chosen delivery
 * mode. Prepare stores the order id and the delivery mode as a string. Initialize loads the order,
 * then its restaurant, and builds Mode from both. It also keeps only the order's custom fields
 * that apply to that mode, wrapped for binding. Continue passes the loaded order, the mode and the
 * edited fields to FinishManualFireOrder and hands its OperationResult back through the success
 * callback.
 */
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using MibeRex.Entities;

namespace AppCore.ViewModels.Checkout
{
    public class ManualFireCustomFieldsViewModel : CustomFieldsViewModelBase, IMvxViewModel<ManualFireCustomFieldsViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        private OrderStatus _order;
        private HandoffMode _mode;

        public class NavigationParameters
        {
            public NavigationParameters()
            {                
            }

            public NavigationParameters(string orderId, DeliveryMode mode)
            {
                OrderId = orderId;
                // The mode travels as a string and is cast back to DeliveryMode in Initialize.
                DeliveryMode = (string)mode;
            }

            public string OrderId { get; set; }
            public string DeliveryMode { get; set; }
        }
                
        public ManualFireCustomFieldsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService)
            : base(
                messenger,
                basketService,
                configuration,
                userService,
                logger,
                analyticsEngine,
                searchService)
        {
        }

        /// <summary>
        /// Uses the same text key as the loading indicator in ManualFireHandoffChoicesViewModel.
        /// </summary>
        protected override string ValidatingOrderMessage => Language.GetText("ManualFire_SendingMessage");

        public HandoffMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        public override async Task Initialize()
        {
            await SafeOperation(
                Task.Run(async () => 
                {
                    // The order must load first because the restaurant lookup needs its VendorId.
                    // _order is kept so that Continue can send this same order.
                    _order = await UserService.GetOrder(_parameters.OrderId);
                    var restaurant = await SearchService.GetRestaurant(_order.VendorId);
                    Mode = new HandoffMode((DeliveryMode)_parameters.DeliveryMode, restaurant);
                    // Only fields applicable to the chosen mode are shown, which is the same
                    // filter the handoff choices screen uses to decide whether to come here.
                    CustomFields = _order.CustomFields
                        .ApplicableForDeliveryMode((DeliveryMode)_parameters.DeliveryMode)
                        .Select(field => new BindableCustomField(field))
                        .ToList();
                }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        protected override async Task Continue()
        {
            // The lambda captures the variable rather than its current value. When SafeOperation
            // calls it after the task, it returns the result assigned by FinishManualFireOrder, or
            // NoMessage if that was never assigned.
            var result = OperationResult.NoMessage();
            var successCallback = new System.Func<OperationResult>(() => result);

            await SafeOperation(
                Task.Run(async () =>
                {
                    result = await FinishManualFireOrder(_order, Mode.Mode, CustomFields);
                }),
                () => IsValidatingOrder,
                onSuccess: successCallback);
        }

        public void Prepare(NavigationParameters parameter)
            => _parameters = parameter;
    }
}
