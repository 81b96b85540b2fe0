/*
 * Carries a node and the nodes its formula refers to, for checking formulas for dependency loops;
 * NodeInFormula starts as an empty list.
 */
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Use to check node formulas for dependency-loops
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCheckFormulasForLoopInput : SpPeriodIdCompanyIdTypeInput
    {
        public SpCheckFormulasForLoopInput() : base()
        {
            NodeInFormula = new List<DbFormulaNode>();
            // JustFinal defaults to true, so a caller must set it to false explicitly to check
            // more than final formulas.
            JustFinal = true;
        }

        public int NodeId { get; set; }
        public List<DbFormulaNode> NodeInFormula { get; set; }
        public bool JustFinal { get; set; }
        public int TargetCompany { get; set; }
    }
}
