using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Domino.FileStorage.Storage
{
    /// <summary>
    /// خواندن سوابقی که ماه به ماه (subName = ماه شمسی، ToPersianYearAndMonthString) نوشته شده اند، در یک بازه تاریخ
    /// </summary>
    public interface IMonthlyFileStorage
    {
        IEnumerable<T> Find<T>(string fileName, DateTime startDate, DateTime endDate, Expression<Func<T, bool>> predicate);
    }
}
