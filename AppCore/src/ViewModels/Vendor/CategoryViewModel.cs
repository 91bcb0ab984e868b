/*
 * Loads a vendor's category and its menu-label disclaimers in parallel from the search service,
 * and publishes them as bindable properties. Prepare stores the ids. Initialize fetches both
 * values through SafeOperation and treats a missing category as an error. The product command
 * opens a product page and uses a flag to ignore selections while a navigation is still in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Vendor
{
    public class CategoryViewModel : Base.ViewModelBase, IMvxViewModel<CategoryViewModel.NavigationParameters>
    {
        private readonly ISearchService _searchService;

        public CategoryViewModel
        (
            IMvxMessenger messenger,
            IBasketService basketService,
            ISearchService searchService,
            Configuration.IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine
        ) 
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _searchService = searchService;
        }

        /// <summary>
        /// The vendor id is copied here during Initialize, and every product navigation uses it.
        /// </summary>
        private long _vendorId;
        private NavigationParameters _parameters;
        private Category _category;

        public Category Category
        {
            get => _category;
            set
            {
                _category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        private IReadOnlyList<MenuItemLabelDisclaimer> _disclaimers;

        /// <summary>
        /// List of disclaimers to show.
        /// </summary>
        public IReadOnlyList<MenuItemLabelDisclaimer> Disclaimers
        {
            get => _disclaimers;
            private set
            {
                _disclaimers = value;
                RaisePropertyChanged(() => Disclaimers);
                // HasDisclaimers is derived from this list, so its change is raised together with
                // the list's.
                RaisePropertyChanged(() => HasDisclaimers);
            }
        }

        /// <summary>
        /// Whether to show any disclaimers.
        /// </summary>
        public bool HasDisclaimers => !Disclaimers.IsNullOrEmpty();
        
        private bool _isNavigatingToItem = false;

        public override async Task Initialize()
        {
            _vendorId = _parameters.VendorId;

            async Task getCategory()
            {
                // Both requests are started before either is awaited, so they run at the same
                // time. With no current basket, a null basket id is passed.
                var categoryTask = _searchService.GetCategory(_parameters.Id, _parameters.VendorId, CurrentBasket?.Id);
                var disclaimersTask = _searchService.GetMenuItemLabelDisclaimers(_parameters.VendorId);

                // Both tasks have finished after this line, so reading Result below does not
                // block.
                await Task.WhenAll(categoryTask, disclaimersTask);

                Category = categoryTask.Result;
                // Entries whose Disclaimer is null are dropped. A null result from the service
                // leaves Disclaimers null.
                Disclaimers = disclaimersTask.Result?.Where(d => d.Disclaimer != null)?.ToList();
            }

            // Task.Run moves the fetch off the calling thread. The named handlers are given to
            // SafeOperation for the error and success outcomes.
            await SafeOperation(Task.Run(getCategory), errorHandler: InitResultError, onSuccess: InitResultSuccess);

            await base.Initialize();
        }

        protected override OperationResult InitResultSuccess()
        {
            // A fetch that completes but returns no category is still treated as a failure: the
            // default error message is shown, and loading finishes with false.
            if (Category == null)
                return OperationResult.ShowError(Language.GetText("DefaultErrorMessage"), () => FinishedLoading(false));

            return base.InitResultSuccess();
        }

        public IMvxAsyncCommand<Product> SelectProductCommand => new MvxAsyncCommand<Product>(async product =>
        {
            // The flag blocks double taps: a second selection made while the first navigation is
            // awaited is ignored. The flag is cleared only after Navigate returns.
            if (!_isNavigatingToItem)
            {
                _isNavigatingToItem = true;
                // The product page receives the category's name alongside the product and vendor
                // ids.
                await NavigationService.Navigate<ProductViewModel, ProductViewModel.NavigationParameters>(new ProductViewModel.NavigationParameters(product.Id, _vendorId, _category.Name));
                _isNavigatingToItem = false;
            }
        });

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters
        {
            public long Id { get; set; }
            public long VendorId { get; set; }

            public NavigationParameters() { }

            public NavigationParameters(long id, long vendorId)
            {
                Id = id;
                VendorId = vendorId;
            }
        }
    }
}
