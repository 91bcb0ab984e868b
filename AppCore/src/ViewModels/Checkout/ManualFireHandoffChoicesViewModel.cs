/*
 * Lists the handoff modes for manually firing an order and acts on the user's choice. The list is
 * limited to pickup and curbside among the modes the order's vendor supports. Prepare stores the
 * order id, and Initialize loads the order and its vendor to build that list. Picking a mode opens
 * ManualFireCustomFieldsViewModel when the order has custom fields for that mode, and otherwise
 * finishes the order directly. IsManuallyFiringOrder drives the loading indicator and blocks the
 * command while it is set.
 */
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;


namespace AppCore.ViewModels.Checkout
{
    public class ManualFireHandoffChoicesViewModel : ViewModelBase, IMvxViewModel<ManualFireHandoffChoicesViewModel.NavigationParameters>
    {
        /// <summary>
        /// Kept here because the base constructor does not take the search service.
        /// </summary>
        private readonly ISearchService _searchService;
        /// <summary>
        /// Loaded in Initialize and read by the selection command, so the command depends on
        /// Initialize having succeeded.
        /// </summary>
        private OrderStatus _order;
        private NavigationParameters _parameters;
        private IList<HandoffMode> _handoffModes;
        private ICommand _selectHandoffModeCommand;
        private bool _isManuallyFiringOrder;

        public ManualFireHandoffChoicesViewModel(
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
                analyticsEngine)
        {
            _searchService = searchService;
        }

        public IList<HandoffMode> HandoffModes
        {
            get => _handoffModes;
            set
            {
                _handoffModes = value;
                RaisePropertyChanged(() => HandoffModes);
            }
        }

        public string HeaderText
        {
            get
            {
                var header = Language.GetText("ManualFire_HandoffHeader");
                var message = Language.GetText("ManualFire_HandoffPrompt");

                // The prompt appears only when there is no header text; otherwise the header is
                // shown.
                return string.IsNullOrWhiteSpace(header) ? message : header;
            }
        }

        public override async Task Initialize()
        {
            await SafeOperation(
                Task.Run(async () => 
                {
                    _order = await UserService.GetOrder(_parameters.OrderId);
                    var vendor = await _searchService.GetRestaurant(_order.VendorId);
                    // The result keeps the vendor's order of supported modes but drops every mode
                    // other than pickup and curbside. For example, a vendor supporting curbside
                    // and one other mode yields a single entry.
                    HandoffModes = vendor
                        .GetSupportedDeliveryModes()
                        .Where(mode => mode.In((DeliveryMode)"pickup", (DeliveryMode)"curbside"))
                        .Select(mode => new HandoffMode(mode, vendor))
                        .ToList();
                }),
                errorHandler: InitResultError,
                onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        /// <summary>
        /// The command is created once and cached, so every read of SelectHandoffModeCommand,
        /// including the assignment to CurrentCommand, returns the same instance. Its can-execute
        /// check returns false while IsManuallyFiringOrder is true.
        /// </summary>
        public ICommand SelectHandoffModeCommand => _selectHandoffModeCommand ?? 
            (_selectHandoffModeCommand = new MvxAsyncCommand<HandoffMode>(
                async handoffMode => 
                {
                    CurrentCommand = SelectHandoffModeCommand;                    
                    var result = OperationResult.NoMessage();
                    // The closure reads result when SafeOperation calls it, so it sees the value
                    // assigned after FinishManualFireOrder.
                    var successCallback = new System.Func<OperationResult>(() => result);

                    await SafeOperation(
                        async () =>
                        {
                            var applicableCustomFields = _order.CustomFields
                                .ApplicableForDeliveryMode(handoffMode.Mode);
                            // When fields apply, this screen only navigates and returns, leaving
                            // result as NoMessage. The custom fields screen then finishes the
                            // order in its Continue.
                            if (applicableCustomFields.Any())
                            {
                                await NavigationService.Navigate<ManualFireCustomFieldsViewModel, ManualFireCustomFieldsViewModel.NavigationParameters>(
                                    new ManualFireCustomFieldsViewModel.NavigationParameters(_order.Id, handoffMode.Mode));
                                return;
                            }

                            // Null is passed for the custom fields because none apply to this
                            // mode.
                            result = await FinishManualFireOrder(_order, handoffMode.Mode, null);
                        },
                        () => IsManuallyFiringOrder,
                        onSuccess: successCallback);

                }, 
                _ => !IsManuallyFiringOrder));

        public bool IsManuallyFiringOrder 
        { 
            get 
            {
                return _isManuallyFiringOrder;
            }
            
            set
            {
                // The indicator is shown or hidden with the sending message on every assignment,
                // before the stored flag and its change notification are updated.
                ToggleLoadingIndicator(Language.GetText("ManualFire_SendingMessage"), value);
                SetProperty(ref _isManuallyFiringOrder, value);
            }
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
        
        public class NavigationParameters
        {
            public NavigationParameters()
            {                
            }

            public NavigationParameters(string orderId)
            {
                OrderId = orderId;
            }

            public string OrderId { get; set; }
        }
    }
}
