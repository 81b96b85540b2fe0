/*
 * Describes how to call [dbo].[SP_IntegrateMappingTrees]. It takes a period id, a company id, an
 * NVarChar user id and two table-valued company lists. It reports a ResultSet of 0 and names
 * SpIntegrateMappingTreesInput as its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    /// <summary>
    /// SP_IntegrateMappingTrees
    /// </summary>
    public class SpIntegrateMappingTreesProfile : BaseProcedureProfile
    {
        public SpIntegrateMappingTreesProfile()
        {
            Parameters = new[] {
                 new SqlParameter() { ParameterName = "@periodId",        SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@companyId",       SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@userId",          SqlDbType = SqlDbType.NVarChar},
                 new SqlParameter() { ParameterName = "@companiesToAdd",  SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                 new SqlParameter() { ParameterName = "@companiesToDelete", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" }
            };
        }

        public override string Name { get { return "[dbo].[SP_IntegrateMappingTrees]"; } }
        /// <summary>
        /// ResultSet is 0 here and in SpIntegrateSubTreesProfile, unlike the read profiles in this
        /// folder, which report 1 or 2.
        /// </summary>
        public override int ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpIntegrateMappingTreesInput); } }
    }
}
