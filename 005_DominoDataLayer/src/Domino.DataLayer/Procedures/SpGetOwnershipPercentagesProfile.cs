/*
 * Describes how to call [dbo].[SP_GetOwnershipPercentages] with a period id and two table-valued
 * id lists. It reports a ResultSet of 1 and names SpGetOwnershipPercentagesInput as the input
 * type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetOwnershipPercentagesProfile : BaseProcedureProfile
    {

        public SpGetOwnershipPercentagesProfile()
        {
            Parameters = new[] {
             new SqlParameter() { ParameterName = "@periodId",  SqlDbType = SqlDbType.Int },
             new SqlParameter() { ParameterName = "@owners",    SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
             new SqlParameter() { ParameterName = "@affiliates",SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetOwnershipPercentages]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetOwnershipPercentagesInput); } }
    }
}
