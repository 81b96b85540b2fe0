/*
 * Validates a new company: the name and national identity are checked in two steps, the other
 * fields only for presence, and the description only for length.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class CompanyAddValidator : AbstractValidator<CompanyAddModel>
    {
        public CompanyAddValidator()
        {
            // StopOnFirstFailure stops a missing name from also reporting TitleLength. A name such
            // as "AB" passes NotEmpty and then fails Length(3, 100) with TitleLength.
            RuleFor(c => c.Name).Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                     .WithErrorCode(ErrorCodes.RequiredTitle)
                .Length(3, 100)
                     .WithErrorCode(ErrorCodes.TitleLength);

            // NotNull lets an empty string through to Matches, which reports
            // NationalIdentityNotCorrect when the value doesn't fit
            // GeneralPatterns.NationalIdentityPattern.
            RuleFor(c => c.NationalIdentity).Cascade(CascadeMode.StopOnFirstFailure).NotNull()
                     .WithErrorCode(ErrorCodes.RequiredNationalIdentity)
                .Matches(GeneralPatterns.NationalIdentityPattern)
                     .WithErrorCode(ErrorCodes.NationalIdentityNotCorrect);

            RuleFor(c => c.StateType).NotNull()
                     .WithErrorCode(ErrorCodes.RequiredCompanyStateType);

            RuleFor(c => c.CompanyType).NotNull()
                     .WithErrorCode(ErrorCodes.RequiredCompanyType);

            RuleFor(c => c.CurrencyName).NotNull()
                     .WithErrorCode(ErrorCodes.RequiredCurrencyType);
            RuleFor(c => c.DateOfAcquisition).NotNull()
                     .WithErrorCode(ErrorCodes.RequiredDateOfAcquisition);

            RuleFor(c => c.Description)
                .Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong);
        }

    }
}
