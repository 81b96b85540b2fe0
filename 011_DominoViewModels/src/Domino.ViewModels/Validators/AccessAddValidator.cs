/*
 * Declares the FluentValidation rules for a new access record: the name must be present and 3 to
 * 100 characters long, the access type must be non-null, the description must be at most 1000
 * characters, and the permission list must be non-empty.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    /// <summary>
    /// قوانین ثبت دسترسی جدید
    /// </summary>
    public class AccessAddValidator : AbstractValidator<AccessAddModel>
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public AccessAddValidator()
        {
            // StopOnFirstFailure makes an empty name report only the required-title error, not a
            // length error as well.
            RuleFor(a => a.Name)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle).WithMessage(ErrorCodes.RequiredTitle)
                .Length(3, 100).WithErrorCode(ErrorCodes.TitleLength).WithMessage(ErrorCodes.TitleLength);

            RuleFor(a => a.AccessType).NotNull().WithErrorCode(ErrorCodes.RequiredAccessType).WithMessage(ErrorCodes.RequiredAccessType);
            RuleFor(a => a.Description).Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong).WithMessage(ErrorCodes.DescriptionIsTooLong);

            RuleFor(a => a.Permissions).NotEmpty().WithErrorCode(ErrorCodes.RequiredPermissionList).WithMessage(ErrorCodes.RequiredPermissionList);
        }
    }
}
