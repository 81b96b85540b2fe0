/*
 * Describes how to call [dbo].[SP_GetPathNodes] with a table-valued node id list, a bit flag and a
 * period id. It reports a ResultSet of 1 and names SpGetPathNodesInput as its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetPathNodesProfile : BaseProcedureProfile
    {

        public SpGetPathNodesProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@nodeIdList",          SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            new SqlParameter() { ParameterName = "@withRoot",            SqlDbType = SqlDbType.Bit},
            new SqlParameter() { ParameterName = "@periodId",            SqlDbType = SqlDbType.Int }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetPathNodes]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetPathNodesInput); } }
    }
}
