/*
 * Top-level table template: id, name, row and column counts, a linked flag, rows of cells, column
 * widths, hidden row and column indexes, cell binds, and total-cost and financial properties.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    /// <summary>
    /// TR, TC, TS, TP and TI must each implement their matching contract and have a parameterless
    /// constructor, so the row, cell, style, param and cell-info types stay consistent.
    /// </summary>
    public interface ITableTemplateData<TR, TC, TS, TP, TI>
        where TR : ITableTemplateRow<TC, TS, TP, TI>, new()
        where TC : ITableTemplateCell<TS, TP, TI>, new()
        where TS : ITableTemplateCellStyle, new()
        where TP : ITableTemplateCellParam, new()
        where TI : ICellInfo, new()
    {
        int Id { get; set; }
        string Name { get; set; }
        int Rows { get; set; }
        int Cols { get; set; }
        bool Linked { get; set; }
        List<TR> ReportRows { get; set; }
        List<CellSize> ColsWidth { get; set; }
        List<int> HiddenRows { get; set; }
        List<int> HiddenCols { get; set; }
        List<CellBind> CellBinds { get; set; }
        TotalCostProperties TotalCostProperties { get; set; }
        FinancialProperties FinancialProperties { get; set; }

        /*مقادیر بی نوع قالب مقداردهی می شوند*/
        void InitializeRows(AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null);
    }
}
