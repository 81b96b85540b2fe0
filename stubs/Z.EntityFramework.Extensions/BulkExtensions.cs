// Stand-in for the bulk extension methods of the Z.EntityFramework.Extensions library
// (BulkInsert, BulkDelete, BulkSaveChanges(Async), DeleteFromQuery, UpdateFromQuery(Async)).
// They do the same work through plain EF6: AddRange/RemoveRange/SaveChanges, and for the *FromQuery
// methods a set-based loop over the entities the query selects, saved at once as the library does.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Z.BulkOperations;

namespace Z.EntityFramework.Extensions
{
    public static class BulkExtensions
    {
        public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            // The library's BulkInsert writes rows straight to the database without tracking them.
            // This stub adds them to the context and calls SaveChanges, so any other pending
            // changes in the context are saved as well.
            context.Set<T>().AddRange(entities);
            context.SaveChanges();
        }

        public static void BulkDelete<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            var set = context.Set<T>();
            var list = entities.ToList();
            foreach (var entity in list.Where(e => context.Entry(e).State == EntityState.Detached))
                set.Attach(entity);
            set.RemoveRange(list);
            context.SaveChanges();
        }

        public static int BulkSaveChanges(this DbContext context, Action<BulkOperation> options = null)
        {
            // The options lambda runs on a throwaway BulkOperation, so a BatchSize it sets has no
            // effect in this stub.
            options?.Invoke(new BulkOperation());
            return context.SaveChanges();
        }

        public static Task<int> BulkSaveChangesAsync(this DbContext context, Action<BulkOperation> options = null)
        {
            options?.Invoke(new BulkOperation());
            return context.SaveChangesAsync();
        }

        public static int DeleteFromQuery<T>(this IQueryable<T> query) where T : class
        {
            var context = GetContext(query);
            // The library deletes with one SQL statement and loads no rows. Here every selected
            // entity is loaded and removed through change tracking.
            var entities = query.ToList();
            context.Set<T>().RemoveRange(entities);
            context.SaveChanges();
            return entities.Count;
        }

        public static int UpdateFromQuery<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            var context = GetContext(query);
            var entities = query.ToList();
            ApplyUpdate(entities, updateFactory);
            context.SaveChanges();
            return entities.Count;
        }

        public static async Task<int> UpdateFromQueryAsync<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            var context = GetContext(query);
            var entities = await query.ToListAsync();
            ApplyUpdate(entities, updateFactory);
            await context.SaveChangesAsync();
            return entities.Count;
        }

        /// <summary>Sets on every entity the members that the factory (x => new T { A = .., B = .. }) assigns.</summary>
        private static void ApplyUpdate<T>(List<T> entities, Expression<Func<T, T>> updateFactory)
        {
            var init = updateFactory.Body as MemberInitExpression
                       ?? throw new ArgumentException("The update expression must be a member initializer: x => new T { ... }");
            var setters = init.Bindings.OfType<MemberAssignment>()
                .Select(b => new
                {
                    Member = b.Member,
                    Value = Expression.Lambda<Func<T, object>>(Expression.Convert(b.Expression, typeof(object)), updateFactory.Parameters).Compile()
                })
                .ToList();

            foreach (var entity in entities)
            {
                var values = setters.Select(s => s.Value(entity)).ToList();
                for (var i = 0; i < setters.Count; i++)
                {
                    if (setters[i].Member is PropertyInfo property)
                        property.SetValue(entity, values[i]);
                    else
                        ((FieldInfo)setters[i].Member).SetValue(entity, values[i]);
                }
            }
        }

        /// <summary>The DbContext an EF6 query (DbSet/DbQuery) was built from.</summary>
        private static DbContext GetContext<T>(IQueryable<T> query)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var internalContext = query.Provider.GetType().GetProperty("InternalContext", flags)?.GetValue(query.Provider)
                                  ?? throw new NotSupportedException("The query does not come from an Entity Framework 6 DbContext.");
            return (DbContext)internalContext.GetType().GetProperty("Owner", flags).GetValue(internalContext);
        }
    }
}
