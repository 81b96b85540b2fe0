namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[IdListModel]
    /// </summary>
    public class DbIdListModel
    {
        public DbIdListModel()
        {
        }

        public DbIdListModel(int id)
        {
            Id = id;
        }

        public int Id { get; set; }

        /// <summary>
        /// the id of the listed item, set under the names some callers use (not a column of its own)
        /// </summary>
        public int ItemId { set { Id = value; } }

        public int RelatedCompanyId { set { Id = value; } }
    }
}
