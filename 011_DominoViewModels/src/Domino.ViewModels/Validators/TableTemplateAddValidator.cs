/*
 * Validates a new table template: period, template type and account type are required, the title
 * must be 3 to 100 characters, and default column and row counts must be given and be no more than
 * 100.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class TableTemplateAddValidator : AbstractValidator<TableTemplateAddModel>
    {
        public TableTemplateAddValidator()
        {
            RuleFor(a => a.PeriodId).NotEmpty().WithErrorCode(ErrorCodes.RequiredPeriodId);
            RuleFor(a => a.TemplateTableType).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableTemplateType);
            RuleFor(a => a.AccountType).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableTemplateAccountType);
            RuleFor(a => a.Title).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle)
                .Length(3, 100).WithErrorCode(ErrorCodes.TitleLength);
            // NotEmpty treats a zero count as missing, so it reports RequiredColumnNumber; a
            // nonzero value then meets the 100 limit, so 101 reports ColumnNumberOutOfRange.
            RuleFor(a => a.DefaultColumnNumber).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredColumnNumber)
                .LessThanOrEqualTo(100).WithErrorCode(ErrorCodes.ColumnNumberOutOfRange);
            RuleFor(a => a.DefaultRowNumber).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithErrorCode(ErrorCodes.RequiredRowNumber)
                .LessThanOrEqualTo(100).WithErrorCode(ErrorCodes.RowNumberOutOfRange);
        }
    }
}
