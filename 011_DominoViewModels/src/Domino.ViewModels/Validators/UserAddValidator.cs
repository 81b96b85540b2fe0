/*
 * Validates new-user input: first and last names must be Persian text of 3 to 32 characters, user
 * name and password are checked in stages that stop at the first failure, and optional contact
 * fields such as email, mobile and fax are checked only when filled in.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class UserAddValidator : AbstractValidator<UserAddModel>
    {
        public UserAddValidator()
        {
            RuleFor(u => u.FirstName).NotEmpty().WithErrorCode(ErrorCodes.RequiredFirstName).Length(3, 32)
      .WithErrorCode(ErrorCodes.FirstNameLengthIssue).Matches(GeneralPatterns.PersianText).WithErrorCode(ErrorCodes.FirstNameMustBePersian);
            RuleFor(u => u.LastName).NotEmpty().WithErrorCode(ErrorCodes.RequiredLastName).Length(3, 32)
      .WithErrorCode(ErrorCodes.LastNameLengthIssue).Matches(GeneralPatterns.PersianText).WithErrorCode(ErrorCodes.LastNameMustBePersian);
            RuleFor(u => u.Description).Length(0, 1000).WithErrorCode(ErrorCodes.DescriptionIsTooLong);
            RuleFor(u => u.UserName).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredUserName)
      .Length(4, 20).WithErrorCode(ErrorCodes.TitleLength).Matches(GeneralPatterns.UserNamrPattern)
      .WithErrorCode(ErrorCodes.UserNameMustBeContainsSuitableLetters);
            // StopOnFirstFailure stops after NotEmpty fails, so HavePasswordWithValidLength never
            // reads Length on a null Password.
            RuleFor(u => u.Password).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredPassword)
      .Must((user, s) => HavePasswordWithValidLength(user)).WithErrorCode(ErrorCodes.PasswordLengthNotCorrect)
      .Matches(GeneralPatterns.PasswordPattern).WithErrorCode(ErrorCodes.PasswordMustBeContainsSuitableLetters);
            // EmailAddress runs only for a non-blank Email, so a blank or null address passes.
            RuleFor(u => u.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.Net4xRegex).When(u => !string.IsNullOrWhiteSpace(u.Email)).WithErrorCode(ErrorCodes.EmailNotValid);
            // Both regex checks are skipped when Mobile is blank. A non-blank Mobile must match
            // both the numeric pattern and the mobile pattern.
            RuleFor(u => u.Mobile).Matches(GeneralPatterns.NumberPatternValidation).When(u => !string.IsNullOrWhiteSpace(u.Mobile))
      .WithErrorCode(ErrorCodes.MobileMustBeNumeric)
      .Matches(GeneralPatterns.MobilePattern).When(u => !string.IsNullOrWhiteSpace(u.Mobile)).WithErrorCode(ErrorCodes.MobileNotCorrect);
            // The last When covers every earlier check in this chain, so a blank number skips them
            // all. For example, a 7-digit number fails MinimumLength(8) and a 12-digit one fails
            // MaximumLength(11), and both report PhoneLengthNotCorrect.
            RuleFor(u => u.PhoneNumber).Matches(GeneralPatterns.NumberPatternValidation).When(u => !string.IsNullOrWhiteSpace(u.PhoneNumber))
      .WithErrorCode(ErrorCodes.PhoneLengthNotCorrect)
      .MinimumLength(8).WithErrorCode(ErrorCodes.PhoneLengthNotCorrect)
      .MaximumLength(11).When(u => !string.IsNullOrWhiteSpace(u.PhoneNumber)).WithErrorCode(ErrorCodes.PhoneLengthNotCorrect);
            RuleFor(u => u.Fax).Matches(GeneralPatterns.NumberPatternValidation).When(u => !string.IsNullOrWhiteSpace(u.Fax))
      .WithErrorCode(ErrorCodes.FaxMustBeNumeric);
            // This separate rule caps Fax at 15 characters whether or not it is blank.
            RuleFor(u => u.Fax).MaximumLength(15).WithErrorCode(ErrorCodes.FaxLengthNotCorrect);
            RuleFor(u => u.Location).Matches(GeneralPatterns.PersianText).When(u => !string.IsNullOrWhiteSpace(u.Location))
      .WithErrorCode(ErrorCodes.LocationMustBePersian);
        }

        /// <summary>
        /// For example, with PasswordMinChar set to 8, a 6-character password fails, while any
        /// length from 8 through 20 passes.
        /// </summary>
        private bool HavePasswordWithValidLength(UserAddModel model)
        {
            return model.Password.Length >= model.PasswordMinChar && model.Password.Length <= 20;
        }
    }
}
