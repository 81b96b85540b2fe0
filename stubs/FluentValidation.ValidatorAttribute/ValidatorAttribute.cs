// Stand-in for FluentValidation.Attributes.ValidatorAttribute (FluentValidation 8's [Validator(typeof(...))] attribute,
// package FluentValidation.ValidatorAttribute), which NuGet does not serve here beside FluentValidation 9.5.4.
using System;

namespace FluentValidation.Attributes
{
    /// <summary>Names the validator type of the class it is placed on.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Parameter | AttributeTargets.Property)]
    public class ValidatorAttribute : Attribute
    {
        public ValidatorAttribute(Type validatorType)
        {
            ValidatorType = validatorType;
        }

        public Type ValidatorType { get; private set; }
    }
}
