/*
 * Non-extension wrappers over CollectionHelpers.HasItems: both methods return true only for a
 * non-null sequence with at least one element, and false for null.
 */
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// بررسی لیست ها (همان قاعده CollectionHelpers)
    /// </summary>
    public static class ListHelper
    {
        public static bool HasItems<T>(IEnumerable<T> list)
        {
            return CollectionHelpers.HasItems(list);
        }

        public static bool IsNotNullOrEmpty<T>(IEnumerable<T> list)
        {
            return CollectionHelpers.HasItems(list);
        }
    }
}
