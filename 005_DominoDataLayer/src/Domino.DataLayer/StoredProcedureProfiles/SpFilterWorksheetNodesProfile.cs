/*
 * Describes the stored procedure [dbo].[SP_GetNodesByDestinationNodeId], even though the class is
 * named for filtering worksheet nodes; the Name string is what identifies the procedure. It
 * declares eight parameters: tree, node, period and filter-company ids, a sheet search key with a
 * Bit pattern-search flag, a mapped node id and an output type. It has a result-set setting of 1
 * and the input type SpFilterWorksheetNodesInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// The order of the parameters is important, as well as the SQL type
    /// </summary>
    public class SpFilterWorksheetNodesProfile: BaseProcedureProfile
    {
        public SpFilterWorksheetNodesProfile()
        {
            // @sheetSearchKey is NVarChar without a Size, so its length comes from the value, and
            // @sheetPatternSearch is Bit, which maps to a .NET bool; the other six parameters are
            // Int. The @outputType initializer starts on the line of the @mappedNodeId closing
            // brace, but it is still the eighth element.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@treeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@filterCompanyId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sheetSearchKey",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sheetPatternSearch",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@mappedNodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@outputType",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_GetNodesByDestinationNodeId]"; } }                // Important: is correct the name of store procedure here
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpFilterWorksheetNodesInput); } }
    }
}
