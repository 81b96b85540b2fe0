using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while checking node operations before delete
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCheckNodeBeforeDeleteInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        /// <summary>
        /// Nodes starts empty. JustFirst is left false, so by default every problem is reported,
        /// not only the first one.
        /// </summary>
        public SpCheckNodeBeforeDeleteInput() : base()
        {
            Nodes = new List<DbIdListModel>();
        }
        /// <summary>
        /// just one of the problems need to be reported
        /// </summary>
        public bool JustFirst { get; set; }

        /// <summary>
        /// list of nodes id need to be checked
        /// </summary>
        public List<DbIdListModel> Nodes { get; set; }
    }
}
