using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// The procedure input used in SP_NodeWorksheetTrials while filtering worksheet nodes
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpFilterWorksheetNodesInput : SpPeriodIdTreeIdInput
    {
        /// <summary>
        /// node id
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// searching for nodes on a specified company
        /// </summary>
        public int FilterCompanyId { get; set; }

        /// <summary>
        /// key for filtering nodes
        /// </summary>
        public string SheetSearchKey { get; set; }

        /// <summary>
        /// is search key a pattern?
        /// </summary>
        public bool SheetPatternSearch { get; set; }

        /// <summary>
        /// used to search if a node is going to display of not
        /// </summary>
        public int MappedNodeId { get; set; }

        /// <summary>
        /// filter block structure type
        /// </summary>
        public WorksheetTrialInfoType OutputType { get; set; }
    }
}
