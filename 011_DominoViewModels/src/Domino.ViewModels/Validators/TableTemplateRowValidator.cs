/*
 * Requires a positive row number and runs TableTemplateCellValidator on each cell in RowCells,
 * reusing the error code of the cell's row check.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class TableTemplateRowValidator : AbstractValidator<TableTemplateRow>
    {
        public TableTemplateRowValidator()
        {
            RuleFor(a => a.RowNumber).GreaterThan(0).WithErrorCode(ErrorCodes.RowNumberCantBeZero);
            RuleForEach(a => a.RowCells).SetValidator(new TableTemplateCellValidator());

        }
    }
}
