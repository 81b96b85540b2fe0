/*
 * Input for the path-nodes procedure: a period id, a list of node ids and a WithRoot flag.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetPathNodesInput : SpPeriodIdInput
    {
        public SpGetPathNodesInput()
        {
            // Starts empty, so the list is never null.
            this.NodeIdList = new List<DbIdListModel>();
        }

        public List<DbIdListModel> NodeIdList { get; set; }

        public bool WithRoot { get; set; }
    }
}
