/*
 * Profiles [dbo].[SP_RefreshCashFlowNodeValues], with SpRefreshCashFlowNodeValuesInput as its
 * input type and a result-set count of 0.
 */
using Domino.DataLayer.ProcedureInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// refresh cash flow nodes values
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRefreshCashFlowNodeValuesProfile : BaseProcedureProfile
    {
        public SpRefreshCashFlowNodeValuesProfile()
        {
            // Period and tree are Int scalars. @nodeIdList is a table-valued parameter of type
            // [dbo].[IdListModel], the same table type the node CRUD profile uses for its id list,
            // so several node ids go in one call.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@nodeIdList", SqlDbType.Structured) { TypeName = "[dbo].[IdListModel]" }
            };
        }

        public override string Name => "[dbo].[SP_RefreshCashFlowNodeValues]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpRefreshCashFlowNodeValuesInput);
    }
}
