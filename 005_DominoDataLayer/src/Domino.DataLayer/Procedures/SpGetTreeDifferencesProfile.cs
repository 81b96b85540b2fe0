/*
 * Describes how to call [dbo].[SP_GetTreeDifferences] with eleven scalar parameters and no
 * table-valued ones. It reports a ResultSet of 2 and names SpGetTreeDifferencesInput as its input
 * type. The search settings are declared twice, once for a reference side and once for a current
 * side.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    /// <summary>
    /// SP_GetTreeDifferences
    /// </summary>
    public class SpGetTreeDifferencesProfile : BaseProcedureProfile
    {
        public SpGetTreeDifferencesProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@treeId",   SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@periodId", SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@companyId", SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@userId",    SqlDbType = SqlDbType.NVarChar },
                new SqlParameter() { ParameterName = "@refSearchKey",          SqlDbType = SqlDbType.NVarChar },
                new SqlParameter() { ParameterName = "@currentSearchKey",      SqlDbType = SqlDbType.NVarChar },
                new SqlParameter() { ParameterName = "@refSearchType",         SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@currentSearchType",     SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@refPatternSearch",      SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@currentPatternSearch",  SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@conflict",              SqlDbType = SqlDbType.Bit },
            };
        }

        public override string Name { get { return "[dbo].[SP_GetTreeDifferences]"; } }
        /// <summary>
        /// SpGetMappingsProfile also reports 2. The other read profiles in this folder report 1,
        /// and the two integrate profiles report 0.
        /// </summary>
        public override int ResultSet { get { return 2; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetTreeDifferencesInput); } }
    }
}
