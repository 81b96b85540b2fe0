/*
 * Input for computing an automatic item value. It holds a base formula and, when IsConditional is
 * set, an operator that compares the left and right phrases to choose between the true and false
 * formulas. Company, category and reference-period context come with it.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AutoItemValueRequirement
    {
        public int AutoAmendmentId { get; set; }
        public bool IsConditional { get; set; }
        public ConditionalOperator ConditionalOperator { get; set; }
        public string LeftSidePhrase { get; set; }
        public string RightSidePhrase { get; set; }
        public string BaseFormula { get; set; }
        public string IfTrueFormula { get; set; }
        public string IfFalseFormula { get; set; }
        public CompanyType CompanyType { get; set; }
        public int CreatedByCategoryId { get; set; }
        public int CompanyId { get; set; }
        public int ReferencePeriod { get; set; }
    }
}
