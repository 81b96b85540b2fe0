using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used when going to checks on consolidated nodes before delete
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCheckConsolidatedNodeBeforeDeleteInput : SpPeriodIdCompanyIdTypeInput
    {
        /// <summary>
        /// Companies is created after the base constructor runs, so the list of selected companies
        /// starts empty rather than null.
        /// </summary>
        public SpCheckConsolidatedNodeBeforeDeleteInput() : base()
        {
            Companies = new List<DbIdListModel>();
        }

        /// <summary>
        /// list of selected companies
        /// </summary>
        public List<DbIdListModel> Companies { get; set; }
    }
}
