using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// بررسی و خواندن مجموعه ها در سرویس ها
    /// </summary>
    public static class CollectionHelpers
    {
        /// <summary>
        /// مجموعه تهی نیست و دست کم یک عضو دارد
        /// </summary>
        public static bool HasItems<T>(IEnumerable<T> collection)
        {
            return collection != null && collection.Any();
        }

        /// <summary>
        /// نخستین عضو مجموعه؛ برای مجموعه تهی یا خالی مقدار پیش فرض
        /// </summary>
        public static T GetFirstItem<T>(IEnumerable<T> collection)
        {
            return collection == null ? default(T) : collection.FirstOrDefault();
        }
    }
}
