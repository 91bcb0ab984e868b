/*
 * An immutable bundle of a rewards URL key, an app id, an API key and a tip flag, each set once by
 * the constructor and exposed through get-only properties.
 */
namespace AppCore.Configuration
{
	public class LevelUpConfiguration
    {
        public LevelUpConfiguration(
			string levelUpRewardsKey,
			string levelUpAppId,
			string levelUpApiKey,
            bool levelUpTipEnabled)
        {
            // The levelUpRewardsKey parameter fills LevelUpRewardsUrlKey; the two names differ.
            LevelUpRewardsUrlKey = levelUpRewardsKey;
            LevelUpAppId = levelUpAppId;
            LevelUpApiKey = levelUpApiKey;
			LevelUpTipEnabled = levelUpTipEnabled;
        }

        /// <summary>
        /// The url key for referring to the LevelUp rewards configuration
        /// </summary>
        public string LevelUpRewardsUrlKey { get; }

        public string LevelUpAppId { get; }

        public string LevelUpApiKey { get; }

        public bool LevelUpTipEnabled { get; }
    }
}
