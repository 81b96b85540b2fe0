/*
 * Validates company view models only through the rules of CompanyAddValidator, pulled in via
 * Include.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class CompanyViewModelValidator : AbstractValidator<CompanyViewModel>
    {
        public CompanyViewModelValidator()
        {
            Include(new CompanyAddValidator());
        }
    }
}
