/*
 * Validates a new period: audit state, period state, type, start and end are required, the end
 * must follow the start within one year, and non-root companies also need a group period. The end
 * order and the year span are custom predicates that both measure days with the DaysBetween
 * extension.
 */
using Domino.CommonResource.Constants;
using Domino.Utility.Extensions;
using FluentValidation;
using System;

namespace Domino.ViewModels.Validators
{
    public class PeriodAddValidator : AbstractValidator<PeriodAddModel>
    {
        public PeriodAddValidator()
        {
            RuleFor(p => p.AuditState).NotNull().WithErrorCode(ErrorCodes.RequiredAuditState);

            RuleFor(p => p.PeriodState).NotNull().WithErrorCode(ErrorCodes.RequiredPeriodState);
            RuleFor(p => p.PeriodType).NotNull().WithErrorCode(ErrorCodes.RequiredPeriodType);
            RuleFor(p => p.StartDate).Cascade(CascadeMode.StopOnFirstFailure).NotNull().WithErrorCode(ErrorCodes.RequiredStartDate)
                    .Must(YearDistance)
                    .WithErrorCode(ErrorCodes.UnacceptableDateDistance);
            RuleFor(p => p.TimeEnd).Cascade(CascadeMode.StopOnFirstFailure).NotNull().WithErrorCode(ErrorCodes.RequiredTimeEnd).Must(EndAfterStart).WithErrorCode(ErrorCodes.UnacceptableDateGroup);

            RuleFor(p => p.Description).Length(0, 1000).WithErrorCode(ErrorCodes.DescriptionIsTooLong);

            When(p => !p.IsRootCompany, () =>
            {
                RuleFor(p => p.GroupPeriod).NotEmpty().WithErrorCode(ErrorCodes.RequiredGroupPeriod);
            });
        }

        /// <summary>
        /// Passes only when DaysBetween from the model's start to endDate is above zero.
        /// </summary>
        public bool EndAfterStart(PeriodAddModel model, DateTime endDate)
        {
            var days = model.StartDate.DaysBetween(endDate);
            return days > 0;
        }

        /// <summary>
        /// Measures the model's stored start and end, using the validated start only to pick the
        /// limit: a start in a leap year allows 366 days, otherwise 365.
        /// </summary>
        public bool YearDistance(PeriodAddModel model, DateTime startDate)
        {
            var isLeapYear = startDate.IsLeapYear();
            var days = model.StartDate.DaysBetween(model.TimeEnd);
            if (!isLeapYear)
                return days <= 365;
            else
                return days <= 366;
        }
    }
}
