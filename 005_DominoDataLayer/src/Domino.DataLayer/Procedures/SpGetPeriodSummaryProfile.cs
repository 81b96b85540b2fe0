/*
 * Describes how to call [dbo].[SP_GetPeriodSummary] with two integer parameters, a ResultSet of 1
 * and the shared SpPeriodIdCompanyTypeInput.
 */
using System.Data;
using System.Data.SqlClient;
using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetPeriodSummaryProfile : BaseProcedureProfile
    {
        public SpGetPeriodSummaryProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@periodId",   SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@companyType",    SqlDbType = SqlDbType.Int },
            };
        }

        public override string Name { get { return "[dbo].[SP_GetPeriodSummary]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        /// <summary>
        /// Four profiles in this folder return this input type, so changing it affects every one of
        /// them.
        /// </summary>
        public override System.Type InputDataType { get { return typeof(SpPeriodIdCompanyTypeInput); } }
    }
}
