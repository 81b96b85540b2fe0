/*
 * Input for the node CRUD procedure: period, tree, company and user ids, an action type, DbNode
 * rows, node ids, and special and common info as DbValueConnection and DbSelectItem items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.CommonResource.Enums;
    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpNodeCrudInput : SpPeriodIdTreeIdCompanyIdUserIdInput
    {
        public SpNodeCrudInput()
        {
            // All four lists start empty, so any list left unfilled is empty rather than null.
            this.Nodes = new List<DbNode>();
            this.NodeIdList = new List<DbIdListModel>();
            this.NodeSpecialInfo = new List<DbValueConnection>();
            this.NodeCommonInfo = new List<DbSelectItem>();
        }

        public NodeActionType ActionType { get; set; }

        public List<DbNode> Nodes { get; set; }

        public List<DbIdListModel> NodeIdList { get; set; }

        public List<DbValueConnection> NodeSpecialInfo { get; set; }

        public List<DbSelectItem> NodeCommonInfo { get; set; }
    }
}
