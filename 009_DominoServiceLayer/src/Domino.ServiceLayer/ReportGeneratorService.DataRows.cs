/*
 * Builds and rearranges report table rows: it sorts rows inside column-defined regions, shrinks
 * spanning cells when rows or columns are removed, merges linked rows into a parent row set, and
 * turns total-cost report data into rows. On the total-cost path, BuildTotalCostRows gets a
 * requirement from BuildTotalCostRequirement and fetches data through dynamicTableService. It then
 * renames header cells and builds flat rows (BuildDataRows) or grouped rows
 * (BuildGroupSumDataRows), both through BuildDataRow. It appends a total row when sums exist. New
 * rows are numbered from one after the given row number, and every cell's Address is rebuilt from
 * its Row and Col.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.CommonResource.Enums;
using MongoDB.Bson;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService: IReportGeneratorService
    {
        #region Private

        /// <summary>
        /// Reorders the rows of each region by the text of the sort column's cells and renumbers
        /// them in place, so each region keeps the same row span; rows outside all regions keep
        /// their numbers.
        /// </summary>
        private void ApplyRegionSorting(TableTemplateDataViewModel data)
        {
            // Leaves the data unchanged when there is no sort column or its Id is 0.
            if (data.FinancialProperties == null 
                || data.FinancialProperties.SortColumn == null 
                || data.FinancialProperties.SortColumn.Id == 0) return;

            var column = data.FinancialProperties.SortColumn;
            foreach (var region in column.Regions) 
            {
                // Region bounds are inclusive: Start 5 and End 8 select rows 5, 6, 7 and 8.
                var projectRows = data.ReportRows
                    .Where(row => row.RowNumber >= region.Start && row.RowNumber <= region.End)
                    .ToList();

                // The original number is kept so that each sort key, which stores the original
                // row, can find its row after other rows in the region have already been
                // renumbered.
                projectRows.ForEach(row => row.RowBeforeSort = row.RowNumber);

                var regionCells = projectRows
                        .SelectMany(row => row.RowCells)
                        .ToList();
                regionCells.ForEach(cell =>
                {
                    // Each cell's address and row are saved before the loop below rewrites them.
                    cell.AddressBeforeSort = cell.Address;
                    cell.RowBeforeSort = cell.Row;
                });

                // Builds one key per cell in the sort column: the original row, the parsed decimal
                // when parsing succeeds (otherwise null), and the raw text.
                var sortTable = regionCells
                    .Where(cell => cell.ColumnId == column.Id)
                    .Select(cell =>
                    {
                        decimal number;
                        var hasNumber = decimal.TryParse(cell.Text, out number);
                        return new SortKeyTriple<int, decimal?, string>
                        {
                            First = cell.Row,
                            Second = hasNumber ? number : (decimal?)null,
                            Third = cell.Text
                        };
                    })
                    .ToList();

                // Splits the keys into numeric, text and blank groups; blank keys are appended
                // last whichever direction is chosen.
                var numericItems = sortTable.Where(r => r.Second.HasValue && !string.IsNullOrWhiteSpace(r.Third)).ToList();
                var textItems = sortTable.Where(r => !r.Second.HasValue && !string.IsNullOrWhiteSpace(r.Third)).ToList();
                var blankItems = sortTable.Where(r => string.IsNullOrWhiteSpace(r.Third)).ToList();

                // For example, with "10", "2", "b", "a" and "", ascending gives 2, 10, a, b, blank
                // and descending gives b, a, 10, 2, blank, so for non-blank values descending is
                // the exact reverse of ascending.
                switch (column.SortDirection)
                {
                    case SortDirection.Ascending:
                        numericItems = numericItems.OrderBy(r => r.Second).ToList();
                        textItems = textItems.OrderBy(r => r.Third).ToList();
                        sortTable = numericItems;
                        sortTable.AddRange(textItems);
                        break;
                    case SortDirection.Descending:
                        textItems = textItems.OrderByDescending(r => r.Third).ToList();
                        numericItems = numericItems.OrderByDescending(r => r.Second).ToList();
                        sortTable = textItems;
                        sortTable.AddRange(numericItems);
                        break;
                }
                sortTable.AddRange(blankItems);

                // Sorted rows get consecutive numbers from region.Start, so with Start 5 the third
                // key's row becomes row 7.
                var index = 0;
                foreach (var x in sortTable)
                {
                    var originalRow = x.First;
                    var rowNumber = region.Start + index;
                    // The match uses RowBeforeSort rather than RowNumber because RowNumber may
                    // already have been rewritten earlier in this loop.
                    var row = projectRows.FirstOrDefault(r => r.RowBeforeSort == originalRow);
                    row.RowNumber = rowNumber;
                    index++;

                    row.RowCells.ForEach(cell =>
                    {
                        cell.Row = rowNumber;
                        cell.Address = cell.BuildCellAddress();
                    });
                }
            }

            // Reorders the whole list so that its order matches the new row numbers.
            data.ReportRows = data.ReportRows.OrderBy(row => row.RowNumber).ToList();                
        }

        /// <summary>
        /// Shrinks each spanning cell by the number of removed indices that fall inside its span.
        /// For example, Col 3 with ColSpan 4 covers columns 3 to 6, so removeCols {4, 6, 9} yields
        /// ColSpan 2. Removed indices are compared with the cells' current Col and Row, so both
        /// must use the same numbering, and a duplicated index is counted once per occurrence.
        /// </summary>
        private void ApplySpanAdjustments(TableTemplateDataViewModel data, List<int> removeRows, List<int> removeCols)
        {
            var cells = data.ReportRows.SelectMany(r => r.RowCells).Where(c => c.ColSpan > 1 || c.RowSpan > 1);
            // The filter is materialized before any span changes, so every cell's span is adjusted
            // independently of the others.
            foreach (var c in cells.ToList())
            {
                if (c.ColSpan > 1)
                {
                    var start = c.Col;
                    var end = c.Col + c.ColSpan - 1;
                    var deleteSpan = removeCols.Count(r => r >= start && r <= end);
                    c.ColSpan -= deleteSpan;
                }                    

                if (c.RowSpan > 1)
                {
                    var start = c.Row;
                    var end = c.Row + c.RowSpan - 1;
                    var deleteSpan = removeRows.Count(r => r >= start && r <= end);
                    c.RowSpan -= deleteSpan;
                }
            }
        }

        /// <summary>
        /// Merges rows from otherRows into matching rows of prntRows through MergeRowCells. Project
        /// rows are matched only when the IsGProject row has RowNumber equal to currentRnbr, and
        /// every IsData row is merged into it. Info-box and calculate rows use the first flagged
        /// parent row.
        /// </summary>
        private void DeleteLinks(List<TableTemplateRowViewModel> prntRows, List<TableTemplateRowViewModel> otherRows, int currentRnbr)
        {
            var prntProject = prntRows.FirstOrDefault(r => r.IsGProject && r.RowNumber == currentRnbr);

            if(prntProject != null)
            {
                var currentProjectRows = otherRows.Where(r => r.IsData).ToList();
                MergeRowCells(currentProjectRows, prntProject);
            }            
         
            if (otherRows.Any(r => r.IsGInfoBox))
            {
                var prntInfobox = prntRows.FirstOrDefault(r => r.IsGInfoBox);
                if (prntInfobox != null)
                {
                    var currentInfoBoxRows = otherRows.Where(r => r.IsGInfoBox).ToList();
                    MergeRowCells(currentInfoBoxRows, prntInfobox);

                    // After merging, the text of each non-empty parent cell overwrites the text of
                    // child cells in the same Col. An empty parent cell leaves child text as it
                    // is, and when several parent cells share a Col, the last one wins.
                    foreach (var prntCell in prntInfobox.RowCells.Where(c => !string.IsNullOrEmpty(c.Text)).ToList())
                    {
                        currentInfoBoxRows.ForEach(cldRow =>
                        {
                            cldRow.RowCells.Where(c => c.Col == prntCell.Col).ToList().ForEach(c => c.Text = prntCell.Text);
                        });
                    }
                }
            }

            // Follows the same merge-then-copy-text steps as the info-box block, for calculate
            // rows.
            if (otherRows.Any(r => r.IsGCalculate))
            {
                var prntCalc = prntRows.FirstOrDefault(r => r.IsGCalculate);
                if (prntCalc != null)
                {
                    var currentCalcRows = otherRows.Where(r => r.IsGCalculate).ToList();
                    MergeRowCells(currentCalcRows, prntCalc);

                    foreach (var prntCell in prntCalc.RowCells.Where(c => !string.IsNullOrEmpty(c.Text)).ToList())
                    {
                        currentCalcRows.ForEach(cldRow =>
                        {
                            cldRow.RowCells.Where(c => c.Col == prntCell.Col).ToList().ForEach(c => c.Text = prntCell.Text);
                        });
                    }
                }
            }    
        }

        /// <summary>
        /// Fetches total-cost data for the current cells and returns the generated rows. Header
        /// cells are renamed along the way, and a total row is appended when totals apply.
        /// </summary>
        private List<TableTemplateRowViewModel> BuildTotalCostRows(
            List<TableTemplateCellViewModel> allCells,
            List<TableTemplateCellViewModel> currentCells,
            TotalCostProperties totalCostProperties,
            int periodId,
            int rowNumber,
            string tableId,
            int sourceBaseProjectId)
        {
            var requirement = BuildTotalCostRequirement(allCells, currentCells, totalCostProperties, sourceBaseProjectId);
            requirement.PeriodId = periodId;
            requirement.TableId = tableId;

            var data = dynamicTableService.GetTotalCostReportData(requirement);

            currentCells.ForEach(cell =>
            {
                // A header cell takes the name of the field whose Order equals its ColumnId; a
                // cell with no matching field keeps its text.
                var field = data.Fields.FirstOrDefault(f => f.Order == cell.ColumnId);
                if (field != null)
                {
                    cell.Text = field.FieldName;
                }
            });

            // Without a GroupColumn, the rows are flat; otherwise grouped rows are built, followed
            // by group-sum rows for the columns in GroupSumList.
            List<TableTemplateRowViewModel> contractorRows = 
                totalCostProperties?.GroupColumn == null 
                ? BuildDataRows(currentCells, rowNumber, data)
                : BuildGroupSumDataRows(currentCells, rowNumber, data, requirement.GroupSumList);

            // The total row goes one past the highest row number; for example, rows 11 to 14 give
            // a total row 15. It is added only when the requirement listed total-sum columns and
            // the data returned totals.
            if (requirement.TotalSumList != null && data.TotalSums != null)
            {
                var overallRowNumber = contractorRows.Max(ctr => ctr.RowNumber) + 1;
                contractorRows.Add(BuildTotalRow(currentCells, data, requirement.TotalSumList, overallRowNumber));
            }

            return contractorRows;
        }

        /// <summary>
        /// ProjectList takes every current cell's ColumnId.Value, so each current cell needs a
        /// ColumnId. Sort and group settings default to empty when no properties are given.
        /// </summary>
        private TotalCostTemplateRequirement BuildTotalCostRequirement(
            List<TableTemplateCellViewModel> allCells,
            List<TableTemplateCellViewModel> currentCells,
            TotalCostProperties totalCostProperties,
            int periodId)
        {
            var requirement = new TotalCostTemplateRequirement()
            {
                ReferencePeriodId = periodId,
                ProjectList = currentCells.Select(cell => cell.ColumnId.Value).ToList(),

                SortColumns = totalCostProperties?.SortColumns ?? new List<SortColumn<int>>(),
                GroupColumn = totalCostProperties?.GroupColumn ?? new GroupColumn()
            };

            // For each total-sum formula cell, the current cell in the same Col contributes its
            // ColumnId; for example, a formula in Col 4 over a current cell with ColumnId 12 adds
            // 12. The list stays null when nothing matches, and BuildTotalCostRows then skips the
            // total row.
            allCells.Where(cell => cell.Value.IsTotalSumFunction()).ToList().ForEach(cell =>
            {
                var currentCell = currentCells.FirstOrDefault(c => c.Col == cell.Col);
                if (currentCell != null)
                {
                    if (requirement.TotalSumList == null)
                        requirement.TotalSumList = new List<int>();
                    requirement.TotalSumList.Add(currentCell.ColumnId.Value);
                }
            });

            // Follows the same Col matching for group-sum formulas; a null GroupSumList means no
            // group-sum rows are built.
            allCells.Where(cell => cell.Value.IsGroupSumFunction()).ToList().ForEach(cell =>
            {
                var currentCell = currentCells.FirstOrDefault(c => c.Col == cell.Col);
                if (currentCell != null)
                {
                    if (requirement.GroupSumList == null)
                        requirement.GroupSumList = new List<int>();
                    requirement.GroupSumList.Add(currentCell.ColumnId.Value);
                }
            });

            return requirement;
        }

        /// <summary>
        /// Builds one row per record, numbered from rowNumber + 1; for example, rowNumber 10 with
        /// three records gives rows 11, 12 and 13.
        /// </summary>
        private List<TableTemplateRowViewModel> BuildDataRows(
            List<TableTemplateCellViewModel> currentCells,
            int rowNumber,
            TableReportData reportData)
        {
            var rows = new List<TableTemplateRowViewModel>();

            var currentRowNumber = rowNumber + 1;

            foreach (var document in reportData.Records)
            {
                var row = BuildDataRow(currentCells, currentRowNumber, document, reportData.Fields);
                rows.Add(row);

                currentRowNumber++;
            }

            return rows;
        }

        /// <summary>
        /// Each record holds an array of subdocuments, and each subdocument becomes a data row.
        /// When remainingColumns has items, an IsGSum row built from the record's own fields
        /// follows each group. For example, rowNumber 10 with groups of two and one gives data 11
        /// and 12, sum 13, data 14 and sum 15.
        /// </summary>
        private List<TableTemplateRowViewModel> BuildGroupSumDataRows(
            List<TableTemplateCellViewModel> currentCells,
            int rowNumber,
            TableReportData reportData,
            List<int> remainingColumns)
        {
            var rows = new List<TableTemplateRowViewModel>();

            var currentRowNumber = rowNumber + 1;

            foreach (var document in reportData.Records)
            {
                foreach (var subdocument in document.GetValue(Domino.CommonResource.Constants.DynamicTitles.Data).AsBsonArray)
                {
                    var subdoc = subdocument.AsBsonDocument;
                    var row = BuildDataRow(currentCells, currentRowNumber, subdoc, reportData.Fields);
                    rows.Add(row);

                    currentRowNumber++;
                }

                if (CollectionHelpers.HasItems(remainingColumns))
                {
                    var remainingCells = new List<TableTemplateCellViewModel>();
                    foreach (var item in remainingColumns)
                    {
                        var currentCell = currentCells.FirstOrDefault(cell => cell.ColumnId == item);

                        // Builds the same field key that BuildDataRow looks up.
                        var identifier = string.Format(FormatConstants.FieldId, item);

                        // Columns missing from the record get no cell, so a sum row can hold fewer
                        // cells than the header.
                        if (document.TryGetValue(identifier, out var cellValue))
                        {
                            var currentField = reportData.Fields.FirstOrDefault(f => f.Order == item);
                            var cell = new TableTemplateCellViewModel()
                            {
                                Row = currentRowNumber,
                                Col = currentCell.Col,
                                ColumnId = currentCell.ColumnId
                            };

                            cell.Address = cell.BuildCellAddress();

                            // Value-to-Text pairs from DataFormats drive the display conversion;
                            // duplicate Value entries make ToDictionary throw.
                            cell.Text = cellValue.BsonToDisplayingString(
                            currentField.DataType,
                            currentField.DataFormat,
                            currentField.DataFormats?.ToDictionary(format => format.Value, format => format.Text));

                            remainingCells.Add(cell);
                        }
                    }

                    // The sum row takes the next number after the group's last data row.
                    var gSumRow = new TableTemplateRowViewModel()
                    {
                        RowNumber = currentRowNumber,
                        RowCells = remainingCells,
                        IsGSum = true
                    };

                    rows.Add(gSumRow);
                    currentRowNumber++;
                }
            }

            return rows;
        }

        /// <summary>
        /// Creates one cell per template cell with the same Col and ColumnId at the given row. Text
        /// is set only when the document holds that column's field key. The row is flagged IsData,
        /// which is the flag DeleteLinks uses to pick project rows.
        /// </summary>
        private TableTemplateRowViewModel BuildDataRow(List<TableTemplateCellViewModel> TableTemplateCells, int rowNumber, BsonDocument document, List<FieldViewModel> fields)
        {
            var cells = new List<TableTemplateCellViewModel>();
            foreach (var cell in TableTemplateCells)
            {
                // Fields are matched by Order equal to ColumnId, the same rule used to rename
                // header cells.
                FieldViewModel field = fields.FirstOrDefault(f => f.Order == cell.ColumnId);
                var cellViewModel = new TableTemplateCellViewModel()
                {
                    Row = rowNumber,
                    Col = cell.Col,
                    ColumnId = cell.ColumnId
                };

                cellViewModel.Address = cellViewModel.BuildCellAddress();

                if (document.TryGetValue(string.Format(FormatConstants.FieldId, cell.ColumnId.Value), out var value))
                {
                    cellViewModel.Text = value.BsonToDisplayingString(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(item => item.Value, item => item.Text));
                }

                cells.Add(cellViewModel);
            }

            return new TableTemplateRowViewModel()
            {
                RowNumber = rowNumber,
                RowCells = cells,
                IsData = true
            };
        }

        #endregion
    }
}
