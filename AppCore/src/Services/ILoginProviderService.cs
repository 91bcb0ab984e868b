/*
 * Declares access to login providers: which authentication kinds are supported, native provider
 * slugs, and mapping a slug to a LoginProviderType. It also covers reading and storing providers,
 * a storage policy, and migrating a user's login provider.
 */
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.Services
{
    public interface ILoginProviderService
    {
        ILoginProviderServiceStoragePolicy StoragePolicy { get; }

        bool SupportsOloAuthentication { get; }

        bool SupportsExternalAuthentication { get; }

        bool SupportsNativeAuthentication { get; }

        IList<LoginProviderSlug> GetNativeLoginProviderSlugs();

        LoginProviderType GetLoginProviderType(LoginProviderSlug provider);

        IEnumerable<LoginProvider> GetProviders();

        void Store(IEnumerable<LoginProvider> loginProviders);

        void MigrateUserLoginProvider();
    }
}
