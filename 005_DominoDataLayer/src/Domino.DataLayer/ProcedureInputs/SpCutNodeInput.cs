using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while executes cutting a node under another one
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCutNodeInput : SpPeriodIdInput
    {
        /// <summary>
        /// changing node id
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// the new relative root id
        /// </summary>
        public int NewParent { get; set; }

        /// <summary>
        /// the old relative root id
        /// </summary>
        public int OldParent { get; set; }
    }
}
