/*
 * Contract for a keyed cache with typed reads, writes and removals, each offered in a synchronous
 * and a Task-returning form.
 */
using System.Threading.Tasks;

namespace Domino.Cache
{
    public interface ICacheProvider
    {
        void SetCache<T>(string key, T value);

        T GetFromCache<T>(string key);

        void ClearCache(string key);

        Task<T> GetFromCacheAsync<T>(string key);

        Task AddOrUpdateCacheAsync<T>(string key, T value);

        Task RemoveAsync(string key);
    }
}
