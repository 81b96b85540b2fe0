// Test double: IUnitOfWork (005) in memory, standing in for DominoDbContext over SQL Server (DESIGN.md "Tests").
// Sets live per entity type; stored procedures / raw SQL answer with the result sets a test registers by name
// (OnProcedure) and every call is recorded (Calls); Commit counts and gives new entities their ids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Domino.CommonResource.Contracts;
using Domino.DataLayer.Contracts;

namespace Domino.Tests.Doubles
{
    public class InMemoryUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// One set per entity type, created on first request by Set&lt;TEntity&gt;; Commit and
        /// AddRelatedRows walk every set held here, so a type appears only after something has
        /// asked for its set.
        /// </summary>
        private readonly Dictionary<Type, object> _sets = new Dictionary<Type, object>();
        /// <summary>
        /// Handlers are keyed by procedure name or by the exact SQL text; registering the same key
        /// again replaces the earlier handler.
        /// </summary>
        private readonly Dictionary<string, Func<object, IEnumerable[]>> _procedures = new Dictionary<string, Func<object, IEnumerable[]>>();

        /// <summary>Procedure / SQL calls made, in order: name and input (the IProcedureInputConvertible, or the object[] parameters).</summary>
        public List<Tuple<string, object>> Calls { get; } = new List<Tuple<string, object>>();
        /// <summary>
        /// Incremented once per Commit, so CommitAsync, BulkCommit and BulkCommitAsync each add one
        /// as well.
        /// </summary>
        public int Commits { get; private set; }
        public bool Disposed { get; private set; }

        #region [ Test setup ]
        /// <summary>Registers the result sets a procedure (or SQL text) answers with, from its input.</summary>
        public InMemoryUnitOfWork OnProcedure(string name, Func<object, IEnumerable[]> resultSets)
        {
            _procedures[name] = resultSets;
            return this;
        }

        /// <summary>
        /// Shorthand for a handler with a single result set: the rows become set 0, which is the
        /// set CallProcedure&lt;T&gt;, GetRows and GetValue read.
        /// </summary>
        public InMemoryUnitOfWork OnProcedure<T>(string name, Func<object, IEnumerable<T>> rows)
        {
            // The rows delegate is invoked at each call with that call's input, not once at
            // registration.
            return OnProcedure(name, input => new IEnumerable[] { rows(input) });
        }

        /// <summary>
        /// Rows go straight into the set, so they are visible through Local and queries without a
        /// Commit; this relies on Set&lt;T&gt;() returning something castable to DbSet&lt;T&gt;.
        /// </summary>
        public InMemoryUnitOfWork Seed<T>(params T[] entities) where T : class
        {
            ((DbSet<T>)Set<T>()).AddRange(entities);
            return this;
        }

        /// <summary>
        /// A deferred query over Calls, so it also sees calls made after it is obtained and before
        /// it is enumerated.
        /// </summary>
        public IEnumerable<Tuple<string, object>> CallsOf(string name)
        {
            return Calls.Where(c => c.Item1 == name);
        }

        /// <summary>
        /// Every procedure and SQL entry point goes through here. The call is recorded first, even
        /// when no handler is registered. An unknown name, or a handler that returns null, yields
        /// an empty array, so callers get empty lists rather than errors.
        /// </summary>
        private IEnumerable[] Answer(string name, object input)
        {
            Calls.Add(Tuple.Create(name, input));
            Func<object, IEnumerable[]> answer;
            return _procedures.TryGetValue(name, out answer) ? answer(input) ?? new IEnumerable[0] : new IEnumerable[0];
        }

        /// <summary>
        /// Takes the result set at index and casts each row to T. A missing or null set gives an
        /// empty list: with two sets registered, Rows&lt;TN&gt;(sets, 2) is empty. A row of another
        /// type makes Cast throw during ToList.
        /// </summary>
        private static List<T> Rows<T>(IEnumerable[] sets, int index)
        {
            return sets.Length > index && sets[index] != null ? sets[index].Cast<T>().ToList() : new List<T>();
        }
        #endregion

        /// <summary>
        /// Schema logging and database initialization have no in-memory counterpart, so both do
        /// nothing.
        /// </summary>
        public void LogScheme() { }
        public void ForceDatabaseInitialize() { }
        /// <summary>
        /// Only flags disposal for assertions; the sets and recorded calls remain usable
        /// afterwards.
        /// </summary>
        public void Dispose() { Disposed = true; }

        #region [ ActiveContext ]
        public IDbSet<TEntity> Set<TEntity>() where TEntity : class
        {
            object set;
            // Keyed by the closed entity type, so every request for the same type returns the same
            // cached instance.
            if (!_sets.TryGetValue(typeof(TEntity), out set))
                _sets[typeof(TEntity)] = set = new InMemoryDbSet<TEntity>();
            return (InMemoryDbSet<TEntity>)set;
        }
        #endregion

        #region [ Query ]
        public string GetEntityName<TEntity>(int id) where TEntity : class
        {
            // If Find yields null, both casts below give null and the result is an empty string. A
            // name holder is checked before a title holder.
            var entity = Set<TEntity>().Find(id);
            var holder = entity as INameHolder;
            if (holder != null)
                return holder.Name;
            var holder2 = entity as ITitleHolder;
            return holder2 != null ? holder2.Title : string.Empty;
        }

        /// <summary>A detached copy replaces the stored entity with the same key (all its columns are written).</summary>
        public void MarkAsChanged<TEntity>(TEntity entity) where TEntity : class
        {
            var set = Set<TEntity>();
            // The stored row is found by key, not by reference, so a detached copy still matches.
            var stored = set.Local.FirstOrDefault(e => InMemoryDbSet<TEntity>.SameKey(e, entity));
            // The same instance is already stored, so there is nothing to replace.
            if (ReferenceEquals(stored, entity))
                return;
            // Writing into the same slot of Local keeps the row's position. With no key match, the
            // entity is added as a new row.
            if (stored != null)
                set.Local[set.Local.IndexOf(stored)] = entity;
            else
                set.Add(entity);
        }

        /// <summary>Only the named column is written onto the stored entity with the same key.</summary>
        public void UpdateSingleProperty<TEntity>(TEntity entity, string property) where TEntity : class
        {
            var set = Set<TEntity>();
            var stored = set.Local.FirstOrDefault(e => InMemoryDbSet<TEntity>.SameKey(e, entity));
            // With no stored row for the key, the whole entity is added instead of a single
            // column.
            if (stored == null)
            {
                set.Add(entity);
                return;
            }
            // The name must be a public property of TEntity; otherwise GetProperty returns null
            // and the next line throws.
            var prop = typeof(TEntity).GetProperty(property);
            prop.SetValue(stored, prop.GetValue(entity));
        }

        public IEnumerable<TEntity> AddThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            return ((DbSet<TEntity>)Set<TEntity>()).AddRange(entities);
        }

        public void DeleteThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            ((DbSet<TEntity>)Set<TEntity>()).RemoveRange(entities);
        }
        #endregion

        #region [ SQL Query ]
        /// <summary>
        /// Only records the call; a registered handler still runs, but its result sets are
        /// discarded.
        /// </summary>
        public void CallProcedure(string procedureName, IProcedureInputConvertible input) { Answer(procedureName, input); }

        public IList<T> CallProcedure<T>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            return Rows<T>(Answer(procedureName, input), 0);
        }

        /// <summary>
        /// Sets 0 and 1 map to T and TM; any set the handler did not return becomes an empty list.
        /// </summary>
        public Tuple<List<T>, List<TM>> CallProcedure<T, TM>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            var sets = Answer(procedureName, input);
            return Tuple.Create(Rows<T>(sets, 0), Rows<TM>(sets, 1));
        }

        public Tuple<List<T>, List<TM>, List<TN>> CallProcedure<T, TM, TN>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            var sets = Answer(procedureName, input);
            return Tuple.Create(Rows<T>(sets, 0), Rows<TM>(sets, 1), Rows<TN>(sets, 2));
        }

        /// <summary>
        /// The work runs synchronously before a completed task is returned, so exceptions are
        /// thrown at the call rather than through the task.
        /// </summary>
        public Task CallProcedureAsync(string procedureName, IProcedureInputConvertible input) { CallProcedure(procedureName, input); return Task.FromResult(0); }
        public Task CallProcedureAsync2(string procedureName, IProcedureInputConvertible input) { return CallProcedureAsync(procedureName, input); }
        public Task<IList<T>> CallProcedureAsync<T>(string procedureName, IProcedureInputConvertible input) { return Task.FromResult(CallProcedure<T>(procedureName, input)); }
        /// <summary>
        /// The parameter array itself is what Calls records as the input.
        /// </summary>
        public void CallVoidProcedure(string sqlQuery, params object[] parameters) { Answer(sqlQuery, parameters); }
        public IList<T> GetRows<T>(string sql, params object[] parameters) { return Rows<T>(Answer(sql, parameters), 0); }
        public Task<IList<T>> GetRowsAsync<T>(string sql, params object[] parameters) { return Task.FromResult(GetRows<T>(sql, parameters)); }

        public Tuple<List<T>, List<TM>> GetDoubleRowSet<T, TM>(string spName, params object[] parameters)
        {
            var sets = Answer(spName, parameters);
            return Tuple.Create(Rows<T>(sets, 0), Rows<TM>(sets, 1));
        }

        public Tuple<List<T>, List<TM>, List<TN>> GetTripleRowSet<T, TM, TN>(string spName, params object[] parameters)
        {
            var sets = Answer(spName, parameters);
            return Tuple.Create(Rows<T>(sets, 0), Rows<TM>(sets, 1), Rows<TN>(sets, 2));
        }

        public T GetValue<T>(string sql, params DbParameter[] parameters)
        {
            // The first row of set 0, or default(T) when there is none: null for a reference type,
            // 0 for int.
            return Rows<T>(Answer(sql, parameters), 0).FirstOrDefault();
        }

        /// <summary>Bulk insert writes at once: the rows get their ids.</summary>
        public void InsertRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            // Unlike Commit, this passes no timestamp to GiveIds and does not count toward
            // Commits.
            AddThisRange(entities);
            ((IInMemorySet)Set<TEntity>()).GiveIds(null);
        }

        public void DeleteRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            // Each given entity is resolved to the stored instance, by reference or by key, so a
            // detached copy removes the stored row; entities with no match are dropped. ToList
            // materializes the list before anything is removed.
            DeleteThisRange(entities.Select(e => Set<TEntity>().Local.FirstOrDefault(s => ReferenceEquals(s, e) || InMemoryDbSet<TEntity>.SameKey(s, e)))
                .Where(e => e != null).ToList());
        }

        public void DeleteFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            // The compiled predicate runs over Local, and ToList takes a snapshot so removal does
            // not alter the sequence being enumerated.
            DeleteThisRange(Set<TEntity>().Local.Where(predicate.Compile()).ToList());
        }

        /// <summary>Applies the member assignments of <c>e => new TEntity { A = ..., B = ... }</c> to each matching row.</summary>
        public void UpdateFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class
        {
            // The body must be a member-init expression; e => e throws InvalidCastException here.
            // Each binding must be an assignment to a property.
            var init = (MemberInitExpression)updateExpression.Body;
            var assignments = init.Bindings.Cast<MemberAssignment>().Select(b => new
            {
                Property = (System.Reflection.PropertyInfo)b.Member,
                Value = Expression.Lambda<Func<TEntity, object>>(Expression.Convert(b.Expression, typeof(object)), updateExpression.Parameters).Compile()
            }).ToList();
            foreach (var entity in Set<TEntity>().Local.Where(predicate.Compile()).ToList())
            {
                // Every new value is computed from the row before any is written, so A = e.B, B =
                // e.A swaps the two instead of copying one into both.
                var values = assignments.Select(a => a.Value(entity)).ToList();
                for (var i = 0; i < assignments.Count; i++)
                    assignments[i].Property.SetValue(entity, values[i]);
            }
        }

        public Task UpdateFromQueryAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class
        {
            UpdateFromQuery(predicate, updateExpression);
            return Task.FromResult(0);
        }
        #endregion

        #region [ Commit ]
        public int Commit()
        {
            Commits++;
            // A single timestamp is shared by every set in this commit.
            var now = DateTime.Now;
            // The first pass pulls child rows into their own sets so they are included in GiveIds
            // below.
            AddRelatedRows();
            // ToList snapshots the sets before GiveIds runs. The result is the sum of each set's
            // GiveIds return. Every stored set must implement IInMemorySet, or the cast throws.
            var added = _sets.Values.Cast<IInMemorySet>().ToList().Sum(set => set.GiveIds(now));
            // The second pass copies owner ids, now assigned, into child foreign keys that are
            // still at their default.
            AddRelatedRows();
            return added;
        }

        /// <summary>
        /// As EF saves an entity's graph: the rows held in the mapped collections of stored entities (of the same
        /// assembly) join their own sets, their "{Owner}Id" taking the owner's id.
        /// </summary>
        private void AddRelatedRows()
        {
            // A snapshot of every row in every set, because rows added to sets inside the loop
            // would otherwise change the sequence being enumerated.
            foreach (var owner in _sets.Values.Cast<IEnumerable>().SelectMany(set => set.Cast<object>()).ToList())
            {
                var ownerType = owner.GetType();
                // A property qualifies when it is readable, not NotMapped, and a generic
                // enumerable whose first type argument is declared in the owner's assembly;
                // List<string> is therefore skipped.
                foreach (var prop in ownerType.GetProperties().Where(p => p.CanRead && !p.IsDefined(typeof(NotMappedAttribute), true) && p.PropertyType.IsGenericType
                             && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType.GetGenericArguments()[0].Assembly == ownerType.Assembly))
                {
                    var rowType = prop.PropertyType.GetGenericArguments()[0];
                    var rows = (prop.GetValue(owner) as IEnumerable)?.Cast<object>().ToList();
                    if (rows == null || !rows.Any()) continue;
                    // Set<T> is called through reflection because the row type is known only at
                    // run time; this also creates the set if it is missing.
                    var dbSet = GetType().GetMethod(nameof(Set)).MakeGenericMethod(rowType).Invoke(this, null);
                    var set = (IList)dbSet.GetType().GetProperty("Local").GetValue(dbSet);
                    // The foreign key is found by convention: an owner of type Order looks for
                    // OrderId on the row, paired with the owner's Id.
                    var fk = rowType.GetProperty(ownerType.Name + "Id");
                    var id = ownerType.GetProperty("Id");
                    foreach (var row in rows)
                    {
                        // The key is written only when both types match and its current value is
                        // the default (0 for int, null for a reference or nullable), so a foreign
                        // key already set explicitly is kept.
                        if (fk != null && id != null && fk.PropertyType == id.PropertyType && Equals(fk.GetValue(row), fk.PropertyType.IsValueType ? Activator.CreateInstance(fk.PropertyType) : null))
                            fk.SetValue(row, id.GetValue(owner));
                        // Contains prevents duplicates across both passes and across owners that
                        // share a row; it uses the list's own equality.
                        if (!set.Contains(row)) set.Add(row);
                    }
                }
            }
        }

        public Task<int> CommitAsync() { return Task.FromResult(Commit()); }
        /// <summary>
        /// Bulk commits act as one plain Commit and count toward Commits.
        /// </summary>
        public void BulkCommit(int batchSize = 0) { Commit(); }
        public Task BulkCommitAsync(int batchSize = 0) { Commit(); return Task.FromResult(0); }
        #endregion
    }
}
