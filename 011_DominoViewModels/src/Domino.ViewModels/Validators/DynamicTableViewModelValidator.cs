/*
 * Validates table view models only through the rules of DynamicTableAddValidator, pulled in via
 * Include, with none of its own.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class DynamicTableViewModelValidator : AbstractValidator<TableViewModel>
    {
        public DynamicTableViewModelValidator()
        {
            Include(new DynamicTableAddValidator());
        }
    }
}
