/*
 * Validates form view models by requiring a non-null Title and checking each entry in Fields with
 * FormFieldValidator.
 */
using System.Linq;
using Domino.CommonResource.Constants;
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class FormViewModelValidator : AbstractValidator<FormViewModel>
    {
        public FormViewModelValidator()
        {
            RuleFor(p => p.Title).NotNull().WithErrorCode(ErrorCodes.RequiredFormTitle);
            // The per-field rules run only when Fields has at least one entry, so an empty list
            // passes this part.
            When(a => a.Fields.Any(), () =>
              {
                  RuleForEach(a => a.Fields).SetValidator(new FormFieldValidator());
              });
        }
    }
}
