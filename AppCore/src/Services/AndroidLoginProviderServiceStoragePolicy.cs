/*
 * Allows storing every login provider except the one named "apple".
 */
using MibeRex.Entities;

namespace AppCore.Services
{
    public class AndroidLoginProviderServiceStoragePolicy : ILoginProviderServiceStoragePolicy
    {
        public bool CanStore(LoginProvider provider) => provider.Provider != "apple";
    }
}
