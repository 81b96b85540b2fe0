/*
 * Describes [dbo].[SP_GetListOfEntities]: a table-valued id list, an Int entity type, a period id,
 * a table-valued code list and a parent id, with the input type SpGetListOfEntitiesInput. It is
 * the only profile here that sets MaxResultSet and leaves ResultSet to the base class.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpGetListOfEntitiesProfile: BaseProcedureProfile
    {
        public SpGetListOfEntitiesProfile()
        {
            // MaxResultSet is an inherited member assigned before Parameters, not an override.
            // ResultSet is not overridden in this class.
            MaxResultSet = 1;
            // @idList uses [dbo].[IdListModel] and @codeList uses [dbo].[TextListModel], so these
            // two table-valued parameters have different row types.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@idList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@entityType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@codeList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[TextListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@parentId",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_GetListOfEntities]"; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpGetListOfEntitiesInput); } }
    }
}
