/*
 * Validates access view models solely by pulling in every rule of AccessAddValidator through
 * Include.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class AccessViewModelValidator : AbstractValidator<AccessViewModel>
    {
        public AccessViewModelValidator()
        {
            Include(new AccessAddValidator());
        }
    }
}
