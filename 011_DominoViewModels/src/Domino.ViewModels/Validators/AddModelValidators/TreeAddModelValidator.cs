/*
 * Checks a new tree before it is added: a name of 3 to 100 characters, a pattern value from 5 to
 * 24, a description of at most 1000 characters and a tree type. An account type is required only
 * for financial, accounting-code and category trees.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;

namespace Domino.ViewModels.Validators.AddModelValidators
{
    public class TreeAddModelValidator : AbstractValidator<TreeAddModel>
    {
        public TreeAddModelValidator()
        {
            RuleFor(u => u.Name).NotEmpty().WithErrorCode(ErrorCodes.RequiredTreeName).Length(3, 100)
                .WithErrorCode(ErrorCodes.TreeNameIsIncorrect);
            // A zero Pattern fails both NotEmpty and the lower bound. A 4 or a 25 fails only one
            // bound, and both bounds report PatternNotCorrect.
            RuleFor(u => u.Pattern).NotEmpty().WithErrorCode(ErrorCodes.RequiredTreeCode).GreaterThanOrEqualTo(5).WithErrorCode(ErrorCodes.PatternNotCorrect).LessThanOrEqualTo(24).WithErrorCode(ErrorCodes.PatternNotCorrect);
            RuleFor(u => u.Description).Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong);
            RuleFor(u => u.TreeType).NotNull().WithErrorCode(ErrorCodes.RequiredTreeType);
            RuleFor(u => u.AccountType).NotEmpty().WithErrorCode(ErrorCodes.RequiredAccountType).When(u => u.TreeType == TreeType.Financial || u.TreeType == TreeType.AccountingCode || u.TreeType == TreeType.Category);
        }
    }
}
