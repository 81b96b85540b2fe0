/*
 * Validates adjustment item view models only through the rules of AdjustmentItemAddValidator,
 * pulled in via Include.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class AdjustmentItemViewModelValidator : AbstractValidator<AdjustmentItemViewModel>
    {
        public AdjustmentItemViewModelValidator()
        {
            Include(new AdjustmentItemAddValidator());
        }
    }
}
