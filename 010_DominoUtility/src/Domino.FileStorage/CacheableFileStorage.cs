/*
 * Caches a LiteDB file's whole collection of T in memory, keyed by path and type, and reuses it
 * only while LiteDbFile.GetVersion still reports the version it was loaded at.
 */
using System.Collections.Generic;
using Domino.FileStorage.Storage;
using Microsoft.Extensions.Caching.Memory;

namespace Domino.FileStorage
{
    public class CacheableFileStorage : ICacheableFileStorage
    {
        private readonly IMemoryCache _memoryCache;

        public CacheableFileStorage(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public IEnumerable<T> FindAll<T>(string fileName, string subName)
        {
            var path = LiteDbFile.GetPath(fileName, subName);
            // The type's full name keeps different element types read from the same file apart.
            var key = $"{nameof(CacheableFileStorage)}:{path}:{typeof(T).FullName}";
            var version = LiteDbFile.GetVersion(path);

            // An in-app write or a newer file write time changes the version and forces a reload;
            // a missing file yields an empty list that is cached as well.
            if (_memoryCache.TryGetValue(key, out CachedItems<T> cached) && cached.Version == version)
            {
                return cached.Items;
            }

            var items = LiteDbFile.Read(path, db => LiteDbFile.FindAll<T>(db, item => true), new List<T>());
            _memoryCache.Set(key, new CachedItems<T> { Version = version, Items = items });
            return items;
        }

        private class CachedItems<T>
        {
            public string Version { get; set; }
            public List<T> Items { get; set; }
        }
    }
}
