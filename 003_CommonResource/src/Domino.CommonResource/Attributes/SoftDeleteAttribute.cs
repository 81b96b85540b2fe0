/*
 * Marks a type for soft delete. It also reads back, from Entity Framework model metadata, the
 * column name stored under a custom annotation.
 */
using System;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Domino.CommonResource.Attributes
{
    public class SoftDeleteAttribute : Attribute
    {
        public SoftDeleteAttribute()
        {
        }

        public string ColumnName { get { return "IsDisabled"; } }

        /// <summary>
        /// Finds the one metadata property whose name ends with the soft-delete annotation key and
        /// returns its value as a string. It returns null when no property matches, and
        /// SingleOrDefault throws if two match.
        /// </summary>
        public static string GetSoftDeleteColumnName(EdmType type)
        {
            var attribute = type.MetadataProperties
                .Where(p => p.Name.EndsWith("http://schemas.microsoft.com/ado/2013/11/edm/customannotation:SoftDeleteColumnName"))
                .SingleOrDefault();

            return attribute != null ? (string)attribute.Value : null;
        }
    }
}
