/*
 * Holds formula text for a possibly conditional calculation: left and right side phrases, base,
 * if-true and if-false formulas, and a list of invalid codes.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface IConditionalFormulaHolder
    {
        bool IsConditional { get; set; }
        string LeftSidePhrase { get; set; }
        string RightSidePhrase { get; set; }
        string BaseFormula { get; set; }
        string IfTrueFormula { get; set; }
        string IfFalseFormula { get; set; }
        List<string> InvalidCodes { get; set; }
    }
}
