/*
 * Wraps a MongoDB client and a default database, both named through DataBaseInfo, and hands out
 * typed collections from that default database, from any named database, or from a per-period
 * database. Collections can be dropped from the default or a period database the same way.
 */
using System.Data.Entity;
using MongoDB.Bson;
using MongoDB.Driver;
using Domino.CommonResource.Constants;
using Domino.DataLayer.Contracts;

namespace Domino.DataLayer.Context
{
    public class NoSqlContext : INoSqlContext
    {
        #region [ Private Properties ]

        /// <summary>
        /// Field initializers run before the constructor body, so both names are already read from
        /// DataBaseInfo when the client is built below.
        /// </summary>
        private readonly string _dbAddress =
            DataBaseInfo.GetDomainNoSqlDataBase();

        private readonly string _serverAddress =
            DataBaseInfo.GetNoSqlConnectionString();

        private IMongoDatabase _mongoDb;
        private MongoClient _mongoClient;
        #endregion

        #region [ Public Constructors ]
        public NoSqlContext()
        {
            _mongoClient = new MongoClient(_serverAddress);
            _mongoDb = _mongoClient.GetDatabase(_dbAddress);
            OnModelCreating();
        }
        #endregion

        #region [ Public Methods ]
        public void OnModelCreating()
        {
        }

        public IMongoCollection<T> Set<T>(string collectionName) where T : class
        {
            return _mongoDb.GetCollection<T>(collectionName);
        }

        public IMongoCollection<T> Set<T>(string collectionName, string databaseName) where T : class
        {
            return _mongoClient.GetDatabase(databaseName).GetCollection<T>(collectionName);
        }

        public IMongoCollection<T> Set<T>(string collectionName, int periodId) where T : class
        {
            // Each period has its own database: with a default database name D and periodId 12,
            // the collection comes from database D-12.
            return _mongoClient.GetDatabase($"{_dbAddress}-{periodId}").GetCollection<T>(collectionName);
        }

        public void DropCollection(string collectionName)
        {
            _mongoDb.DropCollection(collectionName);
        }

        public void DropCollection(string collectionName, int periodId)
        {
            _mongoClient.GetDatabase($"{_dbAddress}-{periodId}").DropCollection(collectionName);
        }

        #endregion

        #region [ Dispose ]
        public void Dispose()
        {
            // Dispose only clears the references, so any later Set or DropCollection call
            // dereferences null and throws NullReferenceException.
            _mongoClient = null;
            _mongoDb = null;
        }
        #endregion
    }
}
