/*
 * Wraps an IMemoryCache behind ICacheProvider; the async members call the synchronous set, get and
 * remove and return already completed tasks.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace Domino.Cache
{
    /// <summary>
    /// کش برنامه روی IMemoryCache (که در DependencyDelegate به صورت Singleton ثبت می شود)
    /// </summary>
    public class CacheProvider : ICacheProvider
    {
        #region Keys

        public const string Graph = "graph-storage";
        /// <summary>
        /// Composite format key, e.g. formatting it with 5 gives "graph-5".
        /// </summary>
        public const string Period = "graph-{0}";

        #endregion

        private readonly IMemoryCache _memoryCache;

        public CacheProvider(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public void SetCache<T>(string key, T value)
        {
            // No expiration options are passed, so an entry stays until it is removed or the
            // memory cache itself drops it.
            _memoryCache.Set(key, value);
        }

        public T GetFromCache<T>(string key)
        {
            // A missing key and a stored value that is not a T both give default(T), e.g. null for
            // a reference type, so callers cannot tell them apart.
            return _memoryCache.TryGetValue(key, out var value) && value is T cached ? cached : default(T);
        }

        public void ClearCache(string key)
        {
            _memoryCache.Remove(key);
        }

        public Task<T> GetFromCacheAsync<T>(string key)
        {
            // Task.FromResult wraps the synchronous lookup; nothing is awaited.
            return Task.FromResult(GetFromCache<T>(key));
        }

        public Task AddOrUpdateCacheAsync<T>(string key, T value)
        {
            SetCache(key, value);
            return Task.CompletedTask;
        }

        public Task RemoveAsync(string key)
        {
            ClearCache(key);
            return Task.CompletedTask;
        }
    }
}
