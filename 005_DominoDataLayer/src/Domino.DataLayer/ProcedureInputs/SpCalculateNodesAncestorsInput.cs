using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while calculate nodes ancestors
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCalculateNodesAncestorsInput : SpPeriodIdTreeIdInput
    {
        /// <summary>
        /// NodeIdList starts empty, so it is never null after construction. With no ids added, it
        /// carries an empty list.
        /// </summary>
        public SpCalculateNodesAncestorsInput()
        {
            NodeIdList = new List<DbIdListModel>();
        }

        /// <summary>
        /// a list of ids representing nodes whose ancestors must be found
        /// </summary>
        public List<DbIdListModel> NodeIdList { get; set; }
    }
}
