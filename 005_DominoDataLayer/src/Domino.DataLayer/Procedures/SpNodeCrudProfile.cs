/*
 * Describes the call to the stored procedure [dbo].[Sp_NodeCrud]: its name, its nine SQL
 * parameters, a result-set count of 1 and SpNodeCrudInput as its input type. Four of the
 * parameters are table-valued. @userId is NVarChar and the remaining scalars are Int.
 */
using Domino.DataLayer.ProcedureInputs;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// a node operation controller
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpNodeCrudProfile : BaseProcedureProfile
    {
        public SpNodeCrudProfile()
        {
            // SQL Server rejects the call unless each Structured parameter's TypeName matches a
            // table type declared in the database.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@actionType", SqlDbType.Int),
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@nodes", SqlDbType.Structured) { TypeName = "[dbo].[Node]" },
                new SqlParameter("@nodeIdList", SqlDbType.Structured) { TypeName = "[dbo].[IdListModel]" },
                new SqlParameter("@nodeSpecialInfo", SqlDbType.Structured) { TypeName = "[dbo].[ValueConnection]" },
                new SqlParameter("@nodeCommonInfo", SqlDbType.Structured) { TypeName = "[dbo].[SelectItem]" },
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@companyId", SqlDbType.Int),
                new SqlParameter("@userId", SqlDbType.NVarChar)
            };
        }

        public override string Name => "[dbo].[Sp_NodeCrud]";
        public override int ResultSet => 1;
        public override bool HasInput => true;
        public override System.Type InputDataType => typeof(SpNodeCrudInput);
    }
}
