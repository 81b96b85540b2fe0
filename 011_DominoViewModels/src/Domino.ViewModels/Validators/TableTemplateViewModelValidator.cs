/*
 * Requires a table template to have a title of 3 to 100 characters and an account type.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class TableTemplateViewModelValidator : AbstractValidator<TableTemplateViewModel>
    {


        public TableTemplateViewModelValidator()
        {
            // StopOnFirstFailure keeps an empty title from also reporting TitleLength.
            RuleFor(a => a.Title).Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle)
                .Length(3,100).WithErrorCode(ErrorCodes.TitleLength); 
            RuleFor(a => a.AccountType).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableTemplateAccountType);
        }

    }
}
