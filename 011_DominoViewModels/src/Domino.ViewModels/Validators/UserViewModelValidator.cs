/*
 * Validates user details: first and last names are required, must have 3 to 32 characters and must
 * match the Persian text pattern. The description may have up to 1000 characters. Contact fields
 * are checked against number, mobile and e-mail formats.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;
using FluentValidation;
using System;

namespace Domino.ViewModels.Validators
{
    public class UserViewModelValidator : AbstractValidator<UserViewModel>
    {
        public UserViewModelValidator()
        {
            RuleFor(u => u.FirstName).NotEmpty().WithErrorCode(ErrorCodes.RequiredFirstName)
                .Length(3, 32).WithErrorCode(ErrorCodes.FirstNameLengthIssue)
                .Matches(GeneralPatterns.PersianText).WithErrorCode(ErrorCodes.FirstNameMustBePersian);
            RuleFor(u => u.LastName).NotEmpty().WithErrorCode(ErrorCodes.RequiredLastName)
                .Length(3, 32).WithErrorCode(ErrorCodes.LastNameLengthIssue)
                .Matches(GeneralPatterns.PersianText).WithErrorCode(ErrorCodes.LastNameMustBePersian);
            RuleFor(u => u.Description).Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong);
            // The trailing When covers all checks before it in the chain, so blank Email and
            // Mobile values skip validation entirely.
            RuleFor(u => u.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.Net4xRegex).WithErrorCode(ErrorCodes.EmailNotValid).When(u => !String.IsNullOrWhiteSpace(u.Email));
            RuleFor(u => u.Mobile).Matches(GeneralPatterns.NumberPatternValidation).WithErrorCode(ErrorCodes.MobileMustBeNumeric).Matches(GeneralPatterns.MobilePattern).
                WithErrorCode(ErrorCodes.MobileNotCorrect).When(u => !String.IsNullOrWhiteSpace(u.Mobile)); 
            // This rule has no When guard, so an empty phone number still fails the 8 to 11
            // character length check.
            RuleFor(u => u.PhoneNumber).Matches(GeneralPatterns.NumberPatternValidation).WithErrorCode(ErrorCodes.PhoneMustBeNumeric).Length(8, 11).WithErrorCode(ErrorCodes.PhoneLengthNotCorrect);
            // The When comes before MaximumLength, so the 15-character limit is checked even for a
            // blank fax, though blank values within that length still pass.
            RuleFor(u => u.Fax).Matches(GeneralPatterns.NumberPatternValidation).WithErrorCode(ErrorCodes.FaxMustBeNumeric).When(u => !String.IsNullOrWhiteSpace(u.Fax)).MaximumLength(15).WithErrorCode(ErrorCodes.FaxLengthNotCorrect);
            RuleFor(u => u.Location).Matches(GeneralPatterns.PersianText).WithErrorCode(ErrorCodes.LocationMustBePersian);
        }
    }
}
