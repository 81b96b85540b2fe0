/*
 * Describes the call to [dbo].[SP_CheckTreeDeletePossibility]. It has four integer parameters for
 * company, period, tree and company type, declares one result set, and uses the shared
 * SpPeriodIdTreeIdCompanyIdTypeInput as its input type.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// no caller passes an input yet: parameters of the tree checks (SpPeriodIdTreeIdCompanyIdTypeInput), as SP_CheckNodeDeletePossibility
    /// </summary>
    public class SpCheckTreeBeforeDeleteProfile: BaseProcedureProfile
    {
        public SpCheckTreeBeforeDeleteProfile()
        {
            // These are the same names, types and order as the leading parameters of the loop and
            // dependency check profiles, with no table-valued list after them.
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
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@treeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyType",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        /// <summary>
        /// The procedure name does not follow the class name, so when tracing this call in the
        /// database, search for SP_CheckTreeDeletePossibility rather than for anything derived from
        /// the class name.
        /// </summary>
        public override string Name { get { return "[dbo].[SP_CheckTreeDeletePossibility]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(ProcedureInputs.CommonInputs.SpPeriodIdTreeIdCompanyIdTypeInput); } }
    }
}
