using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// used while copying period fsas
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCopyPeriodAdjustmentsInput : SpPeriodCopyUserIdFoldersInput
    {
        /// <summary>
        /// ExcludedAdjustmentItems starts empty, so by default no item adjustment is left out of
        /// the copy.
        /// </summary>
        public SpCopyPeriodAdjustmentsInput()
        {
            ExcludedAdjustmentItems = new List<DbIdListModel>();
        }

        /// <summary>
        /// item adjustments going to ignore from copying
        /// </summary>
        public List<DbIdListModel> ExcludedAdjustmentItems { get; set; }
    }
}
