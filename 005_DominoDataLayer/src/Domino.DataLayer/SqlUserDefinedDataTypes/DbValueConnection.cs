/*
 * Copies a ValueConnection's two item ids into a table type row; FirstItem, then SecondItem, is
 * the column order the table is sent in.
 */
using Domino.ViewModels;

namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[ValueConnection]
    /// </summary>
    public class DbValueConnection
    {
        public DbValueConnection()
        {
        }

        public DbValueConnection(ValueConnection connection)
        {
            FirstItem = connection.FirstItem;
            SecondItem = connection.SecondItem;
        }

        public int FirstItem { get; set; }
        public int SecondItem { get; set; }
    }
}
