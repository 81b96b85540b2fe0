/*
 * Describes the call of [dbo].[SP_CheckDynamicTableUsage] with a period id and a table id from an
 * SpCheckDynamicTableUsageInput, reading one result set back.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCheckDynamicTableUsageProfile: BaseProcedureProfile
    {
        public SpCheckDynamicTableUsageProfile()
        {
            // @tableId is sent as NVarChar; when the input's TableId is null it goes as DBNull.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@tableId",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CheckDynamicTableUsage]"; } }
        /// <summary>
        /// Fixed at 1, in place of the base's resultSetCount ?? MaxResultSet.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCheckDynamicTableUsageInput); } }
    }
}
