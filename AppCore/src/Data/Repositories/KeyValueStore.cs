/*
 * Stores and reads values in a MonkeyCache barrel keyed by StoreKey names. Every call runs inside
 * a MetricTimer built with a DatabaseTimedMetric named after the method and key, such as
 * "Get_CurrentUser". Store catches and logs any failure, while Get and Remove let exceptions
 * propagate to the caller.
 */
using System;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using MonkeyCache;
using AppCore.Logging;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Metrics;
using StoreKey = AppCore.Data.Entities.KeyValuePair.StoreKey;

namespace AppCore.Data.Repositories
{
    /// <summary>
    /// Key/Value storage.
    /// </summary>
    public class KeyValueStore : IKeyValueStore
    {
        private readonly IMvxJsonConverter _jsonConverter;
        private readonly IMvxMessenger _messenger;
        private readonly IBarrel _barrel;

        /// <summary>
        /// Resolved on first use, so the container is only needed once a store fails.
        /// </summary>
        private readonly Lazy<ILogger> _logger = new Lazy<ILogger>(() => MvvmCross.Mvx.IoCProvider.Resolve<ILogger>());

        public KeyValueStore(IBarrel cache, IMvxJsonConverter jsonConverter, IMvxMessenger messenger)
        {
            _barrel = cache;
            _jsonConverter = jsonConverter;
            _messenger = messenger;
        }

        public T Get<T>(StoreKey key, JsonSerializerSettings jsonSettings = null)
        {
            using (StartTimer(nameof(Get), key))
            {
                return _barrel.Get<T>(key.ToString(), jsonSettings);
            }
        }

        public void Remove(StoreKey key)
        {
            using (StartTimer(nameof(Remove), key))
            {
                // Empty clears the entry for this single key.
                _barrel.Empty(key.ToString());
            }
        }

        public void Store<T>(StoreKey key, T value)
        {
            try
            {
                // The timer is created inside the try, so errors from building or disposing it are
                // logged too.
                using (StartTimer(nameof(Store), key))
                {
                    _barrel.Add(key.ToString(), value, TimeSpan.MaxValue);
                }
            }
            catch (Exception ex)
            {
                _logger.Value.Error(ex);
            }
        }

        private MetricTimer StartTimer(string methodName, StoreKey key)
            => new MetricTimer(_messenger, l => new DatabaseTimedMetric(GetType(), $"{methodName}_{key}", l));
    }
}
