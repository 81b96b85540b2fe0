/*
 * Describes [dbo].[SP_CopyPeriodPrivateTrees]: source and destination period ids, a company id and
 * a user id, with a result-set setting of 0. Its parameters and its input type,
 * SpPeriodCopyUserIdCompanyIdInput, are identical to those of SpCopyPeriodInheritedTreesProfile.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCopyPeriodPrivateTreesProfile: BaseProcedureProfile
    {
        public SpCopyPeriodPrivateTreesProfile()
        {
            // The trailing comma after the last initializer is legal C# and adds no element, so
            // the array still holds four parameters in the order shown.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sourcePeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@destinationPeriodId",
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
                },
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyPeriodPrivateTrees]"; } }
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpPeriodCopyUserIdCompanyIdInput); } }
    }
}
