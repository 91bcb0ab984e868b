/*
 * Edits the current basket's custom fields before checkout. Initialize looks up the restaurant for
 * the basket's vendor and wraps the basket's applicable custom fields for binding, inside
 * SafeOperation with error and success callbacks. Continue writes each edited field back through
 * the basket service, then starts checkout with the restaurant loaded earlier, so it relies on
 * Initialize having run first.
 */
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Adapters;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Extensions;

namespace AppCore.ViewModels.Checkout
{
    [BasketRequired]
    public class BasketCustomFieldsViewModel : CustomFieldsViewModelBase
    {
        private Restaurant _restaurant;

        public BasketCustomFieldsViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService
        ) : base(
            messenger,
            basketService,
            configuration,
            userService,
            logger,
            analyticsEngine,
            searchService
        ) { }

        public override async Task Initialize()
        {
            await SafeOperation(
                Task.Run(async () =>
                {
                    _restaurant = await SearchService.GetRestaurant(
                        CurrentBasket.VendorId
                    );
                    
                    // Continue later compares each wrapper's Value with its OriginalValue to find
                    // edits.
                    CustomFields = CurrentBasket.ApplicableCustomFields()
                        .Select(field => new BindableCustomField(field))
                        .ToList();
                }),
                null,
                false,
                InitResultError,
                InitResultSuccess
            );
            
            await base.Initialize();
        }

        protected override string ValidatingOrderMessage => Language.GetText("BasketCustomFields_Loading");

        protected override async Task Continue()
        {
            // Unchanged fields cause no service call.
            foreach (var field in CustomFields.Where(field =>
                field.Value != field.OriginalValue))
            {
                // A blank or whitespace-only value such as "  " removes the field from the basket
                // instead of storing it.
                if (string.IsNullOrWhiteSpace(field.Value))
                    await BasketService.RemoveCustomField(field.Id);
                else
                    await BasketService.SetCustomField(field.Id, field.Value);
            }

            // Checkout begins only after every changed field has been saved or removed.
            await BeginCheckout(_restaurant, null);
        }
    }
}
