/*
 * Validates node view models by including the node-add rules. Root nodes without a ParentId need a
 * Pattern from 5 to 24. NodeType is always required, and balance-sheet detail nodes need a defined
 * CashFlowCalculation.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class TreeViewModelValidator : AbstractValidator<NodeViewModel>
    {
        public TreeViewModelValidator()
        {
            Include(new NodeAddValidator());

            When(a => !a.ParentId.HasValue, () =>
              {
                  // StopOnFirstFailure makes an empty Pattern report only RequiredPattern, and a
                  // value of 3 fails the lower bound without reaching the upper check.
                  RuleFor(t => t.Pattern).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredPattern)
            .GreaterThanOrEqualTo(5).WithErrorCode(ErrorCodes.PatternNotCorrect).LessThanOrEqualTo(24).WithErrorCode(ErrorCodes.PatternNotCorrect);
              });

            RuleFor(t => t.NodeType).NotNull().WithErrorCode(ErrorCodes.RequiredNodeType);

            When(a => a.TreeType == TreeType.BalanceSheet && a.NodeType == NodeType.Details, () =>
              {
                  RuleFor(a => a.CashFlowCalculation).NotEqual(CashFlowCalculation.Undefined).WithErrorCode(ErrorCodes.RequiredCashFlowCalculation);
              });
        }
    }
}
