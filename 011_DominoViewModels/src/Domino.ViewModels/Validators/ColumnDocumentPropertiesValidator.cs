/*
 * Requires a source table, a tree and destination values on column document properties, and
 * reports each missing value under its own error code.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class ColumnDocumentPropertiesValidator : AbstractValidator<ColumnDocumentProperties>
    {
        public ColumnDocumentPropertiesValidator()
        {
            RuleFor(a => a.SourceTableId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredSourceTable);

            RuleFor(a => a.TreeId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredColumnTreeId);

            // NotEmpty fails on null as well as on an empty value.
            RuleFor(a => a.DestinationValues)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredDestNodeValue);
        }
    }
}
