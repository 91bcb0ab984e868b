/*
 * Declares the asynchronous lookups used for ordering: finding restaurants by id, slug, address or
 * coordinates, loading menus, categories, products and option groups, and checking weekly hours,
 * delivery coverage and availability. Most menu and option lookups also take a basketId, so
 * callers pass the current basket along with the restaurant, product or option id.
 * GetProductOptionGroupsDeep is the one option-group lookup without a basketId. Every member
 * returns a task and must be awaited.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MibeRex.Entities;
using AppCore.Data.Entities;

namespace AppCore.Services
{
    public interface ISearchService
    {
        Task<Restaurant> GetRestaurant(long restaurantId);
        /// <summary>
        /// The restaurant is looked up by a string slug rather than by its numeric id.
        /// </summary>
        Task<Restaurant> GetRestaurantBySlug(string restaurant);
        /// <summary>
        /// There are two overloads: one takes a free-text address and the other takes raw
        /// coordinates.
        /// </summary>
        Task<IEnumerable<Restaurant>> GetRestaurantsNear(string address);
        Task<IEnumerable<Restaurant>> GetRestaurantsNear(double latitude, double longitude);
        Task<IEnumerable<Category>> GetMenu(long restaurantId, string basketId);
        Task<Product> GetProduct(long productId, long restaurantId, string basketId);
        Task<Category> GetCategory(long categoryId, long restaurantId, string basketId);
        Task<IEnumerable<OptionGroup>> GetProductOptionGroups(long productId, string basketId);
        Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeep(long productId);
        Task<IEnumerable<OptionGroup>> GetNestedOptionGroups(long optionId, string basketId);
        Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId);
        Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimers(long restaurantId);
        Task<IList<RestaurantHoursSummary>> GetWeeklyHours(long restaurantId);
        /// <summary>
        /// The time argument is optional and defaults to null, so callers may omit it.
        /// </summary>
        Task<DeliveryAvailability> CheckDeliveryCoverage(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode, DateTime? time = null);
        Task<bool> IsAvailable(long restaurantId, DeliveryMode mode, DateTime timeWanted);
        Task<Brand> GetBrand();
    }
}
