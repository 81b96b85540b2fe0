/*
 * Describes the call to [dbo].[SP_CopyNewTree]. Period, tree and company are integers and @userId
 * is NVarChar. The input type is SpPeriodIdTreeIdCompanyIdUserIdInput, and the result-set count is
 * 0. Input is expected, as with every profile here.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// no caller passes an input yet: a tree of a period copied for a company by a user (SpPeriodIdTreeIdCompanyIdUserIdInput)
    /// </summary>
    public class SpCopyNewTreeProfile: BaseProcedureProfile
    {
        public SpCopyNewTreeProfile()
        {
            // The order here is period, tree, company, user. This differs from the company-first
            // order of the check profiles, so a parameter block cannot be copied between the two
            // kinds without reordering.
            Parameters = new[]
            {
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
                    ParameterName = "@companyId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@userId",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyNewTree]"; } }
        /// <summary>
        /// Declares 0 result sets, while the check profiles declare 1.
        /// </summary>
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(ProcedureInputs.CommonInputs.SpPeriodIdTreeIdCompanyIdUserIdInput); } }
    }
}
