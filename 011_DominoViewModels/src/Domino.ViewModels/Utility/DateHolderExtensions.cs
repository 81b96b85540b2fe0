/*
 * Extends a query predicate over date-holding items with a date-range test on their Date member.
 */
using Domino.ViewModels.Contracts;
using System;
using System.Linq.Expressions;

namespace Domino.ViewModels.Utility
{
    public static class DateHolderExtensions
    {   
        /// <summary>
        /// Builds a new lambda over a fresh parameter that tests the range first and then invokes
        /// the original predicate with that same parameter. The flags choose inclusive or exclusive
        /// bounds: greaterEqual true with lessEqual false gives startDate &lt;= Date &lt; endDate.
        /// </summary>
        public static Expression<Func<T, bool>> AddDateRangeToPredicate<T>(this Expression<Func<T, bool>> predicate, DateTime startDate, DateTime endDate, bool greaterEqual, bool lessEqual) where T : IDateHolder
        {
            var parameterName = Expression.Parameter(typeof(T), "a");
            var left = Expression.PropertyOrField(parameterName, "Date");
            var startCond = greaterEqual ? Expression.GreaterThanOrEqual(left, Expression.Constant(startDate)) : Expression.GreaterThan(left, Expression.Constant(startDate));
            var endCond = lessEqual ? Expression.LessThanOrEqual(left, Expression.Constant(endDate)) : Expression.LessThan(left, Expression.Constant(endDate));
            var composite0 = Expression.AndAlso(startCond, endCond);
            var composite1 = Expression.AndAlso(composite0, Expression.Invoke(predicate, parameterName));
            return Expression.Lambda<Func<T, bool>>(composite1, parameterName);
        }
    }
}
