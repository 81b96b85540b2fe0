/*
 * Validates magazine view models only through the rules of MagazineAddValidator, pulled in via
 * Include.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class MagazineViewModelValidator : AbstractValidator<MagazineViewModel>
    {
        public MagazineViewModelValidator()
        {
            Include(new MagazineAddValidator());
        }
    }
}
