/*
 * Loads a vendor's menu, found by id or by slug, and exposes its categories as BindableCategory
 * items with a display style taken from the restaurant. Before fetching the menu it closes any
 * basket that belongs to another vendor, then passes the current basket's id with the request.
 * Prepare must supply the parameters before Initialize reads them. The commands open a category,
 * the vendor info popup and the ordering-availability notice, and all of them use the loaded
 * Restaurant.Id.
 */
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.ViewModels.Checkout;

namespace AppCore.ViewModels.Vendor
{
    public class VendorMenuViewModel : ViewModelBase, IMvxViewModel<VendorMenuViewModel.NavigationParameters>, IMvxViewModel
    {
        private NavigationParameters _parameters;
        private readonly ISearchService _searchService;
        private bool _isNavigatingToItem;

        public VendorMenuViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            AppCore.Configuration.IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, null, null, null, null, null, null, null)
        {
            _searchService = searchService;
        }

        /// <summary>
        /// Each single-argument constructor sets either VendorId or Slug and leaves the other at
        /// its default, which InitializeMenu uses to choose the lookup.
        /// </summary>
        public class NavigationParameters
        {
            public long VendorId { get; set; }
            public string Slug { get; set; }

            public NavigationParameters()
            {

            }

            public NavigationParameters(long vendorId)
            {
                VendorId = vendorId;
            }

            public NavigationParameters(string slug)
            {
                Slug = slug;
            }
        }

        private Restaurant _restaurant;
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set
            {
                _restaurant = value;
                RaisePropertyChanged(() => Restaurant);
                RaisePropertyChanged(() => CustomerMessage);
            }
        }
        /// <summary>
        /// Raised from the Restaurant setter because its value is computed from Restaurant.
        /// </summary>
        public string CustomerMessage => Restaurant.GetCustomerMessage();

        private IList<BindableCategory> _categories;
        public IList<BindableCategory> Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);
            }
        }

        /// <summary>
        /// For example, with a basket Total of 25.00 and Tip of 3.00 this gives 22.00. Without a
        /// basket it gives 0.
        /// </summary>
        public decimal TiplessTotal => CurrentBasket is null ? 0m : CurrentBasket.Total - CurrentBasket.Tip;

        private DisplayStyle _categoryDisplayStyle;
        public DisplayStyle CategoryDisplayStyle
        {
            get { return _categoryDisplayStyle; }
            set
            {
                _categoryDisplayStyle = value;
                RaisePropertyChanged(() => CategoryDisplayStyle);
            }
        }
        public bool IncludeCategoryImages { get; private set; }
        public string OrderingUnavailableBanner => Language.GetText("Vendor_OnlineOrderingUnavailableBanner");

        public async override Task Initialize()
        {
            await SafeOperation(Task.Run(InitializeMenu), errorHandler: InitResultError, onSuccess: InitResultSuccess);
            await base.Initialize();
        }

        private async Task InitializeMenu()
        {
            // A VendorId of 0, as left by the slug constructor, selects the slug lookup.
            if (_parameters.VendorId != 0)
                Restaurant = await _searchService.GetRestaurant(_parameters.VendorId);
            else
                Restaurant = await _searchService.GetRestaurantBySlug(_parameters.Slug);

            // A basket belonging to another vendor is closed before the categories load. The
            // loaded restaurant's Id is compared, so this also works when opened by slug.
            if (!(CurrentBasket is null) && CurrentBasket.VendorId != Restaurant.Id)
                BasketService.CloseBasket();

            var categories = (await _searchService.GetMenu(Restaurant.Id, CurrentBasket?.Id)).ToList();
            // The flag is computed over all categories before any is wrapped, so every
            // BindableCategory gets the same value. For example, if one of ten categories has a
            // "mobile-app" image URL, all ten receive true.
            IncludeCategoryImages = categories.Any(category => category.Images?.GetImageUrl("mobile-app") != null);
            Categories = categories
                .Select(category => new BindableCategory(category, IncludeCategoryImages))
                .ToList();
            CategoryDisplayStyle = Restaurant.GetDisplayStyle();
            // The option group cache on StateManager is cleared at the end of each successful menu
            // load.
            StateManager.OptionGroupManagerCache = null;
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        /// <summary>
        /// The target screen receives both the category id and the restaurant id.
        /// </summary>
        public IMvxAsyncCommand<BindableCategory> SelectCategoryCommand => new MvxAsyncCommand<BindableCategory>(category => NavigationService.Navigate<CategoryViewModel, CategoryViewModel.NavigationParameters>(new CategoryViewModel.NavigationParameters(category.Id, Restaurant.Id)));
        public IMvxAsyncCommand ShowInfoCommand => new MvxAsyncCommand(() =>
        {
            return this.ShowPopupViewModel<VendorInfoViewModel, VendorInfoViewModel.NavigationParameters>(CreatePopupParamater());
            VendorInfoViewModel.NavigationParameters CreatePopupParamater()
            {
                // Only the vendor id is passed, so DisplayShowMenuItem stays false and the info
                // popup opened from the menu does not offer the menu item.
                return new VendorInfoViewModel.NavigationParameters(Restaurant.Id);
            }
        });

        public ICommand ShowNotifyOrderingAvailableCommand =>
            new MvxAsyncCommand(() => NavigationService.Navigate<NotifyOrderingAvailableViewModel, NotifyOrderingAvailableViewModel.NavigationParameters>(
                new NotifyOrderingAvailableViewModel.NavigationParameters(
                    Restaurant.Id,
                    CurrentUser?.EmailAddress)));
    }
}
