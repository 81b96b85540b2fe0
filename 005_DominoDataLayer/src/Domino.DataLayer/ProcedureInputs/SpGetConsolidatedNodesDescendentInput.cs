using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used for getting children nodes of particular node
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetConsolidatedNodesDescendentInput : SpPeriodIdInput
    {
        /// <summary>
        /// Masters starts empty. ConsolidateCompany is not set here and stays zero until a caller
        /// provides the consolidated company id.
        /// </summary>
        public SpGetConsolidatedNodesDescendentInput() : base()
        {
            Masters = new List<DbIdListModel>();
        }

        /// <summary>
        /// id of master nodes
        /// </summary>
        public List<DbIdListModel> Masters { get; set; }

        /// <summary>
        /// id of consolidated company
        /// </summary>
        public int ConsolidateCompany { get; set; }
    }
}
