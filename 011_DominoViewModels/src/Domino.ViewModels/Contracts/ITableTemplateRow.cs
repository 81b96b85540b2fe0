/*
 * One template row: its row number, a height stored as a string, and the TC cells in that row.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface ITableTemplateRow<TC, TS, TP, TI>
        where TC : ITableTemplateCell<TS, TP, TI>, new()
        where TS : ITableTemplateCellStyle, new()
        where TP : ITableTemplateCellParam, new()
        where TI : ICellInfo, new()
    {
        int RowNumber { get; set; }
        string Height { get; set; }
        List<TC> RowCells { get; set; }
    }
}
