using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Procedure input class for SP_ChecksOnTree procedure
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpChecksOnTreeInput : SpPeriodIdCompanyIdInput
    {
        /// <summary>
        /// Both lists start empty after the base constructor. CheckType, NodeId and CurrentPeriodId
        /// keep their zero defaults. NodeCodes holds DbSelectItem entries rather than plain ids.
        /// </summary>
        public SpChecksOnTreeInput() : base()
        {
            NodeIdList = new List<DbIdListModel>();
            NodeCodes = new List<DbSelectItem>();
        }

        /// <summary>
        /// check function id in SP side with specified checking type
        /// </summary>
        public TreeCheckType CheckType { get; set; }

        /// <summary>
        /// selected node id to perform checks
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// current period Id the user is accessing
        /// </summary>
        public int CurrentPeriodId { get; set; }

        /// <summary>
        /// list of selected nodes to perform checks
        /// </summary>
        public List<DbIdListModel> NodeIdList { get; set; }

        /// <summary>
        /// list of selected node codes to fill cash-flow
        /// </summary>
        public List<DbSelectItem> NodeCodes { get; set; }
    }
}
