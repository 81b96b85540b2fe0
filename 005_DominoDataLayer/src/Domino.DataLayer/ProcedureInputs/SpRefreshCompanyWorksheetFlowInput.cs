/*
 * Input for refreshing a company worksheet: period, tree, company and user ids plus node updates
 * as DbCompanyNodeUpdate items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpRefreshCompanyWorksheetFlowInput : SpPeriodIdTreeIdCompanyIdUserIdInput
    {
        public SpRefreshCompanyWorksheetFlowInput()
        {
            // Starts empty, so it is never null.
            this.NodeUpdates = new List<DbCompanyNodeUpdate>();
        }

        public List<DbCompanyNodeUpdate> NodeUpdates { get; set; }
    }
}
