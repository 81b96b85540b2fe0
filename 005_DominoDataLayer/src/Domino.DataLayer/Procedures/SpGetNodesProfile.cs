/*
 * Describes how to call [dbo].[Sp_GetNodes] with nine parameters: integers, bit flags, a search
 * string and three table-valued lists. It reports a ResultSet of 1 and names SpGetNodesInput as
 * its input type. No values are assigned here; only names and SQL types are fixed.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodesProfile : BaseProcedureProfile
    {

        public SpGetNodesProfile()
        {
            Parameters = new[] {
             new SqlParameter() { ParameterName = "@queryType",              SqlDbType = SqlDbType.Int },
            //period id
             new SqlParameter() { ParameterName = "@periodId",             SqlDbType = SqlDbType.Int },
             //single node id
             new SqlParameter() { ParameterName = "@singleNode",           SqlDbType = SqlDbType.Int },
             //node id list
             new SqlParameter() { ParameterName = "@nodeIdList",           SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
             //list of code to search
             new SqlParameter() { ParameterName = "@nodeCodeList",           SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[TextListModel]" },
             //if node value is needed
             new SqlParameter() { ParameterName = "@withValue",            SqlDbType = SqlDbType.Bit},
             new SqlParameter() { ParameterName = "@toDisplay",              SqlDbType = SqlDbType.Bit},
             //search key
             new SqlParameter() { ParameterName = "@searchKey",             SqlDbType = SqlDbType.NVarChar},
             //list of companies to calculate node values
             new SqlParameter() { ParameterName = "@consolidateCompanyList",    SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" }
            };
        }

        public override string Name { get { return "[dbo].[Sp_GetNodes]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetNodesInput); } }
    }
}
