/*
 * Input for the node-values procedure: period and company type, a mapping flag, and lists of node
 * ids and period ids.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetNodeValuesInput : SpPeriodIdCompanyTypeInput
    {
        public SpGetNodeValuesInput()
        {
            // Both lists start empty rather than null.
            this.NodeIdList = new List<DbIdListModel>();
            this.PeriodIdList = new List<DbIdListModel>();
        }

        public bool IsMapping { get; set; }

        public List<DbIdListModel> NodeIdList { get; set; }

        public List<DbIdListModel> PeriodIdList { get; set; }
    }
}
