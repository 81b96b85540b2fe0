/*
 * Describes the procedure [dbo].[Sp_GetCompleteTree], with sixteen parameters, a result-set
 * setting of 1 and the input type SpGetCompleteTreeInput. The first parameters set the scope:
 * tree, company, period and company type. Next come a search key, a branch-selection flag and Bit
 * flags for code-only, name-only or pattern search. Then follow Bit flags for values, ancestors
 * and descendents, an Int @usingPeriod, and three more Bit flags for display, full consolidation
 * and node-mapping checks.
 */
using System;
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// The order of the parameters is important, as well as the SQL type
    /// </summary>
    public class SpGetCompleteTreeProfile : BaseProcedureProfile
    {
        public SpGetCompleteTreeProfile()
        {
            // Of the sixteen entries, ten are Bit, five are Int (treeId, companyId, periodId,
            // companyType and usingPeriod), and @searchKey is NVarChar with no Size, so its length
            // comes from the value. @usingPeriod is Int rather than Bit, so it carries a number,
            // not a flag. Two initializers begin on the line of the previous closing brace, but
            // they are still separate elements in the order shown.
            Parameters = new[]
            {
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
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@searchKey",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@branchSelection",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@searchCodeOnly",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@searchNameOnly",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@patternSearch",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@withValue",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@withAncestors",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@withDescendents",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@usingPeriod",
                    SqlDbType = System.Data.SqlDbType.Int
                },                 new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@toDisplay",
                    SqlDbType = System.Data.SqlDbType.Bit
                },                 
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@withFullConsolidation",
                    SqlDbType = System.Data.SqlDbType.Bit
                },                 
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@shouldCheckNodeMappings",
                    SqlDbType = System.Data.SqlDbType.Bit
                }
            };
        }
        /// <summary>
        /// The name keeps the prefix Sp_, while every other profile here writes SP_.
        /// </summary>
        public override string Name { get { return "[dbo].[Sp_GetCompleteTree]"; } }                // Important: is correct the name of store procedure here
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpGetCompleteTreeInput); } }
    }
}
