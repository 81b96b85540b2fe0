/*
 * Declares the data-access surface over an Entity Framework context: typed entity sets, change
 * marking and range add or delete, stored-procedure and raw SQL calls that map one to three result
 * sets to typed lists, set-based delete and update driven by expression predicates, and commit
 * methods in plain, async and bulk forms. As an IDisposable, an instance can be scoped in a using
 * block.
 */
using Domino.DomainClasses;
using Domino.Utility;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domino.DataLayer.Contracts
{
    public interface IUnitOfWork : IDisposable
    {
        void LogScheme();

        #region [ ActiveContext ]
        IDbSet<TEntity> Set<TEntity>() where TEntity : class;
        #endregion

        #region [ Query ]
        string GetEntityName<TEntity>(int id) where TEntity : class;
        void MarkAsChanged<TEntity>(TEntity entity) where TEntity : class;
        void UpdateSingleProperty<TEntity>(TEntity entity, string property) where TEntity : class;
        IEnumerable<TEntity> AddThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class;
        void DeleteThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class;
        #endregion

        #region [ SQL Query ]
        void CallProcedure(string procedureName, IProcedureInputConvertible input);
        /// <summary>
        /// The two- and three-type overloads return one list per type argument in a Tuple, Item1
        /// for T, Item2 for TM, Item3 for TN; resetResultSet is false unless a caller passes true.
        /// </summary>
        IList<T> CallProcedure<T>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false);
        Tuple<List<T>, List<TM>> CallProcedure<T, TM>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false);
        Tuple<List<T>, List<TM>, List<TN>> CallProcedure<T, TM, TN>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false);
        Task CallProcedureAsync(string procedureName, IProcedureInputConvertible input);
        Task CallProcedureAsync2(string procedureName, IProcedureInputConvertible input);
        Task<IList<T>> CallProcedureAsync<T>(string procedureName, IProcedureInputConvertible input);
        /// <summary>
        /// Unlike CallProcedure, these raw SQL helpers take a loose params object[] for parameters,
        /// while GetValue takes DbParameter values and returns a single T.
        /// </summary>
        void CallVoidProcedure(string sqlQuery, params object[] parameters);
        IList<T> GetRows<T>(string sql, params object[] parameters);
        Task<IList<T>> GetRowsAsync<T>(string sql, params object[] parameters);
        Tuple<List<T>, List<TM>> GetDoubleRowSet<T, TM>(string spName, params object[] parameters);
        Tuple<List<T>, List<TM>, List<TN>> GetTripleRowSet<T, TM, TN>(string spName, params object[] parameters);
        T GetValue<T>(string sql, params DbParameter[] parameters);

        void InsertRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class;
        void DeleteRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class;

        /// <summary>
        /// Predicates are expression trees, not delegates, so an implementation can translate them
        /// rather than run them in memory; for updates, the second expression maps each matching
        /// row to its new values.
        /// </summary>
        void DeleteFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate)
            where TEntity : class;

        void UpdateFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate,
            System.Linq.Expressions.Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class;

        Task UpdateFromQueryAsync<TEntity>(Expression<Func<TEntity, bool>> predicate,
            System.Linq.Expressions.Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class;

        void ForceDatabaseInitialize();
        #endregion

        #region [ Commit ]
        /// <summary>
        /// Commit and CommitAsync return an int, while the bulk forms return nothing and take a
        /// batchSize that is 0 unless a caller passes another value.
        /// </summary>
        int Commit();
        Task<int> CommitAsync();
        void BulkCommit(int batchSize = 0);
        Task BulkCommitAsync(int batchSize = 0);
        #endregion
    }
}
