using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Domino.Utility.Extensions
{
    public static class PriorityExtension
    {
        public static int GetPriority<T>(this IQueryable<T> collection, int id) where T : class, IPriorityHolder, IIntegralIdHolder
        {
            // Returns 0 when no row has this id, so a missing row reads the same as a row holding
            // priority 0.
            var priorityResult = collection.FirstOrDefault(a => a.Id == id)?.Priority;
            return priorityResult != null ? priorityResult.Value : 0;
        }

        public static int GetLastPriority<T>(this IQueryable<T> collection) where T : class, IPriorityHolder
        {
            // The highest number is the last priority; an empty collection gives 0.
            var priorityResult = collection.OrderByDescending(a => a.Priority).FirstOrDefault()?.Priority;
            return priorityResult != null ? priorityResult.Value : 0;
        }

        public static int GetLastPriority<T>(this IEnumerable<T> collection) where T : class, IPriorityHolder
        {
            var priorityResult = collection.OrderByDescending(a => a.Priority).FirstOrDefault()?.Priority;
            return priorityResult != null ? priorityResult.Value : 0;
        }

        /// <summary>
        /// برای اضافه یا کم کردن اولویت یک فیلد که از رابط پیش فرد این قابلیت را دارا هست
        /// </summary>
        /// <typeparam name="T">نوع فیلد مورد مظر باید از رابط پیش فرض مخصوص تغییر اولویت مشتق شده باشد</typeparam>
        /// <param name="target">ردیف جدول مورد نظر که قصد تغییر اولویت آن را دارید</param>
        /// <param name="collection">لیست دفتر کل که شامل ردیف مورد نظر هم هست</param>     
        public static List<T> IncreaseOrDecreasePriority<T>(this T target, ChangePriorityDirection direction,
                                                             IQueryable<T> collection) where T : class, IPriorityHolder
        {
            var result = new List<T>();
            var targetPriority = target.Priority;
            var newPriority = direction == ChangePriorityDirection.Increase
                                           ? target.Priority + 1
                                           : target.Priority - 1;
            // The neighbour is looked up before the target's priority changes; afterwards an
            // in-memory source would return the target itself.
            var nextItem = collection.FirstOrDefault(a => a.Priority == newPriority);
            target.Priority = newPriority;
            result.Add(target);
            if (nextItem != null)
            {
                nextItem.Priority = targetPriority;
                result.Add(nextItem);
            }

            return result;
        }

        /// <summary>
        /// برای کم کردن اولویت سری ردیف و داده ها که از رابط پیش فرض این قابلیت را دارا هست
        /// مثلا اگر داده هایی با اولویت 3 تا 10 رو داشته باشیم و بخوایم واردشون کنیم ، داده های که با این داده ها تداخل ایجاد میکنند رو یک واحد کم میکنه است
        /// </summary>
        /// <typeparam name="T">نوع داده که باید به صورت پیش فرض از رابط تغییر اولویت اعمال شده باشد</typeparam>
        /// <param name="collection">داده هایی که قرار است واردشان کنیم</param>
        /// <param name="startFromPriority">هدر جدول یا همان اولین داده</param>
        public static IEnumerable<T> DecreasePriority<T>(this IEnumerable<T> collection, int startFromPriority) where T : class, IPriorityHolder
        {
            // ToList fixes the order before renumbering; a deferred OrderBy would re-sort by the
            // new values each time the result is enumerated.
            collection = collection.OrderBy(a => a.Priority).ToList();
            foreach (var record in collection)
            {
                // Pre-increment: the first row gets startFromPriority + 1, e.g. start 2 and rows
                // 5,3,9 become 3→3, 5→4, 9→5.
                record.Priority = ++startFromPriority;
            }

            return collection;
        }
      
        /// <summary>
        /// برای اضافه کردن اولویت  سری ردیف و داده ها که از رابط پیش فرض این قابلیت را دارا هست
        /// </summary>
        /// <typeparam name="T">نوع داده که باید به صورت پیش فرض از رابط تغییر اولویت اعمال شده باشد</typeparam>
        /// <param name="collection">داده هایی که قرار است واردشان کنیم</param>
        /// <param name="startFromPriority">هدر جدول یا همان اولین داده</param>
        public static IEnumerable<T> IncreasePriority<T>(this IEnumerable<T> collection, int startFromPriority) where T : class, IPriorityHolder
        {
            collection = collection.OrderBy(a => a.Priority).ToList();
            foreach (var record in collection)
            {
                // Post-increment: the first row gets startFromPriority itself, e.g. start 2 and
                // rows 5,3,9 become 3→2, 5→3, 9→4.
                record.Priority = startFromPriority++;
            }

            return collection;
        }

        public static bool IsPriorityRepetitive<T>(this IQueryable<T> collection, int priority) where T :
                                                    class, IPriorityHolder
        {
            return collection.Any(a => a.Priority == priority);
        }

        public static bool IsPriorityRepetitive<T>(this IEnumerable<T> collection, int priority) where T :
                                                   class, IPriorityHolder
        {
            return collection.Any(a => a.Priority == priority);
        }

        public static bool IsPriorityRepetitive<T>(this IQueryable<T> collection, int priority, int id) where T :
                                                class, IPriorityHolder, IIntegralIdHolder
        {
            // The row with this id is excluded, so editing a row doesn't clash with its own
            // priority.
            return collection.Any(a => a.Priority == priority && a.Id != id);
        }

        public static bool IsRepeatedPriorityExist<T>(this IQueryable<T> collection) where T : class, IPriorityHolder
        {
            var priorities = collection.GroupBy(a => a.Priority);
            // True when any priority number is shared by two or more rows.
            return priorities.Any(a => a.Count() > 1);
        }

        public static bool IsLowerPriorityExist<T>(this IQueryable<T> collection, int priority) where T : class, IPriorityHolder
        {
            // A lower priority is a larger number throughout this class.
            return collection.Any(a => a.Priority > priority);
        }

        public static bool IsLowerPriorityExist<T>(this IEnumerable<T> collection, int priority) where T : class, IPriorityHolder
        {
            return collection.Any(a => a.Priority > priority);
        }

        public static IQueryable<T> GetRecordsWithLowerOrEqualPriority<T>(this IQueryable<T> collection, int priorityFrom) where T : class, IPriorityHolder
        {
            // Includes priorityFrom itself, unlike GetRecordsWithLowerPriority.
            return collection.Where(a => a.Priority >= priorityFrom);
        }

        public static IEnumerable<T> GetRecordsWithLowerOrEqualPriority<T>(this IEnumerable<T> collection, int priorityFrom) where T : class, IPriorityHolder
        {
            return collection.Where(a => a.Priority >= priorityFrom);
        }

        public static IQueryable<T> GetRecordsWithLowerPriority<T>(this IQueryable<T> collection, int priorityFrom) where T : class, IPriorityHolder
        {
            return collection.Where(a => a.Priority > priorityFrom);
        }

        public static IEnumerable<T> GetRecordsWithLowerPriority<T>(this IEnumerable<T> collection, int priorityFrom) where T : class, IPriorityHolder
        {
            return collection.Where(a => a.Priority > priorityFrom);
        }
    }
}
