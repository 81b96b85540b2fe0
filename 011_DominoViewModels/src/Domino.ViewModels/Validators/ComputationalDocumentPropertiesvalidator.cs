/*
 * Requires a source table and source field formulas on computational document properties.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class ComputationalDocumentPropertiesvalidator : AbstractValidator<ComputationalDocumentProperties>
    {
        public ComputationalDocumentPropertiesvalidator()
        {
            RuleFor(a => a.SourceTableId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredSourceTable);

            // Only presence is checked here; this validator does not parse the formulas
            // themselves.
            RuleFor(a => a.SourceFieldFormulas)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredSourceFormulas);
        }
    }
}
