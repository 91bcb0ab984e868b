/*
 * Picks the API base URL for the configured environment. On-demand environments take their URL
 * from the configuration, and the others come from a fixed table.
 */
using System.Collections.Generic;
using AppCore.Configuration;

namespace AppCore.Extensions
{
	public static class ConfigurationExtensions
	{
		public static string GetBaseUrl(this IAppConfiguration configuration)
		{
			if (configuration.CurrentEnvironment == Environment.OnDemand)
				return configuration.OnDemandUrl;

			// An environment that is neither OnDemand nor in the table makes the dictionary
			// indexer throw KeyNotFoundException.
			return ApiUrls[configuration.CurrentEnvironment];
		}

		/// <summary>
		/// Static field initializers run before the class is first used, so the table is ready even
		/// though it is declared after the method.
		/// </summary>
		private static readonly IDictionary<Environment, string> ApiUrls = new Dictionary<Environment, string>
		{
			{ Environment.Dev, "https://api.olodev.net/v1.1/" },
			{ Environment.Staging, "https://ordering.api.olostaging.com/v1.1/" },
			{ Environment.Live, "https://ordering.api.olo.com/v1.1/" }
		};
	}
}
