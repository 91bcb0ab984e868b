/*
 * Keeps values in a thread-safe dictionary, each stamped with the injected clock's time when
 * stored. Reading an entry older than the maximum duration removes it and returns null, so null
 * also means missing. Each write first purges all expired entries. It then evicts the oldest entry
 * when the limit is reached and the key is new, and finally stores the value with a fresh
 * timestamp.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;

namespace AppCore.Caching
{
    public class MemoryCache<TKey, TValue> where TValue : class
    {
        private readonly ConcurrentDictionary<TKey, CacheItem<TValue>> _cache =
            new ConcurrentDictionary<TKey, CacheItem<TValue>>();

        private readonly IClock _clock;
        private readonly TimeSpan _maxCacheDuration;
        private readonly int _entryLimit;

        public MemoryCache(IClock clock, TimeSpan maxCacheDuration, int entryLimit)
        {
            _clock = clock;
            _maxCacheDuration = maxCacheDuration;
            _entryLimit = entryLimit;
        }

        public TValue this[TKey key]
        {
            get
            {
                CacheItem<TValue> item;
                if (_cache.TryGetValue(key, out item))
                {
                    // An entry exactly maxCacheDuration old is still returned; it expires only
                    // once it is strictly older.
                    if (_clock.UtcTimeNow - item.Timestamp <= _maxCacheDuration)
                    {
                        return item.Item;
                    }

                    _cache.TryRemove(key, out item);
                }

                return null;
            }
            set
            {
                CacheItem<TValue> removedItem;
                foreach (var expiredItemKey in _cache
                    .Where(item => _clock.UtcTimeNow - item.Value.Timestamp > _maxCacheDuration)
                    .Select(item => item.Key))
                {
                    _cache.TryRemove(expiredItemKey, out removedItem);
                }

                // Example: with entryLimit 2 and keys A (older) and B cached, setting C removes A
                // first; setting B again evicts nothing.
                if (_cache.Count >= _entryLimit && !_cache.ContainsKey(key))
                {
                    _cache.TryRemove(_cache
                        .OrderBy(item => item.Value.Timestamp)
                        .First().Key, out removedItem);
                }

                var cacheItem = new CacheItem<TValue>(value, _clock.UtcTimeNow);

                // Overwriting an existing key resets its timestamp, so updated entries count as
                // newest.
                _cache.AddOrUpdate(key, cacheItem, (_, __) => cacheItem);
            }
        }

        public void Clear()
        {
            _cache.Clear();
        }

        public void RemoveItem(TKey key)
        {
            _cache.TryRemove(key, out var removedItem);
        }

        private class CacheItem<T>
        {
            public CacheItem(T item, DateTime timestamp)
            {
                Item = item;
                Timestamp = timestamp;
            }

            public T Item { get; private set; }

            public DateTime Timestamp { get; private set; }
        }
    }
}
