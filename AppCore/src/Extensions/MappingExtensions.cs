/*
 * Converts an API user into the app's stored user. It copies the auth token, email and names, and
 * adds the login provider and optional external token supplied by the caller; the external token
 * defaults to null.
 */
using AppCore.Data.Entities;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    static class MappingExtensions
    {
        public static AppCore.Data.Entities.User ToAppUser(this MibeRex.Entities.User apiUser, LoginProviderSlug authenticationProvider, string externalAuthToken = null)
        {
            return new Data.Entities.User
            {
                AuthToken = apiUser.AuthToken,
                EmailAddress = apiUser.EmailAddress,
                FirstName = apiUser.FirstName,
                LastName = apiUser.LastName,
                AuthenticationProvider = authenticationProvider,
                ExternalAuthenticationProviderToken = externalAuthToken
            };
        }
    }
}
