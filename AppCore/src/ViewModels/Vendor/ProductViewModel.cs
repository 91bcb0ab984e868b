/*
 * Runs the product detail screen. Prepare stores a product id, vendor id and category name, and
 * Initialize loads that product through the base class. Either continue command then adds the
 * configured product to the basket. A successful add clears the cached option selections, shows
 * the vendor menu for the basket's vendor in place of this screen, and logs the add to analytics.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Logging;
using AppCore.Services;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class ProductViewModel : ProductViewModelBase, IMvxViewModel<ProductViewModel.NavigationParameters>
    {
        private bool _isAddingToBasket;
        private ProductViewModel.NavigationParameters _parameters;

        /// <summary>
        /// AddToBasket removes the focused element cached under this key before the add starts.
        /// </summary>
        public const string AccessibilityManagerCacheId = "ProductView";

        public ProductViewModel(IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            IAppConfiguration configuration,
            IUserService userService,
            IOptionGroupManager optionGroupManager,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine) :
            base(messenger, basketService, configuration, userService, optionGroupManager, searchService, logger, analyticsEngine)
        {
        }

        public bool IsAddingToBasket
        {
            get { return _isAddingToBasket; }
            // The setter shows or hides the loading indicator before storing the flag. Both
            // commands' can-execute checks read this flag, so neither command can start a second
            // add while one is running.
            set
            {
                ToggleLoadingIndicator(Language.GetText("Product_Loading_AddingToBasket"), value);
                SetProperty(ref _isAddingToBasket, value);
            }
        }

        private ICommand _continueCommand;
        /// <summary>
        /// Created on first read and reused after that. It runs only when ValidateSelections passes
        /// and the restaurant reports online ordering support; a null Restaurant disables it.
        /// </summary>
        public override ICommand ContinueCommand
        {
            get => _continueCommand ?? (_continueCommand =
                AsyncValidatedCommand(async (obj, token) =>
                {
                    await AddToBasket();
                },
                () => ValidateSelections(),
                (obj) => Restaurant?.SupportsOnlineOrdering == true && !IsAddingToBasket));
        }

        private ICommand _autoContinueCommand;
        /// <summary>
        /// Built exactly like ContinueCommand, with the same validation, the same can-execute rule
        /// and the same AddToBasket action.
        /// </summary>
        public override ICommand AutoContinueCommand
        {
            get => _autoContinueCommand ?? (_autoContinueCommand =
                       AsyncValidatedCommand(async (obj, token) =>
                               {
                                   await AddToBasket();
                               },
                               () => ValidateSelections(),
                               (obj) => Restaurant?.SupportsOnlineOrdering == true && !IsAddingToBasket));
        }

        public override async Task Initialize()
        {
            // Quantity is set to 1 before loading, and the base setter also copies it into
            // ProductQuantity.
            Quantity = 1;
            // The lambda reads _parameters, so Prepare must have stored them before Initialize
            // runs.
            await SafeOperation(() => Initialize(_parameters.Id, _parameters.VendorId, categoryName: _parameters.CategoryName), null, false, InitResultError, InitResultSuccess);
            await base.Initialize();
        }

        private async Task AddToBasket()
        {
            AccessibilityManager.RemoveElementInFocusFromCache(AccessibilityManagerCacheId);
            OptionSelection selectedOptions = GetBasketReadySelectedOptions();

            // A lambda naming IsAddingToBasket is passed to SafeOperation together with the add
            // call. The success callback carries out the cache reset, navigation and analytics
            // steps below.
            await SafeOperation(async () => await BasketService.AddProductToBasket(
                VendorId,
                Product.Id,
                Quantity,
                selectedOptions.Options,
                SpecialInstructions,
                selectedOptions.CustomFieldValues,
                RecipientName),
            () => IsAddingToBasket,
            onSuccessAsync: async () =>
            {
                StateManager.OptionSelectionItemsCache = null;

                //Navigate to vendor menu in place:
                var presentationBundle = new MvxBundle(new Dictionary<string, string>
                {
                    {"__IN_PLACE__", ""}
                });

                // Navigation runs while BasketService.WarningSemaphore is held, so it waits for
                // any other holder of that semaphore and blocks others until the Release call.
                await BasketService.WarningSemaphore.WaitAsync();
                await NavigationService.Navigate<VendorMenuViewModel, VendorMenuViewModel.NavigationParameters>(new VendorMenuViewModel.NavigationParameters(CurrentBasket.VendorId), presentationBundle);
                BasketService.WarningSemaphore.Release();

                // Logged after navigation, using the basket as it stands then and the ProductId
                // set during Initialize.
                AnalyticsEngine.LogAddItemToBasket(CurrentBasket, ProductId);

                return OperationResult.NoMessage();
            });
        }

        /// <summary>
        /// MvvmCross calls this before Initialize; it only stores the parameters.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters
        {
            public long Id { get; set; }
            public long VendorId { get; set; }
            public string CategoryName { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(long id, long vendorId, string categoryName)
            {
                Id = id;
                VendorId = vendorId;
                CategoryName = categoryName;
            }
        }
    }
}
