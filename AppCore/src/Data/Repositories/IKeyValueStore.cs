/*
 * Declares typed storage keyed by StoreKey; Get accepts optional Json.NET settings for reading
 * values back.
 */
using static AppCore.Data.Entities.KeyValuePair;
using Newtonsoft.Json;

namespace AppCore.Data.Repositories
{
    public interface IKeyValueStore
    {
        T Get<T>(StoreKey key, JsonSerializerSettings jsonSettings = null);

        void Store<T>(StoreKey key, T value);

        void Remove(StoreKey key);
    }
}
