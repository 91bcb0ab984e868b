/*
 * Decides which login providers may be stored: any provider other than "apple" is accepted, and
 * "apple" only when the app configuration reports Apple sign-in support.
 */
using AppCore.Configuration;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class IosLoginProviderServiceStoragePolicy : ILoginProviderServiceStoragePolicy
    {
        private readonly IAppConfiguration _appConfiguration;

        public IosLoginProviderServiceStoragePolicy(IAppConfiguration appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        public bool CanStore(LoginProvider provider)
        {
            // This reduces to: the provider is not "apple", or Apple sign-in is supported.
            return (provider.Provider == "apple" && _appConfiguration.SupportsAppleSignin) ||
                   provider.Provider != "apple";
        }
    }
}
