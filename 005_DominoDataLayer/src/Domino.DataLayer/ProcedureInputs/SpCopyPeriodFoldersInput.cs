/*
 * Adds a Controllers id list to SpPeriodCopyUserIdInput for copying period folders.
 */
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCopyPeriodFoldersInput : SpPeriodCopyUserIdInput
    {
        /// <summary>
        /// list of item adjustments keys going to copy
        /// </summary>
        public List<DbIdListModel> Controllers { get; set; }

        /// <summary>
        /// The constructor does not create Controllers, so it stays null until a caller assigns a
        /// list.
        /// </summary>
        public SpCopyPeriodFoldersInput() : base()
        {
        }
    }
}
