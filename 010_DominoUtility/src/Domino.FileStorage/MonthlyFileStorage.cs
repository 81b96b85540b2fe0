/*
 * Reads records of type T that were written one file per Persian calendar month. For each month
 * from the one holding startDate through the one holding endDate, it opens the file named by
 * fileName and that month's year-month text. It keeps items whose Date member falls inside the
 * range and that match the predicate, and appends them to the result in month order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;

namespace Domino.FileStorage
{
    /// <summary>
    /// هر ماه شمسی یک پرونده (subName = ToPersianYearAndMonthString)؛ سوابق با ویژگی Date در بازه خوانده می شوند
    /// </summary>
    public class MonthlyFileStorage : IMonthlyFileStorage
    {
        private static readonly PersianCalendar Calendar = new PersianCalendar();

        public IEnumerable<T> Find<T>(string fileName, DateTime startDate, DateTime endDate, Expression<Func<T, bool>> predicate)
        {
            var parameter = Expression.Parameter(typeof(T), "a");
            // Builds a getter for a member named Date through an expression tree, so T must have a
            // DateTime property or field called Date. Otherwise PropertyOrField or Lambda throws
            // before any file is read.
            var dateOf = Expression.Lambda<Func<T, DateTime>>(Expression.PropertyOrField(parameter, "Date"), parameter).Compile();
            var match = predicate.Compile();

            var result = new List<T>();
            // Starts from day 1 of startDate's Persian month, so a range beginning on 1402/01/20
            // still reads the 1402-01 file. The month <= endDate test then also includes endDate's
            // own month.
            var month = Calendar.ToDateTime(Calendar.GetYear(startDate), Calendar.GetMonth(startDate), 1, 0, 0, 0, 0);
            while (month <= endDate)
            {
                var path = LiteDbFile.GetPath(fileName, month.ToPersianYearAndMonthString());
                result.AddRange(LiteDbFile.Read(path,
                    db => LiteDbFile.FindAll<T>(db, item => dateOf(item) >= startDate && dateOf(item) <= endDate && match(item)),
                    new List<T>()));
                month = Calendar.AddMonths(month, 1);
            }

            return result;
        }
    }
}
