/*
 * Input for the worksheet-nodes procedure. It holds period, tree, company and company type, then a
 * master node and level, search keys with pattern and code-only or name-only flags, file and
 * company filters, a node id list and the view type.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.CommonResource.Enums;
    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetWorksheetNodesInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        public SpGetWorksheetNodesInput()
        {
            // The only member initialised, so string members stay null and numbers stay zero
            // unless set.
            this.NodeIdList = new List<DbIdListModel>();
        }

        public int MasterNodeId { get; set; }

        public int Level { get; set; }

        public string SearchKey { get; set; }

        public int FilterFileId { get; set; }

        public int FilterCompanyId { get; set; }

        public bool JustConfirmed { get; set; }

        public List<DbIdListModel> NodeIdList { get; set; }

        public bool PatternSearch { get; set; }

        public bool SearchCodeOnly { get; set; }

        public bool SearchNameOnly { get; set; }

        public string SheetSearchKey { get; set; }

        public bool SheetPatternSearch { get; set; }

        public WorksheetView ViewType { get; set; }
    }
}
