/*
 * Picks one of an adjustment auto item's two formulas by testing a condition, then evaluates the
 * chosen formula with the caller's account type. CalculateAmountAsync tests only the sign of the
 * left phrase, while CalculateBalanceAsync compares the left and right phrases using the item's
 * operator.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{

    public partial class NodeService : INodeService
    {
        async Task<decimal?> CalculateAmountAsync(AdjustmentItem item, AccountType accountType, InfoToCalculateModel info)
        {
            var autoItem = item.AdjustmentAutoItem;
            // The left phrase is read as coding accounts only for operator Code_3083; any other
            // operator reads it as aggregated accounts.
            var leftAccountType = autoItem.ConditionalOperator ==
                                 ConditionalOperator.Code_3083
                                 ? AccountType.CodingAccount
                                 : AccountType.AggregatedAccount;
            var leftValue = await ComputeAccountBalanceAsync(autoItem.LeftSidePhrase, leftAccountType, info);

            // A zero left value counts as true and selects IfTrueFormula; RightSidePhrase is never
            // read in this method.
            if (leftValue >= 0)
            {
                var result = await ComputeAccountBalanceAsync(autoItem.IfTrueFormula, accountType, info);
                return result;
            }
            else
            {
                var result = await ComputeAccountBalanceAsync(autoItem.IfFalseFormula, accountType, info);
                return result;
            }
        }
        async Task<decimal?> CalculateBalanceAsync(AdjustmentItem item, AccountType accountType, InfoToCalculateModel info)
        {
            var autoItem = item.AdjustmentAutoItem;
            // Both sides are evaluated with AccountType.None, whatever account type the caller
            // passed.
            var leftValue = await ComputeAccountBalanceAsync(autoItem.LeftSidePhrase, AccountType.None, info);
            var rightValue = await ComputeAccountBalanceAsync(autoItem.RightSidePhrase, AccountType.None, info);
            var isTrue = FormulaCalculator.IsConditionTrue(leftValue.ToString(),
                            rightValue.ToString(),
                            autoItem.ConditionalOperator.GetResourceField().Name);
            // When the comparison cannot be decided, the result is null and neither formula is
            // evaluated.
            if (isTrue == null)
                return null;
            if (isTrue.Value)
            {
                var result = await ComputeAccountBalanceAsync(autoItem.IfTrueFormula, accountType, info);
                return result;
            }
            else
            {
                var result = await ComputeAccountBalanceAsync(autoItem.IfFalseFormula, accountType, info);
                return result;
            }
        }

    }
}
