/*
 * Input for refreshing cash-flow node values: period and tree ids plus a list of node ids.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpRefreshCashFlowNodeValuesInput : SpPeriodIdTreeIdInput
    {
        public SpRefreshCashFlowNodeValuesInput()
        {
            // Starts empty, so it is never null.
            this.NodeIdList = new List<DbIdListModel>();
        }

        public List<DbIdListModel> NodeIdList { get; set; }
    }
}
