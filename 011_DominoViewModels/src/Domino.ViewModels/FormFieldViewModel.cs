/*
 * Form field with no extra members, validated by the same FormFieldValidator.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    [Validator(typeof(FormFieldValidator))]
    public class FormFieldViewModel : FormField
    {
    }
}
