/*
 * Copies values by reflection between two objects' public properties that share a name. A property
 * is copied only when the target one is writable, not indexed and able to hold the source
 * property's type; the rest are skipped silently, and a null source or target does nothing.
 */
using System.Linq;

namespace Domino.Utility
{
    public static class Utility
    {
        /// <summary>
        /// رونوشت مقدار ویژگی های هم نام (و هم نوع) از مبدا به مقصد
        /// </summary>
        public static void CopyByPropertyName<TSource, TTarget>(TSource source, TTarget target)
        {
            if (source == null || target == null)
                return;

            // Runtime types are read, not TSource and TTarget, so properties of derived classes
            // take part too.
            var targetProperties = target.GetType().GetProperties().Where(p => p.CanWrite).ToDictionary(p => p.Name);

            foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                if (targetProperties.TryGetValue(property.Name, out var targetProperty) &&
                    targetProperty.GetIndexParameters().Length == 0 &&
                    targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
        }
    }
}
