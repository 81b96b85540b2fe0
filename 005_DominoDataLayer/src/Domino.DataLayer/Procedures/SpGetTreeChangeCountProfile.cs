/*
 * Describes how to call [dbo].[SP_GetTreeChangeCount] with a period id, a table-valued tree list,
 * a company id and a user id. It reports a ResultSet of 1 and names SpGetTreeChangeCountInput as
 * its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetTreeChangeCountProfile : BaseProcedureProfile
    {

        public SpGetTreeChangeCountProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@periodId",       SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@trees",          SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                new SqlParameter() { ParameterName = "@companyId",      SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@userId",         SqlDbType = SqlDbType.NVarChar }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetTreeChangeCount]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetTreeChangeCountInput); } }
    }
}
