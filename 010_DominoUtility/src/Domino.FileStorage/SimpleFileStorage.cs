/*
 * Stores and queries objects in LiteDB files addressed by fileName and an optional subName. Each
 * call resolves the path with LiteDbFile.GetPath and opens the file through LiteDbFile.Read or
 * Write for that one operation only. Typed objects go into a collection named for T by
 * LiteDbFile.CollectionName, while string pairs go into a separate KeyValues collection keyed by
 * _id. Every predicate-based method compiles the expression to a delegate rather than passing it
 * to LiteDB as a query. Find, the ordered Find and Any therefore build on the full FindAll result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Domino.FileStorage.Storage;
using LiteDB;

namespace Domino.FileStorage
{
    public class SimpleFileStorage : ISimpleFileStorage
    {
        private const string KeyValues = "KeyValues";
        private const string ValueField = "Value";

        public T AddOrUpdate<T>(string fileName, T item, string subName = "")
        {
            LiteDbFile.Write(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection<T>(LiteDbFile.CollectionName<T>()).Upsert(item));
            return item;
        }

        public void AddOrUpdate(string fileName, string key, string value, string subName)
        {
            LiteDbFile.Write(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection(KeyValues).Upsert(new BsonDocument { ["_id"] = key, [ValueField] = value }));
        }

        public void StoreData<T>(string fileName, IEnumerable<T> items, string subName = "")
        {
            LiteDbFile.Write(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection<T>(LiteDbFile.CollectionName<T>()).InsertBulk(items));
        }

        public T Find<T>(string fileName, int id, string subName = "")
        {
            return LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection<T>(LiteDbFile.CollectionName<T>()).FindById(id), default(T));
        }

        public T Find<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "")
        {
            return FindAll(fileName, predicate, subName).FirstOrDefault();
        }

        public T Find<T>(string fileName, Expression<Func<T, bool>> predicate, Expression<Func<T, object>> orderBy, bool isAscending, string subName = "")
        {
            var items = FindAll(fileName, predicate, subName);
            var key = orderBy.Compile();
            // Ordering runs over the whole matched set after filtering, and the first element is
            // taken. With no match the result is default(T).
            return (isAscending ? items.OrderBy(key) : items.OrderByDescending(key)).FirstOrDefault();
        }

        public string Find(string fileName, string key, string subName)
        {
            return LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection(KeyValues).FindById(key)?[ValueField].AsString, null);
        }

        public IEnumerable<T> FindAll<T>(string fileName, string subName)
        {
            return FindAll<T>(fileName, item => true, subName);
        }

        public IEnumerable<T> FindAll<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "")
        {
            var match = predicate.Compile();
            return LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName), db => LiteDbFile.FindAll(db, match), new List<T>());
        }

        public bool Any<T>(string fileName, string subName = "")
        {
            return LiteDbFile.Read(LiteDbFile.GetPath(fileName, subName),
                db => db.GetCollection<T>(LiteDbFile.CollectionName<T>()).Count() > 0, false);
        }

        public bool Any<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "")
        {
            return FindAll(fileName, predicate, subName).Any();
        }

        public void Delete<T>(string fileName, Expression<Func<T, bool>> predicate, string subName = "")
        {
            var path = LiteDbFile.GetPath(fileName, subName);
            // Returns before opening anything when the file does not exist, so deleting from a
            // missing file does nothing.
            if (!IsDbCreated(fileName, subName)) return;

            var match = predicate.Compile();
            LiteDbFile.Write(path, db =>
            {
                var collection = db.GetCollection(LiteDbFile.CollectionName<T>());
                // Each raw document is mapped back to T with the database mapper so the compiled
                // predicate can test it. The ids are gathered into a list first, so the collection
                // is not changed while FindAll is still enumerating it.
                var ids = collection.FindAll().Where(doc => match(db.Mapper.ToObject<T>(doc))).Select(doc => doc["_id"]).ToList();
                foreach (var id in ids)
                {
                    collection.Delete(id);
                }
                return ids.Count;
            });
        }

        public bool IsDbCreated(string fileName, string subName = "")
        {
            return System.IO.File.Exists(LiteDbFile.GetPath(fileName, subName));
        }

        public void DeleteDb(string fileName, string subName = "")
        {
            LiteDbFile.Delete(LiteDbFile.GetPath(fileName, subName));
        }
    }
}
