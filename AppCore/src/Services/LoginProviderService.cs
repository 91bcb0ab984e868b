/*
 * Keeps the login provider list in a key-value store and sorts each provider slug into Olo, native
 * or external authentication. Before saving, Store filters the list through the storage policy,
 * and reads and writes share one lock. MigrateUserLoginProvider runs once, guarded by a preference
 * flag: it rereads the stored current user with a slug converter and writes it back, or deletes
 * the user if reading fails.
 */
using System.Collections.Generic;
using System.Linq;
using static AppCore.Data.Entities.KeyValuePair;
using AppCore.Data.Repositories;
using AppCore.Logging;
using MvvmCross;
using Newtonsoft.Json;
using MibeRex.Entities;

namespace AppCore.Services
{
    public class LoginProviderService : ILoginProviderService
    {
        private const string UserLoginProviderMigration = "user_login_provider_migration";

        public LoginProviderService(IKeyValueStore keyValueStore, ILoginProviderServiceStoragePolicy storagePolicy, IPreferenceService preferenceService = null)
        {
            _keyValueStore = keyValueStore;
            // With no preference service passed in, the IoC container is used, so it must be set
            // up before construction.
            _preferenceService = preferenceService ?? Mvx.IoCProvider.Resolve<IPreferenceService>();
            StoragePolicy = storagePolicy;
        }

        private readonly IPreferenceService _preferenceService;
        private readonly IKeyValueStore _keyValueStore;
        /// <summary>
        /// Guards the read and the remove-then-store pair, so readers going through this class
        /// never see the key between removal and rewrite.
        /// </summary>
        private readonly object _providerLock = new object();

        public ILoginProviderServiceStoragePolicy StoragePolicy { get; }

        public bool SupportsOloAuthentication => GetProviders().Any(x => GetLoginProviderType(x.Provider) == LoginProviderType.Olo);

        public bool SupportsExternalAuthentication => GetProviders().Any(x => GetLoginProviderType(x.Provider) == LoginProviderType.ExternalAuth);

        public bool SupportsNativeAuthentication => GetNativeLoginProviderSlugs().Any();

        public IEnumerable<LoginProvider> GetProviders()
        {
            lock (_providerLock)
            {
                // Returns an empty sequence when nothing is stored.
                return _keyValueStore.Get<IEnumerable<LoginProvider>>(StoreKey.LoginProviders) ?? Enumerable.Empty<LoginProvider>();
            }
        }

        public void Store(IEnumerable<LoginProvider> loginProviders)
        {
            lock (_providerLock)
            {
                _keyValueStore.Remove(StoreKey.LoginProviders);
                // Providers rejected by the policy are dropped, and ToList saves a materialised
                // list rather than a lazy query.
                _keyValueStore.Store(StoreKey.LoginProviders, loginProviders.Where(p => StoragePolicy.CanStore(p)).ToList());
            }           
        }

        /// <summary>
        /// Each call rereads the store, and the Supports properties above do the same on every
        /// access.
        /// </summary>
        public IList<LoginProviderSlug> GetNativeLoginProviderSlugs() => GetProviders()
            .Select(x => x.Provider)
            .Where(x => GetLoginProviderType(x) == LoginProviderType.NativeAuth)
            .ToList();

        /// <summary>
        /// Any slug other than mellania, olo, apple, facebook or google counts as external authentication.
        /// </summary>
        public LoginProviderType GetLoginProviderType(LoginProviderSlug provider)
        {
            // For example, "olo" gives Olo, "google" gives NativeAuth, and a slug such as "sso"
            // gives ExternalAuth.
            switch (provider)
            {
                case LoginProviderSlug.Mellania:
                case "olo":
                    return LoginProviderType.Olo;
                case "apple":
                case "facebook":
                case "google":
                    return LoginProviderType.NativeAuth;
                default:
                    return LoginProviderType.ExternalAuth;
            }
        }

        public void MigrateUserLoginProvider()
        {
            // The flag defaults to false, so the migration runs on the first call and is skipped
            // afterwards.
            var migrationComplete = _preferenceService.Get(UserLoginProviderMigration, false);
            if (!migrationComplete)
            {
                try
                {
                    // Reads the saved user with the slug converter and writes it back through the
                    // store's plain Store call.
                    var oldUserProfile = _keyValueStore.Get<Data.Entities.User>(StoreKey.CurrentUser, new JsonSerializerSettings
                    {
                        Converters = new[] { new LoginProviderSlugJsonConverter() }
                    });
                    if (oldUserProfile != null)
                    {
                        _keyValueStore.Store(StoreKey.CurrentUser, oldUserProfile);
                    }
                }
                catch (System.Exception e)
                {
                    // The unreadable user record is deleted so later reads don't fail on it, and
                    // the error is logged.
                    _keyValueStore.Remove(StoreKey.CurrentUser);
                    var logger = Mvx.IoCProvider.Resolve<ILogger>();
                    logger.Error(e);
                }
                finally
                {
                    // The flag is set even after a failure, so a failed migration is never
                    // retried.
                    _preferenceService.Set(UserLoginProviderMigration, true);
                }
            }
        }
    }
}
