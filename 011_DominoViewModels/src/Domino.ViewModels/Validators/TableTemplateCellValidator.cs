/*
 * Validates one table template cell: its row and column must be positive, its address must not be
 * empty, its spans must be at least 1, and its content must be valid. Text and Value exclude each
 * other. A Value given without Text must take one of the forms accepted by HasValidValue. A
 * formula Value may not refer to the cell's own address, which ExcludeItselfInFormula checks. Most
 * error messages carry the cell address so the failing cell can be located.
 */
using Domino.CommonResource.Constants;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class TableTemplateCellValidator : AbstractValidator<TableTemplateCell>
    {
        public TableTemplateCellValidator()
        {

            RuleFor(a => a.Row).GreaterThan(0).WithErrorCode(ErrorCodes.RowNumberCantBeZero);
            RuleFor(a => a.Col).GreaterThan(0).WithErrorCode(ErrorCodes.ColumnNumberCantBeZero);
            // Here the message is built from row and column because the address itself is missing.
            // For example, Row 2 and Col 3 give "2:3".
            RuleFor(a => a.Address).NotEmpty().WithMessage(a => $"{a.Row}:{a.Col}").WithErrorCode(ErrorCodes.CellAddressCantBeEmpty);



            //Cell Span validation
            RuleFor(a => a.ColSpan).GreaterThanOrEqualTo(1).WithMessage(a=>a.Address).WithErrorCode(ErrorCodes.ColspanMustBeGreaterThenZero);
            RuleFor(a => a.RowSpan).GreaterThanOrEqualTo(1).WithMessage(a => a.Address).WithErrorCode(ErrorCodes.RowSpanMustBeGreaterThenZero);

            // Text Or Value
            When(a => !string.IsNullOrEmpty(a.Text), () =>
            {
                // This rule is reached only when Text is set, and any non-empty Value then fails,
                // so a cell holds either text or a value.
                RuleFor(a => a.Value).Empty().WithMessage(a => a.Address).WithErrorCode(ErrorCodes.BothValueAndTextCantHaveValue);
            });

            When(a => string.IsNullOrEmpty(a.Text) && !string.IsNullOrEmpty(a.Value), () =>
            {
                RuleFor(a => a.Value).Must(HasValidValue).WithMessage(a => a.Address).WithErrorCode(ErrorCodes.InvalidCellValue);

                // This check is nested under the outer When, so the self-reference test runs only
                // for a non-empty Value with no Text.
                When(a => a.Value.IsFormula(), () =>
                {
                    RuleFor(a => a.Value).Must((cell, s) => ExcludeItselfInFormula(cell)).WithMessage(a => a.Address).WithErrorCode(ErrorCodes.FormulaCantContainCellItself);
                });
            });


        }

        /// <summary>
        /// The method returns true on the first recognized form, so the order of the checks does
        /// not change the result. A string that matches none of the eight forms is rejected.
        /// </summary>
        private bool HasValidValue(string expression)
        {
            if (expression.IsConstant())
                return true;
            if (expression.IsLinked())
                return true;
            if (expression.IsFunction())
                return true;
            if (expression.IsFormula())
                return true;
            if (expression.IsTreeNode())
                return true;
            if (expression.IsConsolidated())
                return true;
            if (expression.IsTableColumn())
                return true;
            if (expression.IsTreeNodeName())
                return true;
            return false;
        }


        private bool ExcludeItselfInFormula<TS, TP, TI>(ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            var expression = cell.Value;
            // When a middle column function is present, the expression is rebuilt with the cell's
            // row before addresses are read. The address list then comes from the rebuilt
            // expression.
            if (expression.HasMiddleColumnFunction())
            {
                expression = expression.BuildColumnFunction(cell.Row);
            }
            var cells = expression.GetCellAddresses();
            // The check passes only when the cell's own address is absent from the expression's
            // addresses.
            return !cells.Contains(cell.Address);
        }
    }
}
