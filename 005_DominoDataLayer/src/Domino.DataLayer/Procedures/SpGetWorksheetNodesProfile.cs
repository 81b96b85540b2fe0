/*
 * Describes how to call [dbo].[SP_GetNodesOnLevel], whose name differs from the class name. It
 * declares seventeen parameters: integers, NVarChar search keys, bit flags and one table-valued
 * node list. It reports a ResultSet of 1 and names SpGetWorksheetNodesInput as its input type.
 * Only names and SQL types are fixed here, and no values are assigned in this class.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetWorksheetNodesProfile : BaseProcedureProfile
    {

        public SpGetWorksheetNodesProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@treeId",               SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@masterNodeId",         SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@periodId",             SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@companyId",            SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@companyType",          SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@level",                SqlDbType = SqlDbType.Int},
                new SqlParameter() { ParameterName = "@searchKey",            SqlDbType = SqlDbType.NVarChar},
                new SqlParameter() { ParameterName = "@filterFileId",         SqlDbType = SqlDbType.Int},
                new SqlParameter() { ParameterName = "@filterCompanyId",      SqlDbType = SqlDbType.Int},
                new SqlParameter() { ParameterName = "@justConfirmed",        SqlDbType = SqlDbType.Bit},
                new SqlParameter() { ParameterName = "@nodeIdList",           SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                new SqlParameter() { ParameterName = "@patternSearch",        SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@searchCodeOnly",       SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@searchNameOnly",       SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@sheetSearchKey",       SqlDbType = SqlDbType.NVarChar },
                new SqlParameter() { ParameterName = "@sheetPatternSearch",   SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@viewType",             SqlDbType = SqlDbType.Int}
            };
        }

        public override string Name { get { return "[dbo].[SP_GetNodesOnLevel]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetWorksheetNodesInput); } }
    }
}
