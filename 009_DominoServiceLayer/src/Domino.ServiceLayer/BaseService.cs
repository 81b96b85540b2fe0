/*
 * Holds priority logic that does not depend on storage. Each method takes an IQueryable of
 * priority holders and uses the Domino.Utility extension methods to test, select and renumber
 * records. It returns the renumbered records without saving them, and the Mongo-backed subclass
 * writes each returned record's Priority back.
 */
using Domino.CommonResource.Contracts;
using Domino.Utility.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Domino.ServiceLayer
{
    public abstract class BaseService
    {
        protected BaseService()
        {

        }

        /// <summary>
        /// Returns an empty list unless targetPriority is reported as repeated. Otherwise it
        /// materialises the records chosen by GetRecordsWithLowerOrEqualPriority so that
        /// DecreasePriority renumbers them in memory.
        /// </summary>
        protected IEnumerable<T> DecreasePriorityIfFoundRepetitive<T>(
            IQueryable<T> collection,
            int targetPriority) where T : class, IPriorityHolder
        {

            if (!collection.IsPriorityRepetitive(targetPriority))
            {
                return new List<T>();
            }

            return collection.GetRecordsWithLowerOrEqualPriority(targetPriority).ToList().DecreasePriority(targetPriority).ToList();
        }

        protected IEnumerable<T> IncreasePriorityAfterDelete<T>(
            IQueryable<T> collection,
            int targetPriority) where T : class,IPriorityHolder
        {
          
            // An empty list rather than null comes back when no record qualifies, so callers can
            // always iterate and map the result.
            if (!collection.IsLowerPriorityExist(targetPriority))
            {
                return new List<T>();
            }

            return collection.GetRecordsWithLowerPriority(targetPriority).ToList().IncreasePriority(targetPriority).ToList();
        }

        protected IEnumerable<T> ChangePriority<T>(
             IQueryable<T> collection,
             int oldPriority,
             int newPriority) where T : class, IPriorityHolder
        {
            // from is the destination and to is the origin; the record sitting at oldPriority
            // falls outside both ranges below.
            int from = newPriority;
            int to = oldPriority;

            List<T> data = new List<T>();

            if (to == from)
            {
                return data;
            }

            if (to > from)
            {
                // Example: old 5 and new 2 select priorities 2, 3 and 4, which are passed to
                // DecreasePriority with 2.
                data = collection.Where(x => x.Priority >= from && x.Priority < to).ToList();
                data = data.DecreasePriority(from).ToList();
            }
            else if (to < from)
            {
                // Example: old 2 and new 5 select priorities 3, 4 and 5, which are passed to
                // IncreasePriority with 2.
                data = collection.Where(x => x.Priority > to && x.Priority <= from).ToList();
                data = data.IncreasePriority(to).ToList();
            }

            return data;
        }

        /// <summary>
        /// Both helpers delegate directly to the extension methods of the same name;
        /// GetLastPriority is virtual, so a subclass can replace it.
        /// </summary>
        protected int GetPriority<T>(IQueryable<T> collection, int id) where T : class, IPriorityHolder, IIntegralIdHolder
        {
            return collection.GetPriority(id);
        }

        protected virtual int GetLastPriority<T>(IQueryable<T> collection) where T : class, IPriorityHolder
        {
            return collection.GetLastPriority();
        }
    }
}
