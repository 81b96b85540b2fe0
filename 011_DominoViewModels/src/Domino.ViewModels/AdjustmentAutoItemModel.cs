/*
 * Holds the parts of an automatic formula: either one base formula, or a condition made of an
 * operator and two side phrases with formulas for the true and false outcomes.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentAutoItemModel : IAdjustmentAutoItemModel
    {
        public int AdjustmentItemId { get; set; }
        public bool IsConditional { get; set; }
        public ConditionalOperator ConditionalOperator { get; set; }
        public string LeftSidePhrase { get; set; }
        public string RightSidePhrase { get; set; }
        public string BaseFormula { get; set; }
        public string IfTrueFormula { get; set; }
        public string IfFalseFormula { get; set; }
    }
}
