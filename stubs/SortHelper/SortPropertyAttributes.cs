// Stand-in for the SortHelper library's property attributes (not served by NuGet here):
// they name how a sortable property is addressed by clients and which property sorts by default.
using System;

namespace SortHelper.Attributes
{
    /// <summary>The name under which clients ask to sort by this property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AliasSortPropertyAttribute : Attribute
    {
        public AliasSortPropertyAttribute(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; }
    }

    /// <summary>The property whose values are used when sorting by this property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AlternativeSortPropertyAttribute : Attribute
    {
        public AlternativeSortPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>The property sorted by when no sort property is given.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultSortPropertyAttribute : Attribute
    {
        public DefaultSortPropertyAttribute(bool descending = false)
        {
            Descending = descending;
        }

        public bool Descending { get; }
    }
}
