/*
 * Describes how to call [dbo].[SP_GetMappings]. It declares three integer parameters and one
 * table-valued node id list, reports a ResultSet of 2, and names SpGetMappingsInput as the type
 * that carries the input.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    /// <summary>
    /// SP_GetMappings
    /// </summary>
    public class SpGetMappingsProfile : BaseProcedureProfile
    {
        public SpGetMappingsProfile()
        {
            Parameters = new[] {
                 new SqlParameter() { ParameterName = "@periodId",                  SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@treeId",                    SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@balanceSheetId",            SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@nodeIdList",                SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            };
        }

        public override string Name { get { return "[dbo].[SP_GetMappings]"; } }
        /// <summary>
        /// Most read profiles in this folder report 1; this one and SpGetTreeDifferencesProfile
        /// report 2.
        /// </summary>
        public override int ResultSet { get { return 2; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetMappingsInput); } }
    }
}
