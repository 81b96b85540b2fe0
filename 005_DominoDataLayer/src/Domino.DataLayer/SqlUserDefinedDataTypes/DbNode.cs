/*
 * A DbNode list is sent as a DataTable whose columns follow these properties in declaration order,
 * and the table type binds them by position, so reordering the properties misaligns the columns.
 */
using System;

namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[Node]
    /// </summary>
    public class DbNode
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string AliasCode { get; set; }
        public int Depth { get; set; }
        /// <summary>
        /// A null ParentId is sent as DBNull in a column of type int.
        /// </summary>
        public int? ParentId { get; set; }
        public int NodeType { get; set; }
        public int AccountType { get; set; }
        public string Description { get; set; }
        public DateTime TimeCreated { get; set; }
    }
}
