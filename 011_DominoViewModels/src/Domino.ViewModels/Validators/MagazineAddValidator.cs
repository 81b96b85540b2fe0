/*
 * Validates a new magazine. A period and a title of 3 to 100 characters are required, and a normal
 * multi-period magazine without automatic comparatives must list one comparative period for each
 * extra period.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class MagazineAddValidator : AbstractValidator<MagazineAddModel>
    {
        public MagazineAddValidator()
        {
            RuleFor(a => a.PeriodId).NotEmpty().WithErrorCode(ErrorCodes.RequiredPeriodId);
            // StopOnFirstFailure means an empty title reports only RequiredMagazineTitle, not
            // TitleLength as well.
            RuleFor(a => a.Title).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredMagazineTitle).Length(3, 100).WithErrorCode(ErrorCodes.TitleLength);

            When(a => (a.PeriodsCount > 1 && a.MagazineType == MagazineType.Normal && !a.AutoSetComparatives), () => ComparativePropertiesValidator());
        }

        public bool CompatiblePeriodCount(MagazineAddModel model, int periodsCount)
        {
            // Must passes the model and its PeriodsCount here, so a PeriodsCount of 3 needs
            // exactly 2 comparative periods.
            return model.ComparativePeriods.Count == (periodsCount - 1);
        }

        void ComparativePropertiesValidator()
        {
            RuleFor(a => a.PeriodsCount).Must(CompatiblePeriodCount).WithErrorCode(ErrorCodes.IncompatibleComparativeCount);
        }
    }
}
