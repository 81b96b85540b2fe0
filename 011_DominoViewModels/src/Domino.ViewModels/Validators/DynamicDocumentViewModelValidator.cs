/*
 * Validates dynamic document view models by requiring a non-empty Code and then adding the rules
 * of DynamicDocumentAddValidator through Include.
 */
using Domino.CommonResource.Constants;
using FluentValidation;
using FluentValidation.Results;

namespace Domino.ViewModels.Validators
{
    public class DynamicDocumentViewModelValidator : AbstractValidator<DynamicDocumentViewModel>
    {
        public DynamicDocumentViewModelValidator()
        {
            RuleFor(a => a.Code).NotEmpty().WithErrorCode(ErrorCodes.RequiredAdjustmentCode);

            Include(new DynamicDocumentAddValidator());
        }
    }
}
