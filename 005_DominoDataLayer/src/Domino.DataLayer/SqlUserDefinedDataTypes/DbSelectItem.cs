/*
 * Copies a view-model SelectItem into a table type row whose columns are sent as Text, then Value,
 * the order of the properties below.
 */
using Domino.ViewModels;

namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[SelectItem]
    /// </summary>
    public class DbSelectItem
    {
        public DbSelectItem()
        {
        }

        public DbSelectItem(SelectItem item)
        {
            Text = item.Text;
            Value = item.Value;
        }

        public string Text { get; set; }
        public int Value { get; set; }
    }

    public static class DbSelectItemExtensions
    {
        /// <summary>
        /// Same copy as the constructor, in extension form so it can be used in a projection.
        /// </summary>
        public static DbSelectItem ToDbSelectItem(this SelectItem item)
        {
            return new DbSelectItem(item);
        }
    }
}
