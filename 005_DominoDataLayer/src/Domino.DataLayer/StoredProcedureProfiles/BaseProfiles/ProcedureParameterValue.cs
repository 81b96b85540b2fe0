using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Domino.DataLayer.Procedures.BaseProfiles
{
    /// <summary>
    /// Turns an input property value into a SqlParameter value
    /// </summary>
    internal static class ProcedureParameterValue
    {
        /// <summary>
        /// null -> DBNull.Value, enum -> int, List of a table type (Db*) -> DataTable, anything else as it is
        /// </summary>
        public static object From(object value)
        {
            if (value == null)
                return DBNull.Value;

            if (value is Enum)
                return Convert.ToInt32(value);

            if (value is IEnumerable items && !(value is string) && !(value is byte[]))
                return ToDataTable(items, GetItemType(value.GetType()));

            return value;
        }

        /// <summary>
        /// a table-valued parameter: table type columns bind by position, so the columns follow the order of the item's properties
        /// </summary>
        private static DataTable ToDataTable(IEnumerable items, Type itemType)
        {
            var properties = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken)
                .ToList();

            var table = new DataTable(itemType.Name);
            foreach (var property in properties)
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);

            foreach (var item in items)
                table.Rows.Add(properties.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());

            return table;
        }

        private static Type GetItemType(Type listType)
        {
            return listType.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .First();
        }
    }
}
