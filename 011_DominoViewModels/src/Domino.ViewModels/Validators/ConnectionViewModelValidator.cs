/*
 * Validates connection view models only through the rules of ConnectionAddValidator, pulled in via
 * Include.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class ConnectionViewModelValidator : AbstractValidator<ConnectionViewModel>
    {
        public ConnectionViewModelValidator()
        {
            Include(new ConnectionAddValidator());
        }
    }
}
