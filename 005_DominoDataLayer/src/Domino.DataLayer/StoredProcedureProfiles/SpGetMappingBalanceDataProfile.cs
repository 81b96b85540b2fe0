/*
 * Describes [dbo].[SP_MappingBalanceData], with twelve parameters, a result-set setting of 2 and
 * the input type SpGetMappingBalanceDataInput. Tree, sheet and period ids set the scope. A
 * showMapped flag, a search key with a pattern-search flag, a table-valued list of forbidden keys
 * and a filter type do the filtering. Skip and take do the paging, and an NVarChar sortBy with an
 * Int sortDirection set the order. Like the node-formulas profile, the file imports no System
 * namespace and so writes System.Type and int.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;

namespace Domino.DataLayer.Procedures
{
    public class SpGetMappingBalanceDataProfile: BaseProcedureProfile
    {
        public SpGetMappingBalanceDataProfile()
        {
            // Types by parameter: @showMapped and @patternSearch are Bit; @searchKey and @sortBy
            // are NVarChar without a Size, so their length comes from the value; @forbiddenKeys is
            // Structured with the table type [dbo].[TextListModel]. The remaining seven are Int:
            // treeId, sheetId, periodId, skip, take, sortDirection and filterType.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@treeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sheetId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@showMapped",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@searchKey",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@forbiddenKeys",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[TextListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@patternSearch",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@skip",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@take",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sortBy",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sortDirection",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@filterType",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_MappingBalanceData]"; } } // Important: Is correct the name of store procedure here
        /// <summary>
        /// Returns 2, one of three profiles here with that setting, along with the excluded-tree
        /// copy and the report-template copy.
        /// </summary>
        public override int ResultSet { get { return 2; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpGetMappingBalanceDataInput); } }
    }
}
