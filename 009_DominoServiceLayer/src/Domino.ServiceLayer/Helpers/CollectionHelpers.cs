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
        public static bool HasItems<T>(this IEnumerable<T> collection)
        {
            return collection != null && collection.Any();
        }

        /// <summary>
        /// مجموعه تهی نیست و دست کم یک عضو دارد (همان HasItems)
        /// </summary>
        public static bool IsAny<T>(this IEnumerable<T> collection)
        {
            return HasItems(collection);
        }

        /// <summary>
        /// مجموعه تهی یا خالی است
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            return !HasItems(collection);
        }

        /// <summary>
        /// نخستین عضو مجموعه؛ برای مجموعه تهی یا خالی مقدار پیش فرض
        /// </summary>
        public static T GetFirstItem<T>(this IEnumerable<T> collection)
        {
            return collection == null ? default(T) : collection.FirstOrDefault();
        }
    }
}
