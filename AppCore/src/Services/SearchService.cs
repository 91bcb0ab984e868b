/*
 * Fetches brand, restaurant, menu, option-group, disclaimer and calendar data through the client
 * and keeps results in time-limited in-memory caches, so repeat lookups can skip the network. Each
 * cache has its own lifetime and entry limit. Restaurant names pass through ProcessRestaurantName
 * before caching, and option-group names pass through CleanUpNames. The nearby searches clear the
 * restaurant cache and refill it with their results. Product and category lookups are answered
 * from the cached menu. Weekly hours and availability share one calendar fetch covering today plus
 * six days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AppCore.Caching;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross;
using MibeRex;
using MibeRex.Entities;

namespace AppCore.Services
{
	public class SearchService : ISearchService
	{
		/// <summary>
		/// Added to today's date, so calendar requests span seven days, today through today plus
		/// six.
		/// </summary>
		private const int CalendarAdvanceDays = 6;

		private readonly IOloClient _client;
		private readonly IAppConfiguration _configuration;
		private readonly MemoryCache<long, IEnumerable<Category>> _menuCache;
		private readonly MemoryCache<long, Restaurant> _restaurantCache;
		private readonly MemoryCache<long, IList<RestaurantCalendar>> _calendarCache;
		/// <summary>
		/// Stores completed tasks so GetOptionGroup awaits a cached group the same way as any other
		/// task.
		/// </summary>
		private readonly MemoryCache<long, Task<OptionGroup>> _optionGroupCache;
		private readonly MemoryCache<long, IEnumerable<MenuItemLabelDisclaimer>> _disclaimerCache;
		private readonly MemoryCache<string, Brand> _brandCache;

		public SearchService(IOloClient client, IClock clock, IAppConfiguration configuration)
		{
			_client = client;
			_configuration = configuration;
			// Lifetimes are 15, 60, 60, 5, 10 and 60 minutes. The menu, calendar and brand caches
			// are created with an entry limit of 1.
			_menuCache = new MemoryCache<long, IEnumerable<Category>>(clock, TimeSpan.FromMinutes(15), entryLimit: 1);
			_restaurantCache = new MemoryCache<long, Restaurant>(clock, TimeSpan.FromMinutes(60), entryLimit: 25);
			_calendarCache = new MemoryCache<long, IList<RestaurantCalendar>>(clock, TimeSpan.FromMinutes(60), entryLimit: 1);
			_optionGroupCache = new MemoryCache<long, Task<OptionGroup>>(clock, TimeSpan.FromMinutes(5), entryLimit: 20);
			_disclaimerCache = new MemoryCache<long, IEnumerable<MenuItemLabelDisclaimer>>(clock, TimeSpan.FromMinutes(10), entryLimit: 3);
			_brandCache = new MemoryCache<string, Brand>(clock, TimeSpan.FromMinutes(60), entryLimit: 1);
		}

		public async Task<Brand> GetBrand()
		{
			// Keyed by application name, so this cache holds the current app's brand; a miss reads
			// as null.
			var cachedBrand = _brandCache[_configuration.ApplicationName];
			if (cachedBrand != null)
				return await Task.FromResult(cachedBrand);

			var brand = await _client.GetBrand().ConfigureAwait(false);
			_brandCache[_configuration.ApplicationName] = brand;

			// Save loginProviders for retrieving images
			var loginProviderService = Mvx.Resolve<ILoginProviderService>();
			loginProviderService.Store(brand.LoginProviders);

			return brand;
		}

		public async Task<Restaurant> GetRestaurant(long restaurantId)
		{
			var cachedRestaurant = _restaurantCache[restaurantId];
			if (cachedRestaurant is object)
				return await Task.FromResult(cachedRestaurant);

			var restaurant = await _client.GetRestaurantAsync(restaurantId).ConfigureAwait(false);
			// The name is processed before caching, so cached and fresh results look the same.
			restaurant.ProcessRestaurantName(_configuration, r => r.Name);
			_restaurantCache[restaurantId] = restaurant;

			return restaurant;
		}

		public async Task<Restaurant> GetRestaurantBySlug(string slug)
		{
			// Slug lookups neither read nor fill the restaurant cache.
			var restaurant = await _client.GetRestaurantBySlugAsync(slug);
			restaurant.ProcessRestaurantName(_configuration, r => r.Name);
			return restaurant;
		}

		/// <summary>
		/// Order is *NOT MAINTAINED*, 25 restaurants are searched at most, restaurant information is cached for future access
		/// </summary>
		public async Task<IEnumerable<Restaurant>> GetRestaurantsNear(string address)
		{
			var restaurants = await _client.GetRestaurantsNearAddressAsync(address, 25, 25);
			// Clearing first leaves only this search's results cached, dropping restaurants from
			// earlier searches or single lookups.
			_restaurantCache.Clear();
			foreach (var restaurant in restaurants)
			{
				restaurant.ProcessRestaurantName(_configuration, r => r.Name);
				_restaurantCache[restaurant.Id] = restaurant;
			}
			return restaurants;
		}

		/// <summary>
		/// Order is *NOT MAINTAINED*, 25 restaurants are searched at most, restaurant information is cached for future access
		/// </summary>
		public async Task<IEnumerable<Restaurant>> GetRestaurantsNear(double latitude, double longitude)
		{
			var restaurants = await _client.GetRestaurantsNearAsync(latitude, longitude, 25, 25);
			// Same cache replacement as the address search.
			_restaurantCache.Clear();
			foreach (var restaurant in restaurants)
			{
				restaurant.ProcessRestaurantName(_configuration, r => r.Name);
				_restaurantCache[restaurant.Id] = restaurant;
			}
			return restaurants;
		}

		public async Task<IEnumerable<Category>> GetMenu(long restaurantId, string basketId)
		{
			// Keyed by restaurant only; basketId affects just the fetch, so a cached menu is
			// returned for any basket.
			var cachedMenu = _menuCache[restaurantId];
			if (cachedMenu is object)
				return await Task.FromResult(cachedMenu);

			var menu = await _client.GetMenuAsync(restaurantId, basketId).ConfigureAwait(false);
			_menuCache[restaurantId] = menu;

			return menu;
		}

		public async Task<Product> GetProduct(long productId, long restaurantId, string basketId)
		{
			// Flattens all categories' products. Example: product 12 in the second category is
			// returned; a missing id or a null menu gives null.
			var menu = await GetMenu(restaurantId, basketId).ConfigureAwait(false);
			return menu?.SelectMany(category => category.Products)
				       ?.FirstOrDefault(product => product.Id == productId);
		}

		public async Task<Category> GetCategory(long categoryId, long restaurantId, string basketId)
		{
			var menu = await GetMenu(restaurantId, basketId);
			return menu?.FirstOrDefault(category => category.Id == categoryId);
		}

		public async Task<IEnumerable<OptionGroup>> GetProductOptionGroups(long productId, string basketId)
		{
			// Each group is cached as a completed task under its own id, so a later GetOptionGroup
			// can reuse it.
			var groups = (await _client.GetProductOptionGroupsShallowAsync(productId, basketId).ConfigureAwait(false)).CleanUpNames();

			foreach (var optionGroup in groups)
				_optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

			return groups;
		}

		public async Task<IEnumerable<OptionGroup>> GetProductOptionGroupsDeep(long productId)
		{
			var groups = (await _client.GetProductOptionGroupsDeepAsync(productId).ConfigureAwait(false)).CleanUpNames();

			foreach (var optionGroup in groups)
				_optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

			return groups;
		}

		public async Task<IEnumerable<OptionGroup>> GetNestedOptionGroups(long optionId, string basketId)
		{
			// Nested groups are cached the same way, so GetOptionGroup can find them by id.
			var groups = (await _client.GetNestedOptionGroupsAsync(optionId, basketId)).CleanUpNames();

			foreach (var optionGroup in groups)
				_optionGroupCache[optionGroup.Id] = Task.FromResult(optionGroup);

			return groups;
		}

		public async Task<OptionGroup> GetOptionGroup(long optionGroupId, string basketId)
		{
			// On a miss the group is fetched and cleaned but not cached.
			var cachedOptionGroup = _optionGroupCache[optionGroupId];
			if (cachedOptionGroup is object)
				return await cachedOptionGroup;

			return (await _client.GetOptionGroup(optionGroupId, basketId)).CleanUpNames();
		}

		public async Task<IEnumerable<MenuItemLabelDisclaimer>> GetMenuItemLabelDisclaimers(long restaurantId)
		{
			// A null or missing entry triggers a fetch. The result is stored first, and the
			// returned value is then read back from the cache.
			if (_disclaimerCache[restaurantId] == null)
				_disclaimerCache[restaurantId] = await _client.GetMenuItemLabelDisclaimersAsync(restaurantId).ConfigureAwait(false);
			return _disclaimerCache[restaurantId];
		}

		/// <summary>
		/// Returns 7 days worth of calendars
		/// </summary>
		public async Task<IList<RestaurantHoursSummary>> GetWeeklyHours(long restaurantId)
		{
			// Calendars whose type appears in AvailableCalendarTypes sort by that position; other
			// types get the list length as key and sort last. Example: with three available types,
			// an unknown type gets key 3.
			IList<RestaurantHoursSummary> toSummary(IList<RestaurantCalendar> allCalendars) =>
				allCalendars.Select(calendar => new RestaurantHoursSummary(calendar))
					.OrderBy(calendar => CalendarType.AvailableCalendarTypes.SafeIndexOf(calendar.CalendarType) is int index && index >= 0 ?
						index : CalendarType.AvailableCalendarTypes.Length)
					.ToList();

			// On a hit the cached calendars are summarized directly; the date range below matters
			// only on a miss.
			var cachedCalendars = _calendarCache[restaurantId];
			if (cachedCalendars != null)
				return toSummary(cachedCalendars);

			var startDate = DateTime.Now.Date;
			var endDate = startDate.AddDays(CalendarAdvanceDays);
			var calendars = await GetRestaurantCalendar(restaurantId, startDate, endDate);
			return toSummary(calendars);
		}

		public async Task<DeliveryAvailability> CheckDeliveryCoverage(long restaurantId, DeliveryAddress address, DeliveryMode mode, TimeMode timeMode, DateTime? time = null)
		{
			return await _client.CheckDeliveryCoverageAsync(restaurantId, address, mode, timeMode, time);
		}

		public async Task<bool> IsAvailable(long restaurantId, DeliveryMode mode, DateTime timeWanted)
		{
			// The dates are used only on a cache miss; cached calendars are reused whatever range
			// they were fetched for.
			var startDate = DateTime.Now.Date;
			var endDate = startDate.AddDays(CalendarAdvanceDays);
			var calendars = await GetRestaurantCalendar(restaurantId, startDate, endDate);

			// calendars (PickUp, Delivery, etc.) may be different from the available CalendarTypes
			var filteredCalendars = calendars.Any(cal => cal.CalendarType == mode.ToCalendarType()) ?
				calendars.Where(calendar => calendar.CalendarType == mode.ToCalendarType()) :
				calendars.Where(calendar => calendar.CalendarType == "business");

			// True when the wanted time falls in any range of any kept calendar; no kept calendars
			// gives false.
			return filteredCalendars.Any(calendar => calendar.Ranges.Any(range => timeWanted.IsInTimeRange(range)));
		}

		private async Task<IList<RestaurantCalendar>> GetRestaurantCalendar(long restaurantId, DateTime startDate, DateTime endDate)
		{
			// Keyed by restaurant only, so a hit ignores startDate and endDate.
			var cachedCalendars = _calendarCache[restaurantId];
			if (cachedCalendars is object)
				return cachedCalendars;

			var calendars = await _client.GetRestaurantCalendarAsync(restaurantId, startDate, endDate);
			_calendarCache[restaurantId] = calendars;

			return calendars;
		}
	}
}
