using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Domino.FileStorage.Storage
{
    /// <summary>
    /// نگهداری اشیا در پرونده های LiteDB زیر ~/Files :
    /// هر fileName یک پوشه است و هر subName یک پرونده در آن (subName خالی: پرونده ای هم نام پوشه)؛
    /// اشیای هر نوع در مجموعه ای به نام همان نوع نگهداری می شوند.
    /// </summary>
    public interface ISimpleFileStorage
    {
        T AddOrUpdate<T>(string fileName, T item, string subName = "");

        void AddOrUpdate(string fileName, string key, string value, string subName);

        void StoreData<T>(string fileName, IEnumerable<T> items, string subName = "");

        T Find<T>(string fileName, int id, string subName = "");

        T Find<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "");

        T Find<T>(string fileName, Expression<Func<T, bool>> predicate, Expression<Func<T, object>> orderBy, bool isAscending, string subName = "");

        string Find(string fileName, string key, string subName);

        IEnumerable<T> FindAll<T>(string fileName, string subName);

        IEnumerable<T> FindAll<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "");

        bool Any<T>(string fileName, string subName = "");

        bool Any<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "");

        void Delete<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "");

        bool IsDbCreated(string fileName, string subName = "");

        void DeleteDb(string fileName, string subName = "");
    }
}
