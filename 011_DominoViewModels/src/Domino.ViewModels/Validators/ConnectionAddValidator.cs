/*
 * Validates a new connection's name and passes the result of ModuleConnectionProperties() to a
 * nested validator.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class ConnectionAddValidator : AbstractValidator<ConnectionAddModel>
    {
        public ConnectionAddValidator()
        {
            RuleFor(a => a.Name)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredTitle);

            // The rule targets a method call rather than a property, so OverridePropertyName
            // supplies the name under which the nested validator's errors are reported.
            RuleFor(a => a.ModuleConnectionProperties())
                .SetValidator(new ModuleConnectionPropertiesValidator())
                .OverridePropertyName("ModuleConnectionProperties");
        }
    }
}
