// Test double: an in-memory IDbSet<T> standing in for an EF6 DbSet over SQL Server (DESIGN.md "Tests"),
// with the EF6 async query interfaces so ToListAsync / FirstOrDefaultAsync / AnyAsync / CountAsync work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Domino.CommonResource.Contracts;

namespace Domino.Tests.Doubles
{
    /// <summary>
    /// Gives a non-generic handle on a set, so ids can be assigned without naming its entity type.
    /// </summary>
    internal interface IInMemorySet
    {
        /// <summary>
        /// Returns how many entities received an id.
        /// </summary>
        int GiveIds(DateTime? timeCreated);
    }

    /// <summary>
    /// Subclasses EF's DbSet but keeps entities in a local ObservableCollection. Queries go through
    /// a provider that also answers EF's async calls. Add detects duplicates with Contains, that is
    /// with the entity's Equals.
    /// </summary>
    public class InMemoryDbSet<T> : DbSet<T>, IQueryable, IEnumerable<T>, IDbAsyncEnumerable<T>, IInMemorySet where T : class
    {
        private readonly ObservableCollection<T> _data = new ObservableCollection<T>();
        /// <summary>Each query reads a snapshot, as a database query does, so a set may change while its results are read.</summary>
        private IQueryable<T> Snapshot { get { return _data.ToList().AsQueryable(); } }

        /// <summary>Key properties: those marked [Key], else "Id".</summary>
        internal static readonly PropertyInfo[] Keys = KeyProperties();

        /// <summary>
        /// Public instance properties with [Key] (inherited attributes included) win; otherwise a
        /// property named exactly Id is the key. A type with neither has no keys. Find pairs its
        /// key values with these properties by position.
        /// </summary>
        private static PropertyInfo[] KeyProperties()
        {
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var keys = props.Where(p => p.IsDefined(typeof(KeyAttribute), true)).ToArray();
            return keys.Length > 0 ? keys : props.Where(p => p.Name == "Id").ToArray();
        }

        internal static bool SameKey(T a, T b)
        {
            // With no key properties this returns false rather than calling every pair equal;
            // values are compared with object.Equals, so boxed ints compare by value.
            return Keys.Length > 0 && Keys.All(k => Equals(k.GetValue(a), k.GetValue(b)));
        }

        /// <summary>
        /// Adding the same instance twice keeps one copy; its id stays 0 until GiveIds runs, and
        /// Attach takes the same path.
        /// </summary>
        public override T Add(T entity) { if (!_data.Contains(entity)) _data.Add(entity); return entity; }
        /// <summary>
        /// The input is materialized first so a lazy sequence is enumerated once and the returned
        /// list is exactly what was added.
        /// </summary>
        public override IEnumerable<T> AddRange(IEnumerable<T> entities) { var list = entities.ToList(); list.ForEach(e => Add(e)); return list; }
        public override T Attach(T entity) { return Add(entity); }
        public override T Remove(T entity) { _data.Remove(entity); return entity; }
        public override IEnumerable<T> RemoveRange(IEnumerable<T> entities) { var list = entities.ToList(); list.ForEach(e => _data.Remove(e)); return list; }
        public override T Create() { return Activator.CreateInstance<T>(); }
        public override TDerived Create<TDerived>() { return Activator.CreateInstance<TDerived>(); }
        public override ObservableCollection<T> Local { get { return _data; } }
        /// <summary>
        /// Include and AsNoTracking return the set itself, so navigation properties hold only what
        /// the objects already reference.
        /// </summary>
        public override DbQuery<T> Include(string path) { return this; }
        public override DbQuery<T> AsNoTracking() { return this; }

        public override T Find(params object[] keyValues)
        {
            // Each key value is converted to its property's type (the underlying type for
            // nullables) before comparing, so Find(5L) or Find("5") matches an int Id of 5. A
            // count of key values that differs from the key count matches nothing.
            return _data.FirstOrDefault(e => Keys.Length == keyValues.Length &&
                Keys.Select((k, i) => Equals(k.GetValue(e), Convert.ChangeType(keyValues[i], Nullable.GetUnderlyingType(k.PropertyType) ?? k.PropertyType))).All(b => b));
        }

        /// <summary>
        /// Runs synchronously, and the cancellation token in the overload below is ignored.
        /// </summary>
        public override Task<T> FindAsync(params object[] keyValues) { return Task.FromResult(Find(keyValues)); }
        public override Task<T> FindAsync(CancellationToken cancellationToken, params object[] keyValues) { return FindAsync(keyValues); }

        /// <summary>As SQL Server's identity: entities with an int Id of 0 get the next id (and, on Commit, their TimeCreated).</summary>
        int IInMemorySet.GiveIds(DateTime? timeCreated)
        {
            // Only a public int Id takes part; any other entity type reports 0 assigned.
            var id = typeof(T).GetProperty("Id");
            if (id == null || id.PropertyType != typeof(int)) return 0;
            // Numbering continues from the current maximum. With ids 3 and 7 plus two new
            // entities, the new ones get 8 and 9, and a set holding only new entities starts at 1.
            var next = _data.Select(e => (int)id.GetValue(e)).DefaultIfEmpty(0).Max();
            // The new entities are listed before any id is set, so the query is not re-evaluated
            // while ids change.
            var added = _data.Where(e => (int)id.GetValue(e) == 0).ToList();
            foreach (var e in added)
            {
                id.SetValue(e, ++next);
                // TimeCreated is set only on entities numbered in this call, and only when a time
                // is passed.
                var created = e as ITimeCreated;
                if (created != null && timeCreated.HasValue)
                    created.TimeCreated = timeCreated.Value;
            }
            return added.Count;
        }

        Type IQueryable.ElementType { get { return Snapshot.ElementType; } }
        Expression IQueryable.Expression { get { return Snapshot.Expression; } }
        /// <summary>
        /// Wraps the snapshot's LINQ-to-Objects provider, so operators built on this set keep async
        /// support and get TruncateTime rewritten.
        /// </summary>
        IQueryProvider IQueryable.Provider { get { return new InMemoryAsyncQueryProvider<T>(Snapshot.Provider); } }
        /// <summary>
        /// Enumeration reads a copy, so adding to or removing from the set while iterating does not
        /// throw.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return _data.ToList().GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return _data.ToList().GetEnumerator(); }
        IDbAsyncEnumerator<T> IDbAsyncEnumerable<T>.GetAsyncEnumerator() { return new InMemoryAsyncEnumerator<T>(_data.ToList().GetEnumerator()); }
    }

    /// <summary>
    /// EF's async extension methods require an IDbAsyncQueryProvider; this one answers them while
    /// LINQ to Objects does the real work.
    /// </summary>
    internal class InMemoryAsyncQueryProvider<TEntity> : IDbAsyncQueryProvider
    {
        private readonly IQueryProvider _inner;

        internal InMemoryAsyncQueryProvider(IQueryProvider inner) { _inner = inner; }

        public IQueryable CreateQuery(Expression expression)
        {
            // Takes the element type from the expression type's IQueryable<> interface, or from
            // the type itself when it is IQueryable<>. That type is used to build the matching
            // generic enumerable by reflection.
            var element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IQueryable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(InMemoryAsyncEnumerable<>).MakeGenericType(element), TruncateTimeAsDate.Rewrite(expression));
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) { return new InMemoryAsyncEnumerable<TElement>(TruncateTimeAsDate.Rewrite(expression)); }
        /// <summary>
        /// Every path rewrites the expression first, so no TruncateTime call reaches LINQ to
        /// Objects.
        /// </summary>
        public object Execute(Expression expression) { return _inner.Execute(TruncateTimeAsDate.Rewrite(expression)); }
        public TResult Execute<TResult>(Expression expression) { return _inner.Execute<TResult>(TruncateTimeAsDate.Rewrite(expression)); }
        /// <summary>
        /// Results are computed synchronously and wrapped in completed tasks; the token is ignored.
        /// </summary>
        public Task<object> ExecuteAsync(Expression expression, CancellationToken cancellationToken) { return Task.FromResult(Execute(expression)); }
        public Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken) { return Task.FromResult(Execute<TResult>(expression)); }
    }

    /// <summary>DbFunctions.TruncateTime runs only in LINQ to Entities (SQL Server); in memory it is the value's date.</summary>
    internal sealed class TruncateTimeAsDate : ExpressionVisitor
    {
        internal static Expression Rewrite(Expression expression) { return new TruncateTimeAsDate().Visit(expression); }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Only the DateTime? overload is rewritten; other overloads and all other methods are
            // visited normally.
            if (node.Method.DeclaringType != typeof(DbFunctions) || node.Method.Name != "TruncateTime" || node.Type != typeof(DateTime?))
                return base.VisitMethodCall(node);
            // The argument is visited first, so TruncateTime calls nested inside it are rewritten
            // too.
            var value = Visit(node.Arguments[0]);
            // Builds value.HasValue ? (DateTime?)value.Value.Date : null, so a null input stays
            // null.
            return Expression.Condition(Expression.Property(value, "HasValue"),
                Expression.Convert(Expression.Property(Expression.Property(value, "Value"), "Date"), typeof(DateTime?)), Expression.Constant(null, typeof(DateTime?)));
        }
    }

    /// <summary>
    /// An EnumerableQuery that also answers the async interfaces; its Provider wraps the query
    /// itself, so further operators keep async support and the TruncateTime rewrite.
    /// </summary>
    internal class InMemoryAsyncEnumerable<T> : EnumerableQuery<T>, IDbAsyncEnumerable<T>, IQueryable<T>
    {
        public InMemoryAsyncEnumerable(IEnumerable<T> enumerable) : base(enumerable) { }
        public InMemoryAsyncEnumerable(Expression expression) : base(expression) { }
        public IDbAsyncEnumerator<T> GetAsyncEnumerator() { return new InMemoryAsyncEnumerator<T>(this.AsEnumerable().GetEnumerator()); }
        IDbAsyncEnumerator IDbAsyncEnumerable.GetAsyncEnumerator() { return GetAsyncEnumerator(); }
        IQueryProvider IQueryable.Provider { get { return new InMemoryAsyncQueryProvider<T>(this); } }
    }

    internal class InMemoryAsyncEnumerator<T> : IDbAsyncEnumerator<T>
    {
        private readonly IEnumerator<T> _inner;

        public InMemoryAsyncEnumerator(IEnumerator<T> inner) { _inner = inner; }
        public void Dispose() { _inner.Dispose(); }
        /// <summary>
        /// Completes synchronously with the inner enumerator's answer.
        /// </summary>
        public Task<bool> MoveNextAsync(CancellationToken cancellationToken) { return Task.FromResult(_inner.MoveNext()); }
        public T Current { get { return _inner.Current; } }
        object IDbAsyncEnumerator.Current { get { return Current; } }
    }
}
