/*
 * Builds and post-processes the rows and cells of a generated table report: a total row from
 * calculated sums, an index column, row heights and styles copied from a template row, blank cells
 * filling gaps, and company consolidation of cells. ApplyConsolidation stamps each cell's
 * Consolidated company id, using a layout rule chosen by template type. FillConsolidatedNodes and
 * FillNodeIdValues then read those ids through the rows that hold a consolidated
 * Consolidate-column cell, and rewrite Responsibility-column text. The helpers change the passed
 * lists, rows and cells in place, except BuildTotalRow, which returns a new row.
 */
namespace Domino.ServiceLayer
{
    using AutoMapper;
    using Domino.CommonResource.Enums;
    using Domino.DataLayer;
    using Domino.DomainClasses;
    using Domino.Utility.Extensions;
    using Domino.ViewModels;
    using Domino.ViewModels.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using TableEnums = Domino.CommonResource.Enums.TableEnums;
    using Domino.Cache;
    using MongoDB.Bson;
    using System.Web;


    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Builds the sum row at row index sumIndex. It holds one cell per id in bIds that has an
        /// entry in TotalSums, keyed by the id as a string; ids without a sum get no cell, so the
        /// row may be sparse. Each cell takes its column from the template cell whose ColumnId
        /// equals the id. Its text comes from formatting the sum with the data type and formats of
        /// the field whose Order equals the id.
        /// </summary>
        private TableTemplateRowViewModel BuildTotalRow(List<TableTemplateCellViewModel> rept, TableReportData calculatedValues, List<int> bIds, int sumIndex)
        {
            var rowCells = new List<TableTemplateCellViewModel>();

            foreach (var id in bIds)
            {
                var relatedCell = rept.FirstOrDefault(x => x.ColumnId == id);

                if (calculatedValues.TotalSums.TryGetValue(id.ToString(), out BsonValue sumVal))
                {
                    var cellFieldDetail = calculatedValues.Fields.FirstOrDefault(x => x.Order == id);

                    TableTemplateCellViewModel cell = new TableTemplateCellViewModel()
                    {
                        Row = sumIndex,
                        Col = relatedCell.Col,
                        ColumnId = relatedCell.ColumnId,
                    };

                    cell.Address = cell.BuildCellAddress();
                    // The field's format list is turned into a Value-to-Text lookup for the
                    // formatter; with no DataFormats, null is passed instead.
                    cell.Text = sumVal.BsonToDisplayingString(cellFieldDetail.DataType, cellFieldDetail.DataFormat, cellFieldDetail.DataFormats?.ToDictionary(key => key.Value, val => val.Text));
                    rowCells.Add(cell);
                }
            }

            return new TableTemplateRowViewModel()
            {
                RowCells = rowCells,
                IsCSum = true,
                RowNumber = sumIndex
            };
        }

        /// <summary>
        /// Adds an index cell to every row in dataRows, in the column of the template cell whose
        /// ColumnId equals indexColummId; without such a template cell nothing is added.
        /// </summary>
        private void AppendRowIndexCells(List<TableTemplateCellViewModel> rept, int indexColummId, List<TableTemplateRowViewModel> dataRows)
        {

            var indexCell = rept.FirstOrDefault(x => x.ColumnId == indexColummId);

            if (indexCell == null)
            {
                return;
            }

            var colIdx = 0;

            foreach (var row in dataRows)
            {
                TableTemplateCellViewModel cell = new TableTemplateCellViewModel()
                {
                    Row = row.RowNumber,
                    Col = indexCell.Col,
                };

                cell.Address = cell.BuildCellAddress();
                // Only data rows advance the counter, so rows [data, non-data, data] get 1, empty
                // and 2, each number formatted with IndexFormat. Non-data rows still get an empty
                // cell, so the column has a cell in every row.
                cell.Text = row.IsData ? string.Format(CultureInfoConstant.IndexFormat, ++colIdx) : string.Empty;
                row.RowCells.Add(cell);
            }
        }

        /// <summary>
        /// Gives every data row the height of the template row numbered baseRowIdx; if no such row
        /// exists, heights stay as they are.
        /// </summary>
        private void ApplyTableRowsHeight(List<TableTemplateRowViewModel> rept, int baseRowIdx, List<TableTemplateRowViewModel> dataRows)
        {

            var baseRow = rept.FirstOrDefault(x => x.RowNumber == baseRowIdx);
            if (baseRow == null)
            {
                return;
            }
            foreach (var dRow in dataRows)
            {
                dRow.Height = baseRow.Height;
            }
        }

        /// <summary>
        /// Pads each row that has fewer than cellCount cells by adding an empty cell at every
        /// column of nodeRow where the row has no cell yet; rows already at cellCount are left
        /// alone. The new cells carry only position and address, no text or style.
        /// </summary>
        private void AddCellsFromRow(int cellCount, List<TableTemplateRowViewModel> dataRows, TableTemplateRowViewModel nodeRow)
        {
            foreach (var bRow in dataRows.Where(x => x.RowCells.Count < cellCount).ToList())
            {
                foreach (var bRowCell in nodeRow.RowCells.Where(x => !bRow.RowCells.Any(c => c.Col == x.Col)).ToList())
                {

                    TableTemplateCellViewModel clone = new TableTemplateCellViewModel()
                    {
                        Row = bRow.RowNumber,
                        Col = bRowCell.Col,
                    };

                    clone.Address = clone.BuildCellAddress();

                    bRow.RowCells.Add(clone);
                }
            }

        }

        /// <summary>
        /// Copies the base row's height to every data row, then gives each data cell the Style of
        /// the base cell in the same column. Cells in columns the base row lacks keep their style,
        /// and if the base row has two cells in one column, the later one wins.
        /// </summary>
        private void MergeRowCells(List<TableTemplateRowViewModel> dataRows, TableTemplateRowViewModel baseRow)
        {

            dataRows.ForEach(dRow =>
            {
                dRow.Height = baseRow.Height;
            });

            var allBaseRowCells = baseRow.RowCells;

            var allRowCells = dataRows.SelectMany(x => x.RowCells).ToList();

            foreach (var baseCell in allBaseRowCells)
            {
                allRowCells.Where(cell => cell.Col == baseCell.Col)
                    .ToList()
                    .ForEach(cell => cell.Style = baseCell.Style);
            }
        }

        /// <summary>
        /// Finds the rows that carry a consolidated Consolidate cell and gathers the distinct node
        /// ids referenced by Responsibility cells in those rows. It fetches their descendant
        /// node-company bindings from the tree service in one call, then substitutes the company
        /// names into the cells.
        /// </summary>
        private void FillConsolidatedNodes(int comId, List<TableTemplateCellViewModel> dataRows)
        {
            var consRowNumbers = CollectNodeIds(dataRows);

            var filtered = ExtractDistinctNodeIds(dataRows, consRowNumbers);

            var consUnitDescThese = treeService.GetConsolidateNodesDescendnets(filtered, comId, 0);

            ReplaceNodeNames(dataRows, consRowNumbers, consUnitDescThese);
        }

        /// <summary>
        /// Returns row numbers, not node ids: the Row of each Consolidate-column cell whose
        /// Consolidated has a value, as the Consolidate methods below assign. A row appears once
        /// per such cell, so duplicates are possible.
        /// </summary>
        private List<int> CollectNodeIds(List<TableTemplateCellViewModel> dataRows)
        {
            return dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate && x.Consolidated.HasValue)
                .ToList()
                .Select(x => x.Row)
                .ToList();
        }

        /// <summary>
        /// Parses the node id list out of each Responsibility cell's Value in the given rows,
        /// flattens the lists and drops repeats, so a node used in several rows is looked up once.
        /// </summary>
        private List<int> ExtractDistinctNodeIds(List<TableTemplateCellViewModel> dataRows, List<int> rowNumbers)
        {
            return dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Responsibility && rowNumbers.Contains(x.Row))
                .ToList()
                .Select(dr =>
                {
                    return dr.Value.GetNodesIdList();
                }).SelectMany(x => x.ToList()).Distinct().ToList();
        }

        /// <summary>
        /// Each consolidated row takes its company id from its Consolidate cell. Each
        /// Responsibility cell in those rows acts as a template, and every cell in the same column
        /// across all consolidated rows is rewritten from it; when several Responsibility cells
        /// share a column, the last one processed sets the text.
        /// </summary>
        private void ReplaceNodeNames(List<TableTemplateCellViewModel> dataRows, List<int> rowNumbers, List<NodeCompanyBind> consUnitDescThese)
        {
            List<LabelPair<int, int>> rowCompanies = dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate && x.Consolidated.HasValue)
                .Select(x => new LabelPair<int, int>(x.Row, x.Consolidated.Value)).ToList();

            // The ToList snapshots each cell's text before the loop, so rewriting a Responsibility
            // cell does not change the template used for later ones.
            foreach (var nodeCell in dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Responsibility && rowNumbers.Contains(x.Row))
                .Select(x => new TripleContainer<int, int, string>(x.Row, x.Col, x.Value)).ToList())
            {
                var masterNodeIds = nodeCell.Tertiary.GetNodesIdList();

                // Keeps only bindings whose master node is named in this template.
                var nodeBinds = consUnitDescThese.Where(x => masterNodeIds.Contains(x.MasterNodeId)).ToList();

                foreach (var dataRow in dataRows.Where(x => x.Col == nodeCell.Secondary && rowNumbers.Contains(x.Row)).ToList())
                {
                    var companyId = rowCompanies.FirstOrDefault(x => x.Left == dataRow.Row)?.Right;

                    if (!companyId.HasValue)
                    {
                        dataRow.Value = string.Empty;
                    }
                    else
                    {
                        // A cell is blanked when none of those bindings belong to its row's
                        // company.
                        var companyBinds = nodeBinds.Where(x => x.ConsolidateCompany == companyId).ToList();

                        if (companyBinds.Count == 0)
                        {
                            dataRow.Value = string.Empty;
                        }
                        else
                        {
                            dataRow.Value = nodeCell.Tertiary;

                            // Each placeholder for a master node id, formatted with
                            // NodeConsIdFormat, is replaced by the names of the row's companies
                            // bound to that node, joined with LinkConsList. Example: with ids 5
                            // and 7, where only 5 is bound, to companies A and B, the placeholder
                            // for 5 becomes A and B joined by the separator, and the placeholder
                            // for 7 becomes empty.
                            foreach (var respesIdInItem in masterNodeIds)
                            {
                                var tempStr = string.Format(CultureInfoConstant.NodeConsIdFormat, respesIdInItem);

                                var respsCon = companyBinds
                                    .Where(x => x.MasterNodeId == respesIdInItem)
                                    .Select(x => x.CompanyName).ToList();

                                var replaceVal = string.Join(CultureInfoConstant.LinkConsList, respsCon);

                                dataRow.Value = dataRow.Value.Replace(tempStr, replaceVal);

                                // After each id's replacement, a value ending with the separator
                                // has one trailing character cut.
                                if (!string.IsNullOrEmpty(dataRow.Value) && dataRow.Value.EndsWith(CultureInfoConstant.LinkConsList))
                                {
                                    dataRow.Value = dataRow.Value.Remove(dataRow.Value.Length - 1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same rows and columns as ReplaceNodeNames, but copies each Responsibility
        /// cell's raw text unchanged into the cells of its column in rows that have a company.
        /// There is no tree lookup and no placeholder substitution.
        /// </summary>
        private void FillNodeIdValues(List<TableTemplateCellViewModel> dataRows)
        {
            var rowNumbers = CollectNodeIds(dataRows);

            List<LabelPair<int, int>> rowCompanies = dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate && x.Consolidated.HasValue)
                .Select(x => new LabelPair<int, int>(x.Row, x.Consolidated.Value)).ToList();

            foreach (var nodeCell in dataRows.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Responsibility && rowNumbers.Contains(x.Row))
                .Select(x => new TripleContainer<int, int, string>(x.Row, x.Col, x.Value)).ToList())
            {
                foreach (var dataRow in dataRows.Where(x => x.Col == nodeCell.Secondary && rowNumbers.Contains(x.Row)).ToList())
                {
                    var companyId = rowCompanies.FirstOrDefault(x => x.Left == dataRow.Row)?.Right;

                    if (!companyId.HasValue)
                    {
                        dataRow.Value = string.Empty;
                    }
                    else
                    {
                        dataRow.Value = nodeCell.Tertiary;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses, by template type, how Consolidate-column cells spread their company id to other
        /// cells; types not listed leave Consolidated untouched.
        /// </summary>
        private void ApplyConsolidation(List<TableTemplateCellViewModel> rept, int comId, TemplateTableType templType)
        {
            switch (templType)
            {
                case TemplateTableType.BPC:
                case TemplateTableType.BPCByFreqWithoutBid:
                    ConsolidateOrderedCells(rept, comId);
                    break;
                case TemplateTableType.BU:
                    ConsolidateFlaggedCells(rept, comId);
                    break;
                case TemplateTableType.PA:
                    ConsolidateGroupedCells(rept, comId);
                    break;
                default:
                    break;
            }

        }

        private void ConsolidateOrderedCells(List<TableTemplateCellViewModel> rept, int comId)
        {
            var consCells = rept.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate)
                .OrderBy(x => x.Col)
                .ThenBy(x => x.Row)
                .ToList();

            if (!CollectionHelpers.HasItems(consCells))
            {
                return;
            }

            foreach (var consCell in consCells)
            {
                var consId = consCell.Value.GetConsolidatedValue();
                // A parsed value equal to comId is stored as 0.
                if (consId == comId)
                {
                    consId = 0;
                }

                // Because consCells are sorted by column then row, the first match with a later
                // row is the nearest Consolidate cell below. Example: with Consolidate cells in
                // column 2 at rows 3 and 8, rows 3 to 7 of column 2 get the first cell's id and
                // rows 8 and below get the second's. Cells in other columns are not touched.
                var nextConsCell = consCells.FirstOrDefault(x => x.Col == consCell.Col && x.Row > consCell.Row);

                var cells = nextConsCell == null
                    ? rept.Where(x => x.Col == consCell.Col && x.Row >= consCell.Row)
                    : rept.Where(x => x.Col == consCell.Col && x.Row >= consCell.Row && x.Row < nextConsCell.Row);

                foreach (var cell in cells)
                {
                    cell.Consolidated = consId;
                }
            }
        }

        /// <summary>
        /// Every cell in any row whose column is at or right of a Consolidate cell takes that
        /// cell's id. Consolidate cells are handled in list order and later ones overwrite, so a
        /// cell ends with the id of the last listed Consolidate cell at or left of its column. With
        /// Consolidate cells listed as column 1 then 4, columns 1 to 3 get column 1's id and 4
        /// onward get column 4's; listed as 4 then 1, every column from 1 gets column 1's id.
        /// </summary>
        private void ConsolidateFlaggedCells(List<TableTemplateCellViewModel> rept, int comId)
        {
            var consCells = rept.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate).ToList();

            if (!CollectionHelpers.HasItems(consCells))
            {
                return;
            }

            foreach (var consCell in consCells)
            {
                var consId = consCell.Value.GetConsolidatedValue();
                if (consId == comId)
                {
                    consId = 0;
                }

                foreach (var cell in rept.Where(x => x.Col >= consCell.Col))
                {
                    cell.Consolidated = consId;
                }
            }
        }

        /// <summary>
        /// Works row by row: each Consolidate cell gives its id to the cells in its own row at or
        /// right of its column. A later Consolidate cell in the same row overwrites the part they
        /// share.
        /// </summary>
        private void ConsolidateGroupedCells(List<TableTemplateCellViewModel> rept, int comId)
        {
            var consCells = rept.Where(x => x.ColumnId == (int)TableEnums.TableBaseColumnType.Consolidate).ToList();

            if (!CollectionHelpers.HasItems(consCells))
            {
                return;
            }

            foreach (var consCell in consCells)
            {
                var consId = consCell.Value.GetConsolidatedValue();
                if (consId == comId)
                {
                    consId = 0;
                }

                foreach (var cell in rept.Where(x => x.Row == consCell.Row && x.Col >= consCell.Col))
                {
                    cell.Consolidated = consId;
                }
            }
        }
    }
}
