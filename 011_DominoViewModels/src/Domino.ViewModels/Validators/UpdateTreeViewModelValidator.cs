/*
 * Checks a tree being updated: its name needs at least 3 characters, with no upper limit unlike
 * the add validator, and its description may have up to 1000 characters.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class UpdateTreeViewModelValidator : AbstractValidator<TreeViewModel>
    {
        public UpdateTreeViewModelValidator()
        {
            RuleFor(u => u.Name).NotEmpty().WithErrorCode(ErrorCodes.RequiredTreeName).MinimumLength(3)
                .WithErrorCode(ErrorCodes.TreeNameIsIncorrect);
            RuleFor(u => u.Description).Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong);
        }
    }
}
