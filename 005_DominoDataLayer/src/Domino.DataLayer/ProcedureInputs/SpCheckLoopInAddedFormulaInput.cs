using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used to check if added formulas cause loop
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCheckLoopInAddedFormulaInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        /// <summary>
        /// JustFinal defaults to true rather than the usual false, so checking every formula needs
        /// an explicit false. ItemFormulas starts empty.
        /// </summary>
        public SpCheckLoopInAddedFormulaInput() : base()
        {
            ItemFormulas = new List<DbFormulaCheckModel>();
            JustFinal = true;
        }

        /// <summary>
        /// just final formulas will be checked?
        /// </summary>
        public bool JustFinal { get; set; }

        /// <summary>
        /// The formula information
        /// </summary>
        public List<DbFormulaCheckModel> ItemFormulas { get; set; }
    }
}
