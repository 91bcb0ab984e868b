/*
 * Extension helpers that read values off API entities for display and checkout rules. They cover
 * case-insensitive lookups of images, custom labels and basket custom fields, which delivery modes
 * a restaurant offers, which custom fields apply to a mode, and menu-item label icons.
 * GetSupportedDeliveryModes turns the restaurant's capability flags into a lazy sequence of mode
 * values, and SupportsDeliveryMode and SupportsDelivery both query that sequence. Most lookups
 * return null rather than throwing when the list, key or entity is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Adapters.Checkout;

namespace AppCore.Extensions
{
    public static class EntityExtensions
    {
        public static string GetImageUrl(this IList<MibeRex.Entities.Image> images, string groupName)
            => images.GetImage(groupName)?.Url;

        public static string GetAccessibilityLabel(this IList<MibeRex.Entities.Image> images, string groupName)
            => images.GetImage(groupName)?.Description;

        /// <summary>
        /// Group names match case-insensitively and a null list gives null; a null groupName
        /// matches the first image whose GroupName is also null. GetImageUrl and
        /// GetAccessibilityLabel read Url or Description from this result.
        /// </summary>
        public static MibeRex.Entities.Image GetImage(this IList<MibeRex.Entities.Image> images, string groupName)
            => images?.FirstOrDefault(image => image?.GroupName?.ToLowerInvariant() == groupName?.ToLowerInvariant());

        public static IEnumerable<MibeRex.Entities.DeliveryMode> GetSupportedDeliveryModes(this MibeRex.Entities.Restaurant restaurant)
        {
            // Wraps the raw entity so both overloads share one set of capability checks.
            return GetSupportedDeliveryModes(new BindableRestaurant(restaurant, false) );
        }
        /// <summary>
        /// Lazy iterator: the flags are read only when the caller enumerates, and modes come out in
        /// a fixed order (pickup, delivery, curbside, dispatch, drivethru, dinein), so a restaurant
        /// with only CanDeliver and SupportsDineIn yields delivery then dinein.
        /// </summary>
        public static IEnumerable<MibeRex.Entities.DeliveryMode> GetSupportedDeliveryModes(this BindableRestaurant restaurant)
        {

            if (restaurant.CanPickup)
                yield return (MibeRex.Entities.DeliveryMode)"pickup";

            if (restaurant.CanDeliver)
                yield return (MibeRex.Entities.DeliveryMode)"delivery";

            if (restaurant.SupportsCurbside)
                yield return (MibeRex.Entities.DeliveryMode)"curbside";

            if (restaurant.SupportsDispatch)
                yield return (MibeRex.Entities.DeliveryMode)"dispatch";

            if (restaurant.SupportsDriveThru)
                yield return (MibeRex.Entities.DeliveryMode)"drivethru";

            if (restaurant.SupportsDineIn)
                yield return (MibeRex.Entities.DeliveryMode)"dinein";
        }

        public static IEnumerable<MibeRex.Entities.CustomField> ApplicableForDeliveryMode(this IEnumerable<MibeRex.Entities.CustomField> customFields, MibeRex.Entities.DeliveryMode deliveryMode)
        {
            if (customFields == null)
                return Enumerable.Empty<MibeRex.Entities.CustomField>();

            // Scope is matched by its lowercased text, and a field with any scope not listed here
            // is dropped. Pickup and dispatch orders therefore receive only allorders fields. The
            // filter is lazy and reads deliveryMode when enumerated.
            return customFields.Where(field => {
                switch (field.Scope.ToString().ToLower())
                {
                    case "allorders":
                        return true;

                    case "deliveryordersonly":
                        return deliveryMode == "delivery";

                    case "curbsidepickupordersonly":
                        return deliveryMode == "curbside";

                    case "dineinordersonly":
                        return deliveryMode == "dinein";

                    case "drivethruonly":
                        return deliveryMode == "drivethru";

                    default:
                        return false;
                }
            });
        }

        public static string GetBasketCustomFieldValue(this IEnumerable<MibeRex.Entities.CustomField> customFields, string label)
        {
            if (customFields.IsNullOrEmpty() || label == null)
                return null;

            // Labels compare case-insensitively, so label "Table" finds a field labelled "TABLE";
            // with no match the result is null.
            var customField = customFields.FirstOrDefault(customField => customField.Label?.ToLowerInvariant() == label.ToLowerInvariant());
            return customField?.Value;
        }

        public static string GetCustomLabel(this IList<MibeRex.Entities.RestaurantCustomLabel> labels, string key)
        {
            if (labels == null || !labels.Any() || key == null)
                return null;

            // Keys compare case-insensitively; if keys repeat, the first match wins.
            var label = labels.FirstOrDefault(l => l.Key?.ToLowerInvariant() == key.ToLowerInvariant());
            return label?.Value;
        }

        public static string GetCustomerMessage(this MibeRex.Entities.Restaurant vendor)
        {
            if (vendor == null)
                return null;

            // A non-blank availability message takes priority; otherwise the customer-facing
            // message is returned as is, even if null or empty.
            if (!string.IsNullOrWhiteSpace(vendor.AvailabilityMessage))
                return vendor.AvailabilityMessage;

            return vendor.CustomerFacingMessage;
        }

        /// <summary>
        /// Gets the appropriate icon URL for a menu item label.
        /// </summary>
        public static string GetMenuItemLabelIconUrl(this MibeRex.Entities.MenuItemLabel label) => label?.Images?.GetImageUrl("mobile-app");

        /// <summary>
        /// Gets all applicable icon URLs for a collection of menu items.
        /// </summary>
        public static IEnumerable<string> GetMenuItemLabelIconUrls(this IEnumerable<MibeRex.Entities.MenuItemLabel> labels, bool excludeSodium = false)
            => labels?.Where(label => excludeSodium ? label.IsHighSodium == false : true).Select(l => l.GetMenuItemLabelIconUrl()).Where(url => url != null);

        /// <summary>
        /// Gets the Icon Url for the High Sodium warning.
        /// </summary>
        public static string GetSodiumMenuItemLabelIconUrl(this IEnumerable<MibeRex.Entities.MenuItemLabel> labels)
        {
            // Only the first label flagged high sodium is used, and its icon comes from the same
            // "mobile-app" image group as the other label icons.
            var label = labels?.FirstOrDefault(label => label.IsHighSodium == true);
            return label?.Images?.GetImageUrl("mobile-app");
        }

        public static string GetHandoffLabel(this MibeRex.Entities.Restaurant vendor, MibeRex.Entities.DeliveryMode deliveryMode)
        {
            // For mode "curbside" the key is "handoffmode_curbside", looked up case-insensitively
            // among the vendor's labels.
            var key = $"handoffmode_{deliveryMode}";
            var label = vendor?.Labels?.FirstOrDefault(label => label.Key.ToLowerInvariant() == key.ToLowerInvariant());
            if (label != null)
                return label.Value;

            // Without a matching label, dispatch and delivery both fall back to the literal
            // "Delivery", and every other mode falls back to null.
            if (deliveryMode.In((MibeRex.Entities.DeliveryMode)"dispatch", (MibeRex.Entities.DeliveryMode)"delivery"))
                return "Delivery";

            return null;
        }

        public static bool IsSingleSelection(this MibeRex.Entities.OptionGroup optionGroup)
        {
            var minSelects = optionGroup?.MinSelects.GetValueOrDefault();
            var maxSelects = optionGroup?.MaxSelects.GetValueOrDefault();
            // True only for a mandatory group whose minimum and maximum selections are equal and
            // are 0 or 1, with missing counts read as 0. For example, min 1 and max 1 gives true,
            // while min 0 and max 1 gives false.
            return optionGroup.Mandatory && minSelects == maxSelects && minSelects.In(0, 1);
        }

        public static bool Supports(this BindableRestaurant restaurant, MibeRex.Entities.TimeMode mode)
            => restaurant?.SupportedTimeModes != null && restaurant.SupportedTimeModes.Any(timeMode => timeMode == mode);

        public static bool SupportsDeliveryMode(this BindableRestaurant restaurant, MibeRex.Entities.DeliveryMode mode)
        {
            // A null or empty mode is treated as supported by any restaurant.
            if (string.IsNullOrEmpty((string)mode))
                return true;

            // GetSupportedDeliveryModes never yields "multidelivery", so that mode is answered by
            // SupportsDelivery instead.
            if (mode == "multidelivery")
                return restaurant.SupportsDelivery();

            return restaurant.GetSupportedDeliveryModes().Any(deliveryMode => deliveryMode == mode);
        }

        public static bool SupportsDelivery(this BindableRestaurant restaurant)
            => restaurant.GetSupportedDeliveryModes().Any(mode => mode.InMultiDelivery());

        /// <summary>
        /// True only while the arrival status is exactly "order placed" and the status is not
        /// "canceled". Both comparisons are case-sensitive, and a null order gives false.
        /// </summary>
        public static bool PendingOloCheckin(this MibeRex.Entities.OrderStatus order)
            => order?.ArrivalStatus == "order placed" && order?.Status != "canceled";
    }
}
