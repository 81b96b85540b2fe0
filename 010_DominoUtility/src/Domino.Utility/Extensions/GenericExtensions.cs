/*
 * Sequence helpers for paging, keeping one item per key, and sorting by a property named at run
 * time. OrderBy turns the text name into a property path using sort attributes found on the
 * model's properties, matched only by attribute type name. ReadPath then walks that path by
 * reflection on each item to produce its sort key. Keys are compared with
 * Comparer<object>.Default, so non-null keys along one sort must be mutually comparable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Domino.Utility.Extensions
{
    public static class GenericExtensions
    {
        // ویژگی های کتابخانه SortHelper که روی ویژگی های مدل ها نشسته اند (با نام خوانده می شوند)
        private const string AliasSortPropertyAttribute = "AliasSortPropertyAttribute";
        private const string AlternativeSortPropertyAttribute = "AlternativeSortPropertyAttribute";
        private const string DefaultSortPropertyAttribute = "DefaultSortPropertyAttribute";

        /// <summary>
        /// صفحه pageNumber (از یک) با pageSize ردیف؛ اندازه صفر یعنی همه ردیف ها
        /// </summary>
        public static IEnumerable<T> Paging<T>(this IEnumerable<T> source, int pageNumber, int pageSize)
        {
            if (pageSize <= 0)
                return source;

            // Page numbers below 1 count as page 1. For example, pageNumber 3 with pageSize 20
            // skips 40 items and takes the next 20.
            return source.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize);
        }

        /// <summary>
        /// اولین عضو از هر گروه اعضای هم کلید
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            // GroupBy keeps groups in order of first appearance, so the first item for each key is
            // kept and source order is preserved.
            return source.GroupBy(keySelector).Select(group => group.First());
        }

        /// <summary>
        /// مرتب سازی با نام ویژگی (یا نام مستعار آن، یا مسیری مانند Items.FirstOrDefault().Code)؛
        /// direction: صفر صعودی، یک نزولی. بدون نام، ویژگی پیش فرض مرتب سازی به کار می رود.
        /// </summary>
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string sortProperty, int direction)
        {
            // Any direction other than 1 sorts ascending.
            var descending = direction == 1;

            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                var defaultProperty = typeof(T).GetProperties().FirstOrDefault(p => FindAttribute(p, DefaultSortPropertyAttribute) != null);
                if (defaultProperty == null)
                    return source;

                var defaultArguments = FindAttribute(defaultProperty, DefaultSortPropertyAttribute).ConstructorArguments;
                sortProperty = defaultProperty.Name;
                // Here the default attribute overrides direction. A bool first constructor
                // argument that is true sorts descending, and no argument sorts ascending.
                descending = defaultArguments.Count > 0 && defaultArguments[0].Value is bool defaultDescending && defaultDescending;
            }

            // A dotted path skips alias resolution and is read exactly as given. A plain name goes
            // through ResolveSortProperty.
            var path = sortProperty.Contains('.') ? sortProperty : ResolveSortProperty(typeof(T), sortProperty);
            Func<T, object> key = item => ReadPath(item, path);

            return descending ? source.OrderByDescending(key, Comparer<object>.Default) : source.OrderBy(key, Comparer<object>.Default);
        }

        private static string ResolveSortProperty(Type type, string sortProperty)
        {
            var properties = type.GetProperties();
            // An alias match, taken from the alias attribute's first constructor argument, wins
            // over a property-name match. Both comparisons ignore case.
            var property = properties.FirstOrDefault(p => string.Equals(FindAttribute(p, AliasSortPropertyAttribute)?.ConstructorArguments[0].Value as string,
                                                                        sortProperty, StringComparison.OrdinalIgnoreCase))
                           ?? properties.FirstOrDefault(p => string.Equals(p.Name, sortProperty, StringComparison.OrdinalIgnoreCase));
            if (property == null)
                throw new ArgumentException($"'{sortProperty}' is not a property of {type.Name}.", nameof(sortProperty));

            // If the matched property carries the alternative attribute, the name in its first
            // argument is used instead. ReadPath splits that name on dots like any other path.
            return FindAttribute(property, AlternativeSortPropertyAttribute)?.ConstructorArguments[0].Value as string ?? property.Name;
        }

        private static CustomAttributeData FindAttribute(PropertyInfo property, string attributeName)
        {
            // Matches on the attribute type's simple Name, so any attribute class with that name
            // counts, whatever its namespace.
            return property.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == attributeName);
        }

        private static object ReadPath(object item, string path)
        {
            foreach (var part in path.Split('.'))
            {
                // A null anywhere along the path yields a null key instead of an exception.
                // Comparer<object>.Default places nulls before other values.
                if (item == null)
                    return null;

                var type = item.GetType();
                if (part.EndsWith("()"))
                {
                    var name = part.Substring(0, part.Length - 2);
                    // A public parameterless method on the item's runtime type is tried first.
                    var method = type.GetMethod(name, Type.EmptyTypes);
                    if (method != null)
                    {
                        item = method.Invoke(item, null);
                        continue;
                    }

                    // متدهای Linq روی مجموعه ها، مانند FirstOrDefault()
                    var elementType = type.GetInterfaces().Concat(new[] { type })
                        .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
                    // Otherwise the name is looked up among Enumerable's generic one-parameter
                    // methods and closed over the element type of the IEnumerable<T> the item
                    // implements. For Items.FirstOrDefault().Code on a List<Item>, this calls
                    // FirstOrDefault<Item> and then reads Code from the result.
                    var linqMethod = typeof(Enumerable).GetMethods()
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1 && m.IsGenericMethodDefinition);
                    if (elementType == null || linqMethod == null)
                        throw new ArgumentException($"'{name}' is not a method of {type.Name}.", nameof(path));

                    item = linqMethod.MakeGenericMethod(elementType).Invoke(null, new[] { item });
                }
                else
                {
                    // Property segments are matched ignoring case, like sort names.
                    var property = type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null)
                        throw new ArgumentException($"'{part}' is not a property of {type.Name}.", nameof(path));

                    item = property.GetValue(item);
                }
            }

            return item;
        }
    }
}
