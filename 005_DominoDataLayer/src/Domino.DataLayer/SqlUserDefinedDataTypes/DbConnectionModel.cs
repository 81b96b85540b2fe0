namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[ConnectionModel]: a record of the source period and its copy in the destination period
    /// </summary>
    public class DbConnectionModel
    {
        public int OldRecordId { get; set; }
        public int NewRecordId { get; set; }
    }
}
