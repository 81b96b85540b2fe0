/*
 * Profiles [dbo].[SP_UpdateNodeValues], with SpUpdateNodeValuesInput as its input type and a
 * result-set count of 0.
 */
using Domino.DataLayer.ProcedureInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// update node values
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpUpdateNodeValuesProfile : BaseProcedureProfile
    {
        public SpUpdateNodeValuesProfile()
        {
            // Tree and period are Int scalars. @nodeValues is a table-valued parameter of type
            // [dbo].[SelectItem], the same table type the node CRUD profile uses for
            // @nodeCommonInfo, so many node values go in a single call.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@nodeValues", SqlDbType.Structured) { TypeName = "[dbo].[SelectItem]" }
            };
        }

        public override string Name => "[dbo].[SP_UpdateNodeValues]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpUpdateNodeValuesInput);
    }
}
