/*
 * Requires an effective date, a source table and a destination table on apportionment document
 * properties, and gives each failure its own error code. The document add validator applies these
 * rules to both apportionment document types.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class DynamicApportionmentDocumentValidator : AbstractValidator<ApportionmentDocumentProperties>
    {
        public DynamicApportionmentDocumentValidator()
        {
            RuleFor(a => a.EffectiveDate).NotEmpty().WithErrorCode(ErrorCodes.RequiredDocumentEffectiveDate);
            RuleFor(a => a.SourceTableId).NotEmpty().WithErrorCode(ErrorCodes.RequiredDocumentSourceTable);
            RuleFor(a => a.DestinationTableId).NotEmpty().WithErrorCode(ErrorCodes.RequiredDocumentDestinationTable);
        }
    }
}
