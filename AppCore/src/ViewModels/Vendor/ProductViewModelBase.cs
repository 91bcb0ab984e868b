/*
 * Base class for product screens. It holds the product, restaurant, quantity, special instructions
 * and recipient name, and copies the last three into ProductQuantity, ProductSpecialInstructions
 * and ProductRecipientName. Initialize fetches the restaurant, product and option groups in
 * parallel with the base vendor initialization. It then clears the StateManager option caches and
 * fills in nested modifiers when an option uses inline navigation. Finally it builds the option
 * groups, subscribes to inline selection changes and loads the menu label disclaimers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.WeakSubscription;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public abstract class ProductViewModelBase : OptionGroupViewModelBase
    {
        private readonly ISearchService _searchService;

        private Product _product;
        private Restaurant _restaurant;
        private int _quantity;
        private string _specialInstructions;
        private string _recipientName;

        protected ProductViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            IOptionGroupManager optionGroupManager,
            ISearchService searchService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(
                messenger,
                basketService,
                configuration,
                userService,
                searchService,
                logger,
                analyticsEngine,
                optionGroupManager)
        {
            _searchService = searchService;
        }

        public Product Product
        {
            get { return _product; }
            set
            {
                _product = value;
                RaisePropertyChanged(() => Product);
            }
        }

        /// <summary>
        /// Restaurant object returned from Olo API (should contain all properties, including ShowCalories)
        /// </summary>
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
            }
        }

        public int Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                ProductQuantity = _quantity; // save this value across navigations in case of validation errors or something
                RaisePropertyChanged(() => Quantity);
            }
        }

        public string SpecialInstructions
        {
            get { return _specialInstructions; }
            set
            {
                _specialInstructions = value;
                // Copied into ProductSpecialInstructions, the same way Quantity is copied into
                // ProductQuantity.
                ProductSpecialInstructions = _specialInstructions;
                RaisePropertyChanged(() => SpecialInstructions);
            }
        }

        public string RecipientName
        {
            get { return _recipientName; }
            set
            {
                _recipientName = value;
                ProductRecipientName = _recipientName;
                RaisePropertyChanged(() => RecipientName);
            }
        }

        public string CategoryName { get; set; }

        /// <summary>
        /// False while Restaurant is null or when it does not report calorie display.
        /// </summary>
        public bool ShowCalories => Restaurant?.ShowCalories == true;

        public bool NestedOptionsLoaded { get; set; }

        protected async Task Initialize(long productId, long vendorId,
            IList<BasketChoice> selectedChoices = null, string categoryName = null)
        {
            CategoryName = categoryName;
            string basketId = CurrentBasket?.Id;
            // These three requests start here without being awaited, so they run at the same time
            // as each other and as the base Initialize(vendorId). basketId is null when there is
            // no current basket.
            var restaurantTask = _searchService.GetRestaurant(vendorId);
            var optionGroupTask = _searchService.GetProductOptionGroups(productId, basketId);
            var productTask = _searchService.GetProduct(productId, vendorId, basketId);
            await Task.WhenAll(Initialize(vendorId), restaurantTask, productTask, optionGroupTask);
            Product = productTask.Result;
            // If no product comes back, initialization stops here. Restaurant, ProductId, the
            // StateManager caches and the option groups are left unchanged.
            if (Product == null)
                return;
            // Cleared only after the product has loaded, so any previously cached option
            // selections, option group manager and basket choice are dropped.
            StateManager.OptionSelectionItemsCache = null;
            StateManager.OptionGroupManagerCache = null;
            StateManager.BasketChoice = null;
            Restaurant = restaurantTask.Result;
            ProductId = Product.Id;
            var optionGroups = optionGroupTask.Result;
            // True when any option with Children has metadata whose NavigationStyle parses to
            // Inline; a style that cannot be parsed counts as Normal. For example, a single option
            // with Children and style Inline is enough to trigger the deep fetch below.
            if ((from o in optionGroups.SelectMany(optionGroup => optionGroup.Options)
                 where o.Children
                 select new MetadataCollection(o.Metadata))
                .Select(mc => mc.NavigationStyle.ToEnum(NavigationStyle.Normal))
                .Any(style => style == NavigationStyle.Inline))
            {
                // The deep groups are keyed by id. ToDictionary throws on duplicate ids, the
                // indexer throws when a group is missing from the deep result, and First throws
                // when an option is missing from its matched group.
                Dictionary<long, OptionGroup> subOptionGroup = (await _searchService.GetProductOptionGroupsDeep(productId))
                .ToDictionary(og => og.Id, optionGroup => optionGroup);
                foreach (OptionGroup optionGroup in optionGroups)
                {
                    foreach (Option option in optionGroup.Options)
                    {
                        OptionGroup matchedGroup = subOptionGroup[optionGroup.Id];
                        Option matchedOption = matchedGroup.Options.First(o => o.Id == option.Id);
                        // Modifiers are copied for every option in every group, not only the
                        // inline ones. This way the shallow option objects used from here on carry
                        // their nested modifiers.
                        option.Modifiers = matchedOption.Modifiers;

                    }
                }
            }

            await SetOptionGroups(optionGroups.ToList(), selectedChoices, Restaurant.SupportsOnlineOrdering);
            foreach (IMenuOption option in from optiongroup in OptionGroups
                                           from option in optiongroup.Options
                                           select option)
            {
                if (option is IMenuOptionInline)
                {
                    IMenuOptionInline parentOption = option as IMenuOptionInline;
                    // A weak subscription, so the view model does not keep the option alive. Each
                    // change of InlineSelection calls HandleInlineSelectionChanged.
                    parentOption.WeakSubscribe(() => parentOption.InlineSelection, HandleInlineSelectionChanged);
                }
            }

            var labelDisclaimers = await _searchService.GetMenuItemLabelDisclaimers(Restaurant.Id);
            // Entries whose Disclaimer is null are dropped.
            Disclaimers = labelDisclaimers.Where(d => d.Disclaimer != null).ToList();
        }

        private void HandleInlineSelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var inlineOption = (IMenuOptionInline)sender;
            // Changes on an option that is not selected are ignored. Only a selected inline option
            // toggles its sub-options to match its SelectedOptions.
            if (!inlineOption.IsSelected) return;
            ToggleSubOption(inlineOption, inlineOption.SelectedOptions);
        }
    }
}
