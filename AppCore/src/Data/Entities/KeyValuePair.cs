/*
 * Identifies entries in persistent storage. KeyValueStore uses each StoreKey member's name, from
 * ToString, as the cache key, so renaming a member loses access to data stored under the old name.
 */
namespace AppCore.Data.Entities
{
    public class KeyValuePair
    {
        public int Id { get; set; }

        public StoreKey Key { get; set; }

        public string Value { get; set; }

        public enum StoreKey
        {
            CurrentUser = 0,
            GuestUserDetails = 1,
            CurrentRestaurant = 3,
            ContactlessDeliveryBannerCount = 7,
            OrdersIdsPendingCheckIn = 8,
            FlyBuyCustomerToken = 9,
            NativeLoginInfo = 10,
            EnableDontAskAgainButtonOnSettingPromptV2 = 11,
            PermissionRequestPromptCountV2 = 12,
            DisablePermissionsSettingV2 = 13,
            MostRecentOrderV4 = 14,
            LoginProviders = 15
        }
    }
}
