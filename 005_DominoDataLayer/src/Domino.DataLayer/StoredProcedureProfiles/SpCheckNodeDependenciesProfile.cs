/*
 * Describes the call to [dbo].[SP_CheckNodeDependencies]. The constructor declares six parameters
 * by name and SQL type only. The overrides give the procedure name, one result set, the fact that
 * input is expected, and SpCheckNodeDependenciesInput as its type.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCheckNodeDependenciesProfile: BaseProcedureProfile
    {
        public SpCheckNodeDependenciesProfile()
        {
            // The first four parameters have the same names, types and order as in
            // SpCheckLoopInAddedFormulaProfile. After them come the integer @checkItem and @nodes,
            // a table-valued parameter whose value must fit the [dbo].[IdListModel] table type.
            // Sp_ChecksOnTree uses that same type for its node id list, and
            // SP_CopyPeriodAdjustments uses it for its excluded items.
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
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@checkItem",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodes",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CheckNodeDependencies]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCheckNodeDependenciesInput); } }
    }
}
