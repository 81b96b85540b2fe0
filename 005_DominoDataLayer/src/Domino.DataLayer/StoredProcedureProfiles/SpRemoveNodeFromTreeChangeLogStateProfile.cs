/*
 * Describes the call to [dbo].[SP_RemoveNodeFromTreeChangeLogState]. It takes integer period, tree
 * and company ids, uses the shared SpPeriodIdTreeIdCompanyIdInput as input type, and declares a
 * result-set count of 0.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// حذف حالت های پاسخ داده شده تغییرات درخت یک شرکت در دوره
    /// </summary>
    public class SpRemoveNodeFromTreeChangeLogStateProfile : BaseProcedureProfile
    {
        public SpRemoveNodeFromTreeChangeLogStateProfile()
        {
            // The order is period, tree, company. This is the same order as SP_CopyNewTree,
            // without its user id.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter { ParameterName = "@periodId", SqlDbType = System.Data.SqlDbType.Int },
                new System.Data.SqlClient.SqlParameter { ParameterName = "@treeId", SqlDbType = System.Data.SqlDbType.Int },
                new System.Data.SqlClient.SqlParameter { ParameterName = "@companyId", SqlDbType = System.Data.SqlDbType.Int }
            };
        }
        public override string Name { get { return "[dbo].[SP_RemoveNodeFromTreeChangeLogState]"; } }
        /// <summary>
        /// This is 0, as for SP_CopyNewTree and SP_CopyPeriodBalanceSheets.
        /// </summary>
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpPeriodIdTreeIdCompanyIdInput); } }
    }
}
