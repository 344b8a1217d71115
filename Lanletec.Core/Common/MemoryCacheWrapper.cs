using System.Collections.Specialized;
using System.Runtime.Caching;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// A typed view of a MemoryCache. Keys of any type are told apart by their text form, and a
    /// null value is kept as a real entry, so a cached "not found" is not looked up again.
    /// </summary>
    public class MemoryCacheWrapper<TKey, TValue>
    {
        private readonly MemoryCache _cache;

        public MemoryCacheWrapper(string name)
            : this(name, null)
        {
        }

        public MemoryCacheWrapper(string name, NameValueCollection config)
        {
            _cache = new MemoryCache(name, config);
            CacheItemPolicy = new CacheItemPolicy();
        }

        /// <summary>
        /// The policy of entries added without one of their own.
        /// </summary>
        public CacheItemPolicy CacheItemPolicy { get; set; }

        public long Count
        {
            get { return _cache.GetCount(); }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            var entry = _cache.Get(ToKey(key)) as Entry;
            value = entry != null ? entry.Value : default(TValue);
            return entry != null;
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            AddOrUpdate(key, value, CacheItemPolicy);
        }

        public void AddOrUpdate(TKey key, TValue value, CacheItemPolicy policy)
        {
            _cache.Set(ToKey(key), new Entry(value), policy);
        }

        public void Remove(TKey key)
        {
            _cache.Remove(ToKey(key));
        }

        private static string ToKey(TKey key)
        {
            return key.ToString();
        }

        private class Entry
        {
            public Entry(TValue value)
            {
                Value = value;
            }

            public TValue Value { get; private set; }
        }
    }
}
