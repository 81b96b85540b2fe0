/*
 * Describes the call to [dbo].[SP_CopyPeriodAdjustments]. It takes a source and a destination
 * period, the user id and two table-valued lists. It declares one result set and expects an
 * SpCopyPeriodAdjustmentsInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCopyPeriodAdjustmentsProfile: BaseProcedureProfile
    {
        public SpCopyPeriodAdjustmentsProfile()
        {
            // @folders must match the [dbo].[ConnectionModel] table type and
            // @excludedAdjustmentItems the [dbo].[IdListModel] table type. @userId is the only
            // text parameter.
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
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@folders",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[ConnectionModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@excludedAdjustmentItems",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyPeriodAdjustments]"; } }
        /// <summary>
        /// SP_CopyPeriodBalanceSheets shares the first three parameters, but unlike it, this copy
        /// declares one result set rather than 0.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCopyPeriodAdjustmentsInput); } }
    }
}
