/*
 * Input for the formula node-values procedure. It holds period and company type, a cash-flow flag
 * and tree id, and four id lists, with integrated nodes held as DbGroupNodeUpdate items rather
 * than plain ids.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetNodeValuesForFormulaInput : SpPeriodIdCompanyTypeInput
    {
        public SpGetNodeValuesForFormulaInput()
        {
            // All four lists start empty, so a caller fills only the ones it needs and none is
            // null.
            this.MappingNodeIdList = new List<DbIdListModel>();
            this.IntegratedNodeIdList = new List<DbGroupNodeUpdate>();
            this.FormulaNodeIdList = new List<DbIdListModel>();
            this.DestNodeIdList = new List<DbIdListModel>();
        }

        public bool IsCashFlowTree { get; set; }

        public int CashFlowTreeId { get; set; }

        public List<DbIdListModel> MappingNodeIdList { get; set; }

        public List<DbGroupNodeUpdate> IntegratedNodeIdList { get; set; }

        public List<DbIdListModel> FormulaNodeIdList { get; set; }

        public List<DbIdListModel> DestNodeIdList { get; set; }
    }
}
