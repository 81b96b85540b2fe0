using Microsoft.Extensions.Caching.Memory;

namespace Domino.Cache
{
    /// <summary>
    /// کش ایستا برای جاهایی که به Container دسترسی ندارند (مانند HtmlHelper ها و فیلترهای AntiForgery)
    /// </summary>
    public static class StaticCacheProvider
    {
        private static readonly IMemoryCache Cache = new MemoryCache(new MemoryCacheOptions());

        public static void AddToCache(string key, string value)
        {
            Cache.Set(key, value);
        }

        public static string GetFromCache(string key)
        {
            return Cache.TryGetValue(key, out string value) ? value : null;
        }
    }
}
