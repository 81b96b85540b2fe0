/*
 * Describes a whole report table template: its grid size, rows of cells, column widths, hidden
 * rows and columns, bindings, charts and merge data. The sized constructors set Rows and Cols
 * first. They then build a 1-based grid of cells with InitializeRows and fill missing heights and
 * widths with SetDefaultCellsSize. That order matters because both methods read Rows and Cols, and
 * SetDefaultCellsSize walks the ReportRows that InitializeRows creates. The parameterless
 * constructor leaves ReportRows and CellBinds null, so a caller using it must set ReportRows or
 * call InitializeRows before SetDefaultCellsSize.
 */
#region References

using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

#endregion

namespace Domino.ViewModels
{
	/// <summary>
	/// FluentValidation's attribute ties this type to TableTemplateDataValidator, so
	/// attribute-aware validation picks that validator for it.
	/// </summary>
	[Validator(typeof (TableTemplateDataValidator))]
	public class TableTemplateData : Contracts.ITableTemplateData<TableTemplateRow, TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>
    {
        #region Constructors

        /// <summary>
        /// Creates only the side lists; ReportRows stays null until assigned or built by
        /// InitializeRows.
        /// </summary>
        public TableTemplateData()
        {
            HiddenCols = new List<int>();
            HiddenRows = new List<int>();
            ColsWidth = new List<CellSize>();
            ChartList = new List<Chart>();
        }

        public TableTemplateData(int rows, int cols, AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {
            Rows = rows;
            Cols = cols;
            ColsWidth = new List<CellSize>();
            HiddenCols = new List<int>();
            HiddenRows = new List<int>();
            ChartList = new List<Chart>();
            InitializeRows(templateAccountType, defaultStyle);
            SetDefaultCellsSize();
        }

        /// <summary>
        /// Same as the previous constructor, but the negative-number display flags are passed on to
        /// every cell.
        /// </summary>
        public TableTemplateData(int rows, int cols, AccountType templateAccountType, bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            Rows = rows;
            Cols = cols;
            ColsWidth = new List<CellSize>();
            HiddenCols = new List<int>();
            HiddenRows = new List<int>();
            ChartList = new List<Chart>();
            InitializeRows(templateAccountType, minusRedText, minusParenthese, defaultStyle);
            SetDefaultCellsSize();
        }

        #endregion

        public int Id { set; get; }
        public string Name { set; get; }
        public int Rows { set; get; }
        public int Cols { set; get; }
        public bool Linked { set; get; }
        public List<TableTemplateRow> ReportRows { set; get; }
        public List<CellSize> ColsWidth { set; get; }
        public List<int> HiddenRows { set; get; }
        public List<int> HiddenCols { set; get; }
        public List<CellBind> CellBinds { set; get; }
        public List<Chart> ChartList { set; get; }
        public TotalCostProperties TotalCostProperties { set; get; }
        public FinancialProperties FinancialProperties { get; set; }
        public string MergedCells { set; get; }
        public string TableId { set; get; }

        /// <summary>
        /// Does nothing when ReportRows already has rows, so an existing grid is never overwritten;
        /// a null or empty list is rebuilt. Row numbers and cell coordinates are 1-based. Example:
        /// Rows=2 and Cols=3 give rows 1 and 2, each with cells at columns 1 to 3, for six cells.
        /// Each row gets a height of 30px.
        /// </summary>
        public void InitializeRows(AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {
            if (ReportRows != null && ReportRows.Any())
                return;
            ReportRows = new List<TableTemplateRow>();
            for (var row = 0; row < Rows; row++)
            {
                var newRow = new TableTemplateRow {RowNumber = row + 1, Height = "30px", RowCells = new List<TableTemplateCell>()};
                for (var col = 0; col < Cols; col++)
                {
                    newRow.RowCells.Add(new TableTemplateCell(row + 1, col + 1, templateAccountType, defaultStyle));
                }
                ReportRows.Add(newRow);
            }
        }

        /// <summary>
        /// Same rebuild rule and numbering as the other overload, with the negative-number flags
        /// forwarded to each cell's constructor.
        /// </summary>
        public void InitializeRows(AccountType templateAccountType, bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            if (ReportRows != null && ReportRows.Any())
                return;
            ReportRows = new List<TableTemplateRow>();
            for (var row = 0; row < Rows; row++)
            {
                var newRow = new TableTemplateRow { RowNumber = row + 1, Height = "30px", RowCells = new List<TableTemplateCell>() };
                for (var col = 0; col < Cols; col++)
                {
                    newRow.RowCells.Add(new TableTemplateCell(row + 1, col + 1, templateAccountType, minusRedText, minusParenthese, defaultStyle));
                }
                ReportRows.Add(newRow);
            }
        }

        /// <summary>
        /// Sets the cells size of the default height or width
        /// </summary>
        public void SetDefaultCellsSize()
        {
            foreach (var row in ReportRows)
            {
                if(string.IsNullOrEmpty(row.Height))
                    row.Height = "30px";
            }

            for (var i = 1; i <= Cols; i++)
            {
                if(ColsWidth.All(a => a.Id != i))
                    ColsWidth.Add(new CellSize { Id = i, Size = "150px"});
            }
        }
	}
}
