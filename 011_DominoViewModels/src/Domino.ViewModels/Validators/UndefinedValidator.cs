using FluentValidation;
using FluentValidation.Validators;

namespace Domino.ViewModels.Validators
{
    /// <summary>
    /// Sealed and has no rules, so every instance validates as successful.
    /// </summary>
    public sealed class UndefinedValidator<T> : AbstractValidator<T>
    {
    }
}
