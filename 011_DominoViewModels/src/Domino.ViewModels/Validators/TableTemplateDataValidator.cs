/*
 * Validates a table template's header and rows: it needs an Id, positive row and column counts and
 * at least one report row. Each row then goes through TableTemplateRowValidator, which in turn
 * validates every cell of that row.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class TableTemplateDataValidator : AbstractValidator<TableTemplateData>
    {
        public TableTemplateDataValidator()
        {
            RuleFor(a => a.Id).NotEmpty().WithErrorCode(ErrorCodes.RequiredTableTemplateId);
            RuleFor(a => a.Rows).GreaterThan(0).WithErrorCode(ErrorCodes.RequiredRowsCount);
            RuleFor(a => a.Cols).GreaterThan(0).WithErrorCode(ErrorCodes.RequiredColumnsCount);
            RuleFor(a => a.ReportRows).NotEmpty().WithErrorCode(ErrorCodes.RowsCantBeEmpty);
            RuleForEach(a => a.ReportRows).SetValidator(new TableTemplateRowValidator());

        }
    }
}
