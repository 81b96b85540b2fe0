/*
 * Requires a table name and at least one field, then validates each field with the field
 * validator. The guard keeps the per-field rules away from a null or empty list, which NotEmpty
 * has already reported.
 */
using Domino.CommonResource.Constants;
using FluentValidation;
using System.Linq;

namespace Domino.ViewModels.Validators
{
    public class DynamicTableAddValidator : AbstractValidator<TableAddModel>
    {
        public DynamicTableAddValidator()
        {
            RuleFor(a => a.Name).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableSchemeName);
            RuleFor(a => a.Fields).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableSchemeField);
            When(a => a.Fields != null && a.Fields.Any(), () => RuleForEach(a => a.Fields).SetValidator(new DynamicTableFiledValidator()));
        }

    }
}
