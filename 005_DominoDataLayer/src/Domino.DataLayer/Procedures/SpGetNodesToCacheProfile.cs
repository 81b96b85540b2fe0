/*
 * Describes how to call [dbo].[SP_GetDataForCacheNodes] with two integer parameters, a ResultSet
 * of 1 and the shared input type SpPeriodIdTreeIdInput.
 */
using System.Data;
using System.Data.SqlClient;
using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodesToCacheProfile : BaseProcedureProfile
    {

        public SpGetNodesToCacheProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@periodId", SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@treeId",   SqlDbType = SqlDbType.Int },
            };
        }

        public override string Name { get { return "[dbo].[SP_GetDataForCacheNodes]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpPeriodIdTreeIdInput); } }
    }
}
