/*
 * Describes how to call [dbo].[SP_GetUpdateChainAfterOwnershipChange] with two integers and one
 * table-valued parameter. It reports a ResultSet of 1 and names SpGetOwnershipUpdateChainInput as
 * its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetOwnershipUpdateChainProfile : BaseProcedureProfile
    {

        public SpGetOwnershipUpdateChainProfile()
        {
            Parameters = new[] {
             new SqlParameter() { ParameterName = "@periodId",    SqlDbType = SqlDbType.Int },
             new SqlParameter() { ParameterName = "@companyId",   SqlDbType = SqlDbType.Int },
             new SqlParameter() { ParameterName = "@targetCompanies", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[ValueConnection]" }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetUpdateChainAfterOwnershipChange]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetOwnershipUpdateChainInput); } }
    }
}
