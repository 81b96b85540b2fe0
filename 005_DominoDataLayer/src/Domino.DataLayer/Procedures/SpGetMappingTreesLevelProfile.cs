/*
 * Describes how to call [dbo].[SP_GetMappingTreeLevelList]. The constructor declares two integer
 * parameters. The overrides report the procedure name, a ResultSet of 1, that input is expected,
 * and the input type.
 */
using System.Data;
using System.Data.SqlClient;
using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.Procedures {
    /// <inheritdoc />
    public class SpGetMappingTreesLevelProfile : BaseProcedureProfile
    {
        public SpGetMappingTreesLevelProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@companyId", SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@periodId",  SqlDbType = SqlDbType.Int },
            };
        }

        public override string Name { get { return "[dbo].[SP_GetMappingTreeLevelList]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpPeriodIdCompanyIdInput); } }
    }
}
