/*
 * Describes how to call [dbo].[SP_FilterTreeRoots], whose name differs from the class name. It
 * takes two integers, three table-valued filter lists and two bit flags, reports a ResultSet of 1,
 * and names SpGetTreeListInput as its input type.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetTreeListProfile : BaseProcedureProfile
    {
        public SpGetTreeListProfile()
        {
            Parameters = new[] {
                new SqlParameter() { ParameterName = "@periodId",   SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@companyId", SqlDbType = SqlDbType.Int },
                new SqlParameter() { ParameterName = "@valueTypes",   SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                new SqlParameter() { ParameterName = "@assignmentTypes", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                new SqlParameter() { ParameterName = "@treeTypes", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
                new SqlParameter() { ParameterName = "@completeOutput", SqlDbType = SqlDbType.Bit },
                new SqlParameter() { ParameterName = "@justInherited", SqlDbType = SqlDbType.Bit },

            };
        }

        public override string Name { get { return "[dbo].[SP_FilterTreeRoots]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetTreeListInput); } }
    }
}
