/*
 * Decides for each login provider whether it may be stored.
 */
using MibeRex.Entities;

namespace AppCore.Services
{
    public interface ILoginProviderServiceStoragePolicy
    {
        bool CanStore(LoginProvider provider);
    }
}
