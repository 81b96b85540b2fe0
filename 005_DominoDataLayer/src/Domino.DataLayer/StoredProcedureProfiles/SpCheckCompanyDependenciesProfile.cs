/*
 * Two scalar parameters, @companyId and @periodId, are filled from the CompanyId and PeriodId
 * properties of the input (matched ignoring case), and one result set is read back.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// called by CompanyService.GetCreatedByPeriod with an SpPeriodIdCompanyIdInput; returns the period (SelectItem) that uses the company
    /// </summary>
    public class SpCheckCompanyDependenciesProfile: BaseProcedureProfile
    {
        public SpCheckCompanyDependenciesProfile()
        {
            // GetParameterNames yields "@companyId, @periodId" in this order, so swapping the
            // entries swaps the arguments of a call by text.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CheckCompanyDependencies]"; } }
        /// <summary>
        /// Fixed at 1; SetResultSetCount does not change it.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(ProcedureInputs.CommonInputs.SpPeriodIdCompanyIdInput); } }
    }
}
