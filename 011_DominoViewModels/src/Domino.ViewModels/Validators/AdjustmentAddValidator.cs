/*
 * Validates a new adjustment with FluentValidation: title, period, tree and creation time are
 * required, and the description is capped at 1000 characters. A balance sheet is required only for
 * group companies whose tree type is not Standard. The creation-time rule calls
 * BetweenPeriodDates, which checks the time against the model's own period start and end dates.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    /// <summary>
    /// قوانین ثبت تعدیل جدید
    /// </summary>
    public class AdjustmentAddValidator : AbstractValidator<AdjustmentAddModel>
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public AdjustmentAddValidator()
        {
            // NotNull and NotEmpty share one error code, and the cascade stops at the first
            // failure, so a blank title never also reports a length error.
            RuleFor(a => a.Title)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotNull().WithErrorCode(ErrorCodes.RequiredTitle).WithMessage(ErrorCodes.RequiredTitle)
                .NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle).WithMessage(ErrorCodes.RequiredTitle)
                .Length(3, 100).WithErrorCode(ErrorCodes.TitleLength).WithMessage(ErrorCodes.TitleLength);

            RuleFor(a => a.PeriodId).NotEmpty()
                .WithMessage(ErrorCodes.RequiredPeriodId).WithErrorCode(ErrorCodes.RequiredPeriodId);

            RuleFor(a => a.Description)
                .Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong).WithMessage(ErrorCodes.DescriptionIsTooLong);

            RuleFor(a => a.TreeId)
                .NotEmpty().WithErrorCode(ErrorCodes.RequiredTreeId).WithMessage(ErrorCodes.RequiredTreeId);

            // Because of the cascade, the period-range check runs only when a non-empty time was
            // supplied.
            RuleFor(a => a.TimeCreated)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().WithErrorCode(ErrorCodes.RequiredCreatedDate).WithMessage(ErrorCodes.RequiredCreatedDate)
                .Must((model, createdDate) => BetweenPeriodDates(model, createdDate))
                .WithErrorCode(ErrorCodes.CreatedDateMustBeInPeriod).WithMessage(ErrorCodes.CreatedDateMustBeInPeriod);

            When(a => a.CompanyType == CompanyType.Group && a.TreeType != TreeType.Standard,
            () =>
                {
                    RuleFor(a => a.BalanceSheetId)
                        .NotEmpty().WithMessage(ErrorCodes.RequireBalanceSheetId).WithErrorCode(ErrorCodes.RequireBalanceSheetId);
                });
        }

        /// <summary>
        /// تاریخ ایجاد باید بین تاریخ شروع و پایان دوره مالی باشد
        /// </summary>
        public bool BetweenPeriodDates(AdjustmentAddModel model, System.DateTime createdDate)
        {
            var createdDateUTC = createdDate.RemoveUtcOffset();
            // Both sides are cut to .Date after the offset is removed, so both period ends are
            // inclusive. For a period of 1 Jan to 31 Dec, 31 Dec at 23:00 passes.
            return createdDateUTC.Date >= model.PeriodStartDate.Date && createdDateUTC.Date <= model.PeriodEndDate.Date;
        }
    }
}
