/*
 * Same shape as the company worksheet refresh input, but with node updates as DbGroupNodeUpdate
 * items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpRefreshGroupWorksheetFlowInput : SpPeriodIdTreeIdCompanyIdUserIdInput
    {
        public SpRefreshGroupWorksheetFlowInput()
        {
            // Starts empty, so it is never null.
            this.NodeUpdates = new List<DbGroupNodeUpdate>();
        }

        public List<DbGroupNodeUpdate> NodeUpdates { get; set; }
    }
}
