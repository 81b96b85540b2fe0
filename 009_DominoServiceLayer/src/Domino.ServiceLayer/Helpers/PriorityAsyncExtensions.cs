using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Contracts;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// خواندن ناهمگام اولویت ها از پایگاه داده (همتای GetLastPriority در Domino.Utility.Extensions.PriorityExtension)
    /// </summary>
    public static class PriorityAsyncExtensions
    {
        /// <summary>
        /// بزرگ ترین اولویت مجموعه؛ برای مجموعه خالی صفر
        /// </summary>
        public static async Task<int> GetLastPriorityAsync<T>(this IQueryable<T> collection) where T : class, IPriorityHolder
        {
            var lastRecord = await collection.OrderByDescending(a => a.Priority).FirstOrDefaultAsync();
            return lastRecord?.Priority ?? 0;
        }
    }
}
