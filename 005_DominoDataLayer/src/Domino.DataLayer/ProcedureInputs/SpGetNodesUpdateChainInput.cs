using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used when call SP_GetNodesUpdateChain
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetNodesUpdateChainInput : SpPeriodIdCompanyIdTypeInput
    {
        /// <summary>
        /// JustFinal defaults to true, so finding every formula needs an explicit false. Nodes
        /// starts as an empty list of starting nodes.
        /// </summary>
        public SpGetNodesUpdateChainInput() : base()
        {
            Nodes = new List<DbSelectItem>();
            JustFinal = true;
        }

        /// <summary>
        /// determined if just final formula need to be found?
        /// </summary>
        public bool JustFinal { get; set; }

        /// <summary>
        /// list of initial nodes of related chain
        /// </summary>
        public List<DbSelectItem> Nodes { get; set; }
    }
}
