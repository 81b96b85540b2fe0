/*
 * Fills a new T from dictionary entries by reflection, matching each key's ToString to a public
 * property name; SystemConfigsToClass applies this to SecurityItem-keyed settings, so enum member
 * names must match property names.
 */
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Domino.Utility.Extensions
{
    public static class DictionaryExtensions
    {
        public static T DictionaryToClass<TKey, TValue, T>(this IDictionary<TKey, TValue> dictionary) where T : class, new()
        {
            var result = new T();
            foreach (var entry in dictionary)
            {
                var prop = typeof(T).GetProperty(entry.Key.ToString());
                // Keys with no matching writable property are skipped; Convert.ChangeType throws
                // when a value cannot become the property's type.
                if (prop != null && prop.CanWrite)
                {
                    var value = Convert.ChangeType(entry.Value, prop.PropertyType);
                    prop.SetValue(result, value);
                }
            }
            return result;
        }

        public static T SystemConfigsToClass<T>(this Dictionary<SecurityItem, object> systemConfigs) where T : class, new()
        {
            return systemConfigs.DictionaryToClass<SecurityItem, object, T>();
        }
    }
}
