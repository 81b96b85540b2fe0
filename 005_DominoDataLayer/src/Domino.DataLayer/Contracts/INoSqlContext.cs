/*
 * Contract for handing out typed MongoDB collections by name from a default, named or per-period
 * database and for dropping them; as an IDisposable, an instance can be scoped in a using block.
 */
using MongoDB.Driver;
using System;

namespace Domino.DataLayer.Contracts
{
    public interface INoSqlContext : IDisposable
    {
        IMongoCollection<T> Set<T>(string collectionName) where T : class;
        IMongoCollection<T> Set<T>(string collectionName, string databaseName) where T : class;
        IMongoCollection<T> Set<T>(string collectionName, int periodId) where T : class;
        void DropCollection(string collectionName);
        void DropCollection(string collectionName, int periodId);
    }
}
