/*
 * Rejects delete-cost document properties that lack a source table or destination values, and
 * gives each failure its own error code.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class DeleteCostDocumentPropertiesValidator : AbstractValidator<DeleteCostDocumentProperties>
    {
        public DeleteCostDocumentPropertiesValidator()
        {
            RuleFor(a => a.SourceTableId).NotEmpty().WithErrorCode(ErrorCodes.RequiredSourceTable);
            RuleFor(a => a.DestinationValues).NotEmpty().WithErrorCode(ErrorCodes.RequiredCalculationValue);
        }
    }
}
