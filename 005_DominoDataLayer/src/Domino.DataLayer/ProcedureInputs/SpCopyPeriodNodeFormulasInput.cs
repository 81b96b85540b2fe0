using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// used while copying node formulas
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCopyPeriodNodeFormulasInput : SpPeriodCopyInput
    {
        /// <summary>
        /// ExcludedFormulas starts empty and RemovePreFormulas stays false. By default no formula
        /// is ignored and pre-formulas in the destination period stay.
        /// </summary>
        public SpCopyPeriodNodeFormulasInput() : base()
        {
            ExcludedFormulas = new List<DbSelectItem>();
        }

        /// <summary>
        /// determine if going to remove pre-formulas from destination period
        /// </summary>
        public bool RemovePreFormulas { get; set; }

        /// <summary>
        /// list of formulas need to be ignored
        /// </summary>
        public List<DbSelectItem> ExcludedFormulas { get; set; }
    }
}
