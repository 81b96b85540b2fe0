namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[TextListModel]
    /// </summary>
    public class DbTextListModel
    {
        public string Text { get; set; }
    }
}
