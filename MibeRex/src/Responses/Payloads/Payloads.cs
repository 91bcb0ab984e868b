using System.Collections.Generic;
using System.Linq;
using MibeRex.Entities;

namespace MibeRex.Responses.Payloads
{
    /// <summary>
    /// Wrapper around the payload from the BillingSchemes endpoint
    /// </summary>
    internal class BillingSchemesPayload
    {
        /// <summary>
        /// The billing schemes
        /// </summary>
        public IEnumerable<BillingScheme> BillingSchemes { get; set; }
    }

    /// <summary>
    /// A wrapper for the loyalty schemes json response
    /// </summary>
    internal class LoyaltySchemesPayload
    {
        /// <summary>
        /// Gets or sets the loyalty schemes
        /// </summary>
        public IEnumerable<LoyaltyScheme> Schemes { get; set; }
    }

    /// <summary>
    /// A wrapper for the loyalty rewards json response.
    /// </summary>
    internal class LoyaltyRewardsPayload
    {
        /// <summary>
        /// Gets or sets the loyalty rewards.
        /// </summary>
        public IEnumerable<LoyaltyReward> Rewards { get; set; }
    }

    /// <summary>
    /// A wrapper for the calendar json response.
    /// </summary>
    internal class CalendarPayload
    {
        /// <summary>
        /// Gets or sets the calendar listing.
        /// </summary>
        public IList<RestaurantCalendar> Calendar { get; set; }
    }

    /// <summary>
    /// An empty payload that represents an empty json object
    /// </summary>
    internal class EmptyPayload {}

    /// <summary>
    /// A wrapper for the menu json response.
    /// </summary>
    internal class MenuPayload
    {
        /// <summary>
        /// Gets or sets the menu categories for this menu.
        /// </summary>
        public IEnumerable<Category> Categories { get; set; }

        /// <summary>
        /// Gets or sets the image path.
        /// </summary>
        public string ImagePath { get; set; }
    }

    /// <summary>
    /// A wrapper for the options json response.
    /// </summary>
    internal class OptionGroupsPayload
    {
        /// <summary>
        /// Gets or sets the option groups for the restaurant
        /// </summary>
        public IEnumerable<OptionGroup> OptionGroups { get; set; }

        /// <summary>
        /// Filled from the options response alongside the option groups.
        /// </summary>
        public string ImagePath { get; set; }
    }

    /// <summary>
    /// A wrapper for the disclaimers json response.
    /// </summary>
    internal class DisclaimersPayload
    {
        /// <summary>
        /// Gets or sets the disclaimers for the restaurant menu.
        /// </summary>
        public IEnumerable<MenuItemLabelDisclaimer> Disclaimers { get; set; }
        /// <summary>
        /// Filled from the disclaimers response alongside the disclaimers.
        /// </summary>
        public string ImagePath { get; set; }
    }

    /// <summary>
    /// A wrapper for the restaurant json response.
    /// </summary>
    internal class RestaurantListPayload
    {
        /// <summary>
        /// Gets or sets the restaurants returned by the API.
        /// </summary>
        public IEnumerable<Restaurant> Restaurants { get; set; }
    }

    /// <summary>
    /// A wrapper for the hours json response
    /// </summary>
    internal class RestaurantHoursPayload
    {
        /// <summary>
        /// Gets or sets the hours for specified restaurant
        /// </summary>
        public IEnumerable<Hours> VendorDayHours { get; set; }
    }

    /// <summary>
    /// The payload for the authentication action.
    /// </summary>
    internal class AuthenticationPayload
    {
        /// <summary>
        /// Gets or sets the authentication token.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the user data as exposed by the API.
        /// </summary>
        public User User { get; set; }
    }

    /// <summary>
    /// A wrapper for the recent orders json response
    /// </summary>
    internal class RecentOrdersPayload
    {
        /// <summary>
        /// Orders from the recent orders endpoint. Each entry has the same shape as a submitted
        /// order's status.
        /// </summary>
        public IEnumerable<OrderStatus> Orders { get; set; }
    }

    /// <summary>
    /// A wrapper for the favorites list json response
    /// </summary>
    internal class UserFavesPayload
    {
        /// <summary>
        /// The user's saved favourites. This may be null if the response omits the key.
        /// </summary>
        public IEnumerable<Fave> Faves { get; set; }
    }

    /// <summary>
    /// A wrapper for the favorites locations list json response
    /// </summary>
    internal class UserFaveLocationsPayload
    {
        /// <summary>
        /// The user's saved favourite locations.
        /// </summary>
        public IEnumerable<FaveLocation> FaveLocations { get; set; }
    }

    /// <summary>
    /// A wrapper for the ContactDetails json response
    /// </summary>
    internal class ContactDetailsPayload
    {
        /// <summary>
        /// Contact details arrive as a single string, not a structured object.
        /// </summary>
        public string ContactDetails { get; set; }
    }

    /// <summary>
    /// A wrapper for the external auth json response
    /// </summary>
    internal class ExternalAuthStartPayload
    {
        /// <summary>
        /// The address to send the user to in order to start external authentication.
        /// </summary>
        public string RedirectUrl { get; set; }
    }

    /// <summary>
    /// A wrapper for the user's saved delivery addresses json response.
    /// </summary>
    internal class UserDeliveryAddressPayload
    {
        public IEnumerable<DeliveryAddress> DeliveryAddresses { get; set; }
    }

    /// <summary>
    /// A wrapper for the offers json response.
    /// </summary>
    internal class OffersPayload
    {
        /// <summary>
        /// Gets or sets the rewards for the specified restaurant
        /// </summary>
        public IList<LoyaltyReward> Rewards { get; set; }
    }
}
