/*
 * Read-write contract for an item identified by AdjustmentItemId that holds a BaseFormula, an
 * IsConditional flag, LeftSidePhrase and RightSidePhrase joined by a ConditionalOperator, and
 * IfTrueFormula and IfFalseFormula.
 */
using Domino.CommonResource.Enums;

namespace Domino.CommonResource.Contracts
{
    public interface IAdjustmentAutoItemModel
    {
        int AdjustmentItemId { get; set; }

        bool IsConditional { get; set; }

        ConditionalOperator ConditionalOperator { get; set; }

        string LeftSidePhrase { get; set; }
        string RightSidePhrase { get; set; }

        string BaseFormula { get; set; }
        string IfTrueFormula { get; set; }
        string IfFalseFormula { get; set; }
    }
}
