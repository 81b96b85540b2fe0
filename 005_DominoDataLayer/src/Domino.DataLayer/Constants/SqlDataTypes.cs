/*
 * Holds the schema-qualified, bracketed names of user-defined SQL Server types in the dbo schema
 * as constants, so data-access code refers to each type by one shared name rather than repeating
 * the literal.
 */
namespace Domino.DataLayer.Constants
{
    public static class SqlDataTypes
    {
        public const string FormulaCheckModel = "[dbo].[FormulaCheckModel]";
        public const string IdListModel = "[dbo].[IdListModel]";
        public const string CompanyNodeUpdate = "[dbo].[CompanyNodeUpdate]";
        public const string GroupNodeUpdate = "[dbo].[GroupNodeUpdate]";
        public const string Node = "[dbo].[Node]";
        public const string SelectItem = "[dbo].[SelectItem]";
        public const string ConnectionModel = "[dbo].[ConnectionModel]";
        public const string ValueConnection = "[dbo].[ValueConnection]";
        public const string TextListModel = "[dbo].[TextListModel]";
        public const string FormulaNode = "[dbo].[FormulaNode]";
    }
}
