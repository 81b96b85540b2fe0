/*
 * Describes the call to [dbo].[SP_CopyPeriodBalanceSheets]. It takes a source period, a
 * destination period and a user id, declares a result-set count of 0, and uses the shared
 * SpPeriodCopyUserIdInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// called by BalanceSheetService.CopyPeriodBalanceSheets with an SpPeriodCopyUserIdInput
    /// </summary>
    public class SpCopyPeriodBalanceSheetsProfile: BaseProcedureProfile
    {
        public SpCopyPeriodBalanceSheetsProfile()
        {
            // These are the same three leading parameters as in SpCopyPeriodAdjustmentsProfile, in
            // the same order, but without the folder and excluded-item lists.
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
                    ParameterName = "@userId",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyPeriodBalanceSheets]"; } }
        /// <summary>
        /// This is 0, against 1 for the adjustments copy, even though the two share their leading
        /// parameters.
        /// </summary>
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(ProcedureInputs.CommonInputs.SpPeriodCopyUserIdInput); } }
    }
}
