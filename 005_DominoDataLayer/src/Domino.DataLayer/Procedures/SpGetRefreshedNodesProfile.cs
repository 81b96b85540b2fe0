/*
 * Describes how to call [dbo].[SP_GetRefreshedNodes] with nine parameters: two table-valued id
 * lists, three integers and four bit flags. It reports a ResultSet of 1 and names
 * SpGetRefreshedNodesInput as the input type. Only names and SQL types are fixed here.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetRefreshedNodesProfile : BaseProcedureProfile
    {

        public SpGetRefreshedNodesProfile()
        {
            Parameters = new[] {
                 new SqlParameter() { ParameterName = "@nodes",           SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                 new SqlParameter() { ParameterName = "@companyType",     SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@periodId",        SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@treeId",          SqlDbType = SqlDbType.Int },
                 new SqlParameter() { ParameterName = "@withAncestors",   SqlDbType = SqlDbType.Bit },
                 new SqlParameter() { ParameterName = "@withDescendents", SqlDbType = SqlDbType.Bit },
                 new SqlParameter() { ParameterName = "@withEffecteds",   SqlDbType = SqlDbType.Bit },
                 new SqlParameter() { ParameterName = "@formulaUpdatedNodes", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                 new SqlParameter() { ParameterName = "@masterBranch",       SqlDbType = SqlDbType.Bit }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetRefreshedNodes]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetRefreshedNodesInput); } }
    }
}
