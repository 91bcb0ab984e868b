// Replaces MonkeyCache (IBarrel and its barrel): a JSON key/value store, in memory, or in one file per
// key under a folder when created with one.
using System;
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null);
        T Get<T>(string key, JsonSerializerSettings jsonSettings = null);
        void Empty(params string[] key);
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        private readonly ConcurrentDictionary<string, string> _entries = new ConcurrentDictionary<string, string>();
        private readonly string _folder;

        public Barrel(string folder = null)
        {
            _folder = folder;
            if (_folder != null)
                Directory.CreateDirectory(_folder);
        }

        public static IBarrel Create(string cacheDirectory) => new Barrel(cacheDirectory);

        /// <summary>
        /// Here expireIn and eTag are ignored, so no entry ever expires. MonkeyCache keeps both
        /// with the entry for its expiry and ETag lookups.
        /// </summary>
        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null)
        {
            var json = JsonConvert.SerializeObject(data, jsonSerializationSettings);
            _entries[key] = json;
            if (_folder != null)
                File.WriteAllText(PathOf(key), json);
        }

        /// <summary>The stored value, or the type's default when the key holds nothing.</summary>
        public T Get<T>(string key, JsonSerializerSettings jsonSettings = null)
        {
            if (!_entries.TryGetValue(key, out var json) && _folder != null && File.Exists(PathOf(key)))
                json = _entries[key] = File.ReadAllText(PathOf(key));
            return json == null ? default : JsonConvert.DeserializeObject<T>(json, jsonSettings);
        }

        public void Empty(params string[] key)
        {
            foreach (var k in key)
            {
                _entries.TryRemove(k, out _);
                if (_folder != null && File.Exists(PathOf(k)))
                    File.Delete(PathOf(k));
            }
        }

        private string PathOf(string key) => Path.Combine(_folder, Uri.EscapeDataString(key) + ".json");
    }
}
