/*
 * Requires a name and a data type on a form field, and reports each failure with its own error
 * code.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class FormFieldValidator : AbstractValidator<FormField>
    {
        public FormFieldValidator()
        {
            RuleFor(p => p.Name).NotEmpty().WithErrorCode(ErrorCodes.RequiredFormParameterTitle);
            RuleFor(p => p.DataType).NotEmpty().WithErrorCode(ErrorCodes.RequiredFormParameterDataType);
        }
    }
}
