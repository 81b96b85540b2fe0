/*
 * Describes how to call [dbo].[SP_IntegrateSubTrees] with two integer parameters, a ResultSet of 0
 * and the shared SpPeriodIdCompanyIdInput.
 */
using System.Data;
using System.Data.SqlClient;
using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpIntegrateSubTreesProfile : BaseProcedureProfile
    {
        public SpIntegrateSubTreesProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@periodId",  SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@companyId", SqlDbType = SqlDbType.Int },
            };
        }

        public override string Name { get { return "[dbo].[SP_IntegrateSubTrees]"; } }
        /// <summary>
        /// SpIntegrateMappingTreesProfile also reports 0. SpGetMappingTreesLevelProfile shares this
        /// input type but reports 1.
        /// </summary>
        public override int ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpPeriodIdCompanyIdInput); } }
    }
}
