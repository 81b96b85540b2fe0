/*
 * Validates a new balance sheet: it needs a period and a name of 3 to 100 characters, and any
 * description is capped at 1000 characters.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class SheetAddValidator : AbstractValidator<BalanceSheetAddModel>
    {
        public SheetAddValidator()
        {
            // A missing name reports only RequiredTitle, since the length check is then skipped.
            RuleFor(a => a.Name).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle)
                .Length(3, 100).WithErrorCode(ErrorCodes.TitleLength);
            RuleFor(a => a.PeriodId).NotEmpty().WithErrorCode(ErrorCodes.RequiredPeriodId);
            RuleFor(a => a.Description).Length(0, 1000).WithErrorCode(ErrorCodes.DescriptionIsTooLong);
        }
    }
}
