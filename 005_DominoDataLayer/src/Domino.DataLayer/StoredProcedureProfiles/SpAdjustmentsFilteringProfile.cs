/*
 * Describes the call of [dbo].[SP_AdjustmentsFiltering]: the constructor fixes the parameter list,
 * FillParameters later copies each value from the SpAdjustmentsFilteringInput property of the same
 * name, and the overrides give the procedure name, one result set and the input type. The filled
 * values live on this instance's parameter objects, and Dispose frees the DataTables built for its
 * table-valued parameters.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpAdjustmentsFilteringProfile: BaseProcedureProfile
    {
        public SpAdjustmentsFilteringProfile()
        {
            // Order matters: GetParameterNames joins these names in this order ("@companyId,
            // @periodId, ...") for a call by text, so it must follow the procedure's signature. A
            // new entry needs a matching property on the input, or FillParameters throws
            // InvalidOperationException.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    // Names map to input properties once '@' is removed, ignoring case: @companyId
                    // reads CompanyId. An enum property goes as its int value and a null as
                    // DBNull.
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
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@userId",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sheetId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@empty",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@withVariance",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@displayType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@justIneffective",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@showAll",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@searchKey",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@isCreditor",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@leavesIdList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@code",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@codeRangeEnd",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@codePattern",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@forbiddenCodes",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@stateType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@tagIdList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_AdjustmentsFiltering]"; } }
        /// <summary>
        /// Fixed at 1 by this override, which replaces the base value resultSetCount ??
        /// MaxResultSet, so SetResultSetCount has no effect here.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        /// <summary>
        /// The type whose public properties must cover all 21 parameter names above.
        /// </summary>
        public override Type InputDataType { get { return typeof(SpAdjustmentsFilteringInput); } }
    }
}
