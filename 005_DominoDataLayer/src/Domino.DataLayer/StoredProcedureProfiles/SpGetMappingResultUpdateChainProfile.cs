/*
 * Describes [dbo].[SP_GetUpdateChainAfterMappingResultChange]: Int period, tree and company ids
 * followed by a table-valued @codesInFormulas list of type [dbo].[TextListModel]. It has a
 * result-set setting of 1 and the input type SpGetMappingResultUpdateChainInput. The class name is
 * shorter than the procedure name; the Name string is what identifies the procedure.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;

namespace Domino.DataLayer.Procedures
{
    public class SpGetMappingResultUpdateChainProfile : BaseProcedureProfile
    {
        public SpGetMappingResultUpdateChainProfile()
        {
            // @periodId comes first here, ahead of @treeId, unlike the tree-first order in the
            // mapping-balance profile. The codes list holds text rows, not ids.
            Parameters = new[]
            {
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
                    ParameterName = "@companyId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@codesInFormulas",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[TextListModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_GetUpdateChainAfterMappingResultChange]"; } }                // Important: is correct the name of store procedure here
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpGetMappingResultUpdateChainInput); } }
    }
}
