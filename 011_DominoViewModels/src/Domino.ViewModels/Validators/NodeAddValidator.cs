/*
 * Validates a new node: its name must be present and 3 to 100 characters long, and its description
 * at most 1000 characters.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class NodeAddValidator : AbstractValidator<NodeAddModel>
    {
        public NodeAddValidator()
        {
            // A missing name reports only RequiredTitle, because the cascade stops before the
            // length check.
            RuleFor(t => t.Name).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle)
                .Length(3, 100).WithErrorCode(ErrorCodes.TitleLength);
            RuleFor(t => t.Description).Length(0, 1000).WithErrorCode(ErrorCodes.DescriptionIsTooLong);
        }
    }
}
