/*
 * Validates mapping rule view models: TreeId and Rule must be non-empty, and NodeId is required
 * only when AutoPlacement is off.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class MappingRuleViewModelValidator : AbstractValidator<RuleViewModel>
    {
        public MappingRuleViewModelValidator()
        {
            RuleFor(a => a.TreeId).NotEmpty().WithErrorCode(ErrorCodes.RequiredTreeId);
            RuleFor(a => a.Rule).NotEmpty().WithErrorCode(ErrorCodes.RuleCantBeEmpty);

            // With AutoPlacement set to true, an empty NodeId is accepted.
            When(a => !a.AutoPlacement, () =>
            {
                RuleFor(a => a.NodeId).NotEmpty().WithErrorCode(ErrorCodes.RequiredNodeId);
            });
        }
    }
}
