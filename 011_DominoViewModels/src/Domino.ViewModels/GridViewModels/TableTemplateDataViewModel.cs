/*
 * Holds a table template grid in two shapes: a flat Cells list, together with row heights, column
 * widths and hidden rows and columns, which is serialized, and a ReportRows list of row objects
 * kept out of JSON. FillReportRows builds rows from the flat cells. PrepareToDisplay goes the
 * other way: it flattens rows into Cells, rebuilds RowsHeight and sorts the size, hidden and cell
 * lists. InitializeRows creates a blank Rows by Cols grid only when no rows exist yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class TableTemplateDataViewModel :
        ITableTemplateData<TableTemplateRowViewModel, TableTemplateCellViewModel, TableTemplateCellStyleViewModel, TableTemplateCellParamViewModel, CellInfoViewModel>,
        INameHolder, ILockableEntity, ILockByUserInfo
    {
        /// <summary>
        /// Only FinancialProperties and ExcelLinks start non-null, so the other lists must be
        /// assigned before methods that read them run.
        /// </summary>
        public TableTemplateDataViewModel()
        {
            FinancialProperties = new FinancialProperties();
            ExcelLinks = new List<TableTemplateExcelLinkModel>();
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public AccountType? AccountType { get; set; }
        public TemplateTableType TableTemplateType { get; set; }
        [JsonProperty(PropertyName = "editable")]
        public bool Locked { get; set; }
        [JsonIgnore]
        public DateTime? LockTime { get; set; }
        public string LockedBy { get; set; }
        public string LockedByUserId { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public bool Linked { get; set; }
        /// <summary>
        /// Not serialized, so after deserialization rows exist only once FillReportRows rebuilds
        /// them from Cells.
        /// </summary>
        [JsonIgnore]
        public List<TableTemplateRowViewModel> ReportRows { get; set; }
        public List<TableTemplateCellViewModel> Cells { get; set; }
        public List<CellSize> ColsWidth { get; set; }
        public List<CellSize> RowsHeight { get; set; }
        public List<int> HiddenRows { get; set; }
        public List<int> HiddenCols { get; set; }
        public List<CellBind> CellBinds { get; set; }
        [JsonProperty(PropertyName = "charts")]
        public List<ChartViewModel> ChartList { get; set; }
        public TotalCostProperties TotalCostProperties { get; set; }
        public FinancialProperties FinancialProperties { get; set; }
        public string MergedCells { get; set; }
        public string TableId { get; set; }
        public List<TableTemplateExcelLinkModel> ExcelLinks { get; set; }

        [JsonIgnore]
        public string ExcelSheetName {
            get {
                // Replaces spaces, slashes, hyphens, commas, the Arabic comma, parentheses and '|'
                // with underscores. Name must not be null, because Regex.Replace rejects a null
                // input.
                var input = Regex.Replace(Name, "[ /\\-/,/،/\\(|\\)]", "_");
                if (input.Length <= 31) return input;

                // Longer names keep their first 15 and last 9 characters around " ..... ". For
                // example, a 40-character name gives 15 + 7 + 9 = 31 characters, which fits
                // Excel's 31-character sheet-name limit.
                var left = 15;
                var right = input.Length - 9 > 16 ? input.Length - 9 : 16;
                return input.Substring(0, left) + " ..... " + input.Substring(right, 9);
            }
        }

        public int PeriodId { get; set; }
        public string Title { get; set; }
        public int Priority { get; set; }

        public int Code { get; set; }
        public int DefaultRowNumber { get; set; }
        public int DefaultColumnNumber { get; set; }
        public int FolderId { get; set; }
        /// <summary>
        /// Returns early if rows already exist. Otherwise it makes 1-based rows, each 30px high,
        /// holding Cols blank cells; for example, Rows 2 and Cols 3 give 6 cells. Row and Col are
        /// not set on these cells.
        /// </summary>
        public void InitializeRows(AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {
            if (ReportRows != null && ReportRows.Any()) return;
            ReportRows = new List<TableTemplateRowViewModel>();
            for (int i = 0; i < Rows; i++)
            {
                var row = new TableTemplateRowViewModel
                {
                    RowNumber = i + 1,
                    Height = "30px",
                    RowCells = new List<TableTemplateCellViewModel>()
                };
                for (int j = 0; j < Cols; j++)
                {
                    row.RowCells.Add(new TableTemplateCellViewModel());
                }
                ReportRows.Add(row);
            }
        }

        /// <summary>
        /// Needs ReportRows set. Replaces RowsHeight with one entry per row, keyed by RowNumber.
        /// </summary>
        public void ExtractRowsHeight()
        {
            RowsHeight = new List<CellSize>();
            ReportRows.ForEach(row =>
            {
                RowsHeight.Add(new CellSize
                {
                    Id = row.RowNumber,
                    Size = row.Height,
                });

            });
        }

        /// <summary>
        /// Flattens row by row, keeping each row's cell order.
        /// </summary>
        public void ExtractCells()
        {
            Cells = ReportRows.SelectMany(a => a.RowCells).ToList();
        }

        /// <summary>
        /// Groups come out in the order each Row value first appears in Cells, so rows are ordered
        /// only if Cells was sorted first. Rows missing from RowsHeight get 30px. RowsHeight must
        /// be non-null.
        /// </summary>
        public void FillReportRows()
        {
            ReportRows = new List<TableTemplateRowViewModel>();
            var sortedRows = Cells.GroupBy(a => a.Row).ToList();
            foreach (var cellGroup in sortedRows)
            {
                ReportRows.Add(new TableTemplateRowViewModel
                {
                    RowNumber = cellGroup.Key,
                    Height = RowsHeight.FirstOrDefault(a => a.Id == cellGroup.Key)?.Size ?? "30px",
                    RowCells = cellGroup.ToList()
                });
            }
        }


        public void FillCellInfoTypes()
        {
            Cells.ForEach(cell => cell.FillCellInfoTypes());
        }

        /// <summary>
        /// Orders cells by Row, then Col. All five lists must be non-null.
        /// </summary>
        public void SortLists()
        {
            HiddenCols = HiddenCols.OrderBy(a => a).ToList();
            HiddenRows = HiddenRows.OrderBy(a => a).ToList();
            ColsWidth = ColsWidth.OrderBy(a => a.Id).ToList();
            RowsHeight = RowsHeight.OrderBy(a => a.Id).ToList();
            Cells = Cells.OrderBy(a => a.Row).ThenBy(a => a.Col).ToList();
        }

        /// <summary>
        /// Order matters. Both extract steps read ReportRows, and SortLists needs the RowsHeight
        /// just rebuilt. HiddenRows, HiddenCols and ColsWidth must already be set.
        /// </summary>
        public void PrepareToDisplay()
        {
            ExtractCells();
            ExtractRowsHeight();
            SortLists();
        }

        public void FillMissingStyles(DefaultTemplateStyleModel defaultStyle)
        {
            foreach (var cell in Cells)
            {
                cell.FillMissingStyles(defaultStyle);
            }
        }
    }
}
