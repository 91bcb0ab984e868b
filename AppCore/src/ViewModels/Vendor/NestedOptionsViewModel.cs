/*
 * Shows the option groups nested under one parent product option, then either returns the choices
 * to the caller or commits the product to the basket. Prepare stores the parameters, and
 * Initialize copies them onto base-class product state. It then loads the nested option groups and
 * the vendor in parallel and hands the groups to SetOptionGroups. ContinueCommand and
 * CancelCommand return an OptionSelection through IReturn, with null on cancel.
 * AutoContinueCommand instead adds a new item or updates an existing basket line, depending on
 * BasketProductId. After that it clears the cached option-group state and navigates with a
 * stack-clearing presentation bundle.
 */
using MvvmCross.Plugin.Messenger;
using AppCore.ViewModels.Base;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using AppCore.Services;
using System.Collections.Generic;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.ViewModels.Checkout;
using AppCore.Data.Entities;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System.Windows.Input;

namespace AppCore.ViewModels.Vendor
{
    public class NestedOptionsViewModel : OptionGroupViewModelBase, IReturn<OptionSelection>, IMvxViewModel<NestedOptionsViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        /// <summary>
        /// Kept separately because Initialize fetches the nested option groups from it directly.
        /// </summary>
        private readonly ISearchService _searchService;
        /// <summary>
        /// Both validated commands are created once and cached on first read, unlike CancelCommand,
        /// which is rebuilt on every read.
        /// </summary>
        private ICommand _continueCommand;
        private ICommand _autoContinueCommand;
        private bool _isAddingToBasket;

        public NestedOptionsViewModel(IMvxMessenger messenger, IBasketService basketService, ISearchService searchService, IAppConfiguration configuration, IUserService userService, IOptionGroupManager optionGroupManager, ILogger logger, IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, searchService, logger, analyticsEngine, optionGroupManager)
        {
            _searchService = searchService;
        }

        /// <summary>
        /// ValidateSelections runs first, and the current selection is returned to the caller only
        /// if it passes.
        /// </summary>
        public override ICommand ContinueCommand => _continueCommand ??
                                                    (_continueCommand = AsyncValidatedCommand(
                                                                                async (obj, token) =>
                                                                                {
                                                                                    var optionSelection = GetSelectedOptions();

                                                                                    await ReturnResult(optionSelection);

                                                                                },
                                                                                ValidateSelections));

        /// <summary>
        /// Returns null as the result, so the caller receives no selection.
        /// </summary>
        public override ICommand CancelCommand => new MvxAsyncCommand(() => ReturnResult(null));

        public override ICommand AutoContinueCommand => _autoContinueCommand ??
                                                        (_autoContinueCommand = AsyncValidatedCommand(
                                                                                async (obj, token) =>
                                                                                {
                                                                                    // Builds the selection from the parent option id
                                                                                    // through the base class's auto-continue processing.
                                                                                    var optionSelection = ProcessAutoContinue(ParentOptionId);

                                                                                    // BasketProductId defaults to 0. A non-zero value
                                                                                    // means an existing basket line is being edited, so
                                                                                    // that line is updated instead of a new item being
                                                                                    // added.
                                                                                    if(BasketProductId != default)
                                                                                    {
                                                                                        await ModifyItemInBasket(optionSelection);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        await AddToBasket(optionSelection);
                                                                                    }
                                                                                },
                                                                                ValidateSelections));

        /// <summary>
        /// Passed to SafeOperation by both basket methods. Every set shows or hides the loading
        /// indicator with the adding-to-basket text before the stored value changes, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsAddingToBasket
        {
            get
            {
                return _isAddingToBasket;
            }

            set
            {
                ToggleLoadingIndicator(Language.GetText("Product_Loading_AddingToBasket"), value);

                SetProperty(ref _isAddingToBasket, value);
            }
        }

        /// <summary>
        /// Set once from the parameters during Initialize. No change notification is raised for it.
        /// </summary>
        public string ParentOptionName { get; private set; }

        public override async Task Initialize()
        {
            // The fields below are copied onto base-class state because the basket methods and
            // commands read them from there, not from _parameters.
            InitSubViewModel(_parameters);

            ParentOptionName = _parameters.ParentName;
            ParentOptionId = _parameters.OptionId;
            ProductId = _parameters.ProductId;
            ProductQuantity = _parameters.ProductQuantity;
            ProductSpecialInstructions = _parameters.SpecialInstructions;
            ProductRecipientName = _parameters.RecipientName;
            BasketProductId = _parameters.BasketProductId;

            // The load runs on a worker task. Errors go to InitResultError and success to
            // InitResultSuccess, and base.Initialize runs once this awaited operation finishes.
            await SafeOperation(Task.Run(async () =>
            {
                // The request is started but not yet awaited, so the option-group request and the
                // vendor load overlap. When there is no current basket, a null id is passed.
                var optionGroupTask = this._searchService.GetNestedOptionGroups(this._parameters.OptionId, this.CurrentBasket?.Id);

                var vendorTask = Initialize(this._parameters.VendorId);

                await Task.WhenAll(vendorTask, optionGroupTask);

                // Reading Result does not block here because WhenAll has already completed the
                // task.
                var groups = optionGroupTask.Result;

                // A null response from the search service is passed on as a null list.
                await this.SetOptionGroups(groups?.ToList(), null, true);
            }),
            errorHandler: InitResultError,
            onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        private async Task AddToBasket(OptionSelection optionSelection)
        {
            // Only options with non-negative ids are sent to the basket. Example: selected ids 12,
            // -1 and 7 send only 12 and 7.
            var basketReadyOptions = optionSelection.Options.Where(o => o.Id >= 0).ToList();

            // The success callback runs only after the add call completes through SafeOperation.
            // It clears the cached option-group state, then goes to the vendor menu, and logs the
            // add event only after that navigation is awaited.
            await SafeOperation(BasketService.AddProductToBasket(
                    VendorId,
                    ProductId,
                    ProductQuantity,
                    basketReadyOptions,
                    ProductSpecialInstructions,
                    optionSelection.CustomFieldValues,
                    ProductRecipientName),
                             () => IsAddingToBasket,
                             onSuccessAsync: async () =>
                             {
                                // reset the product attributes
                                this.StateManager.OptionGroupManagerCache = null;

                                // Carries the _NAVIGATE_BACK_CLEAR_STACK_ presentation hint. Only
                                // the key matters; its value is empty.
                                var presentationBundle = new MvxBundle(new Dictionary<string, string> { { "_NAVIGATE_BACK_CLEAR_STACK_", string.Empty } });

                                // Uses the vendor id from the current basket, read after the add
                                // has succeeded.
                                await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(CurrentBasket.VendorId), presentationBundle);

                                AnalyticsEngine.LogAddItemToBasket(CurrentBasket, ProductId);

                                return OperationResult.NoMessage();
                             });
        }

        private async Task ModifyItemInBasket(OptionSelection optionSelection)
        {
            // Uses the same non-negative id filter as AddToBasket, so both paths send the basket
            // the same option set.
            var basketReadyOptions = optionSelection.Options.Where(o => o.Id >= 0).ToList();

            // Updates the line identified by BasketProductId. On success it clears the cache and
            // opens the basket screen with the same stack hint, and no analytics event is logged.
            await SafeOperation(BasketService.UpdateBasketProduct(
                BasketProductId,
                ProductId,
                ProductQuantity,
                basketReadyOptions,
                ProductSpecialInstructions,
                optionSelection.CustomFieldValues,
                ProductRecipientName),
                         () => IsAddingToBasket,
                         onSuccessAsync: async () =>
                         {
                            // reset the product attributes
                            this.StateManager.OptionGroupManagerCache = null;

                             var presentationBundle = new MvxBundle(new Dictionary<string, string> { { "_NAVIGATE_BACK_CLEAR_STACK_", string.Empty } });

                             await NavigationService.Navigate<AppCore.ViewModels.Checkout.BasketViewModel>(presentationBundle);

                             return OperationResult.NoMessage();
                         });
        }

        public class NavigationParameters : SubViewModelParametersBase
        {
            public long OptionId { get; set; }

            public long VendorId { get; set; }

            public string ParentName { get; set; }

            public long ProductId { get; set; }

            public int ProductQuantity { get; set; }

            public string SpecialInstructions { get; set; }

            public string RecipientName { get; set; }

            public long BasketProductId { get; set; }

            public NavigationParameters()
            {
            }

            /// <summary>
            /// Argument order matters here. Most of these parameters are longs, so swapping two of
            /// them still compiles without any error.
            /// </summary>
            public NavigationParameters(long optionId, long vendorId, string parentName, long productId, int productQty, string speacialInstructions, string recipientName, long basketProductId)
            {
                OptionId = optionId;
                VendorId = vendorId;
                ParentName = parentName;
                ProductId = productId;
                ProductQuantity = productQty;
                SpecialInstructions = speacialInstructions;
                RecipientName = recipientName;
                BasketProductId = basketProductId;
            }
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;
    }
}
