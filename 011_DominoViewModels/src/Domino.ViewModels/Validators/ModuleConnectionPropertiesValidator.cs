/*
 * Rejects module connection settings whose executable file name is missing, reporting the
 * RequiredModuleName error code when it is null or empty.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class ModuleConnectionPropertiesValidator : AbstractValidator<ModuleConnectionProperties>
    {
        public ModuleConnectionPropertiesValidator()
        {
            RuleFor(a => a.ExecutableFileName).NotEmpty().WithErrorCode(ErrorCodes.RequiredModuleName);
        }
    }
}
