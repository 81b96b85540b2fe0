/*
 * Form field definition with its order, name, data type and required flag, checked by
 * FormFieldValidator.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    [Validator(typeof(FormFieldValidator))]
    public class FormField
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public FieldDataType DataType { get; set; }
        public bool Required { get; set; }
    }
}
