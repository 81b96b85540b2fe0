/*
 * Describes how to call [dbo].[SP_GetNodeValues]. It declares a bit flag, two integers and two
 * table-valued id lists, reports a ResultSet of 1, and names SpGetNodeValuesInput as its input
 * type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodeValuesProfile : BaseProcedureProfile
    {
        public SpGetNodeValuesProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@isMapping",      SqlDbType = SqlDbType.Bit },
            new SqlParameter() { ParameterName = "@periodId",       SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@companyType",    SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@periodIdList",   SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            new SqlParameter() { ParameterName = "@nodeIdList",     SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" }
            };
        }

        public override string Name { get { return "[dbo].[SP_GetNodeValues]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetNodeValuesInput); } }
    }
}
