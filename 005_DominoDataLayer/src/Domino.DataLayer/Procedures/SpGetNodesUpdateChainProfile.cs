/*
 * Describes how to call [dbo].[SP_FindGroupNodesUpdateChain]. It declares three integers, a bit
 * flag and one table-valued node list, reports a ResultSet of 1, and names
 * SpGetNodesUpdateChainInput as its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodesUpdateChainProfile : BaseProcedureProfile
    {

        public SpGetNodesUpdateChainProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@periodId",    SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@companyType", SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@justFinal",   SqlDbType = SqlDbType.Bit },
            new SqlParameter() { ParameterName = "@companyId",   SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@nodes",       SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[SelectItem]" }
            };
        }

        public override string Name { get { return "[dbo].[SP_FindGroupNodesUpdateChain]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetNodesUpdateChainInput); } }
    }
}
