/*
 * Input for the tree change-count procedure: period, company and user ids plus a list of tree ids.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetTreeChangeCountInput : SpPeriodIdCompanyIdUserIdInput
    {
        public SpGetTreeChangeCountInput()
        {
            // Starts empty, so it is never null.
            this.Trees = new List<DbIdListModel>();
        }

        public List<DbIdListModel> Trees { get; set; }
    }
}
