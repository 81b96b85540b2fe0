/*
 * Describes the call to [dbo].[Sp_ChecksOnTree]. It declares seven parameters by name and SQL
 * type, one result set, and SpChecksOnTreeInput as the input type. Unlike the other check
 * profiles, it has no @treeId or @companyType parameter. Nodes are named through @nodeId and two
 * table-valued lists, and a second period id is passed beside the first.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpChecksOnTreeProfile: BaseProcedureProfile
    {
        public SpChecksOnTreeProfile()
        {
            // @periodId and @currentPeriodId are separate integers, so two different periods can
            // be passed. @nodeIdList must match the [dbo].[IdListModel] table type and @nodeCodes
            // the [dbo].[SelectItem] table type, so each list has to be built against the columns
            // of its own type.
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
                    ParameterName = "@checkType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@currentPeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeIdList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeCodes",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[SelectItem]"
                }
            };
        }
        public override string Name { get { return "[dbo].[Sp_ChecksOnTree]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpChecksOnTreeInput); } }
    }
}
