/*
 * Helpers for an external login provider: a configuration switch, a check of the current user's
 * authentication provider, and a rewards page address built from configuration and that user's
 * provider token.
 */
using AppCore.Configuration;
using AppCore.ViewModels.Base;

namespace AppCore.Extensions
{
    public static class LevelUpExtensions
    {
        /// <summary>
        /// Returns false for every configuration.
        /// </summary>
        public static bool IsLevelUpEnabled(this IAppConfiguration configuration)
            => false;

        public static bool IsLevelUpUser(this ViewModelBase viewModel)
        {
            if (viewModel.CurrentUser == null)
                return false;

            return viewModel.CurrentUser.AuthenticationProvider == "levelup";
        }

        public static string GetLevelUpRewardsUrl(this ViewModelBase viewModel)
        {
            var config = viewModel.Configuration.LevelUpConfiguration;
            // The user's external provider token is placed in the URL fragment as access_token.
            return $"https://www.thelevelup.com/{config.LevelUpRewardsUrlKey}_rewards.html#access_token={viewModel.CurrentUser.ExternalAuthenticationProviderToken}";
        }
    }
}
