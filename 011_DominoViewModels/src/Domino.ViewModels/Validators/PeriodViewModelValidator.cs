/*
 * Validates period view models: audit state, period state and period type must be non-null, and
 * Description is capped at 1000 characters.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class PeriodViewModelValidator : AbstractValidator<PeriodViewModel>
    {
        public PeriodViewModelValidator()
        {
            RuleFor(p => p.AuditState).NotNull().WithErrorCode(ErrorCodes.RequiredAuditState);
            RuleFor(p => p.PeriodState).NotNull().WithErrorCode(ErrorCodes.RequiredPeriodState);
            RuleFor(p => p.PeriodType).NotNull().WithErrorCode(ErrorCodes.RequiredPeriodType);
            // Length(0, 1000) accepts an empty or null Description, so only text over 1000
            // characters fails.
            RuleFor(p => p.Description).Length(0, 1000).WithErrorCode(ErrorCodes.DescriptionIsTooLong);
        }
    }
}
