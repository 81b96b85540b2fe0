/*
 * Validates and saves report templates. The validators check sum formulas and node references in
 * cells and return the first problem as an ErrorMessage carrying the offending cell address, or
 * null when the template passes. FindNodesInReportContentToSave builds a dictionary from financial
 * period to nodes, in the form SaveReportData takes as usedNodes. SaveReportData maps the view
 * model, rewrites node codes in cell formulas to node ids, reconciles link sources with the tagged
 * cells, copies layout and properties into the stored ReportContent and commits.
 * InitializeFinancialReportData follows the same link and copy path for a content record but
 * leaves node codes untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.ViewModels.Report;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Check overall validation in template
        /// </summary>
        private ErrorMessage ValidateCellsContainOnlyNodes(TableTemplateData tableData)
        {
            // Cells from every row are pooled into one list, so the check ignores row boundaries.
            var allCells = tableData.ReportRows.SelectMany(r => r.RowCells).ToList();

            // For cells that parse as node references, the Tag is collected; for address cells,
            // the Value is collected. The two lists are compared below.
            var allNodeCells = allCells.Where(c => c.IsNodeParsableCell()).Select(c => c.Tag).ToList();

            var allAdderessCells = allCells.Where(c => c.IsAddressParsableCell()).Select(c => c.Value).ToList();

            // Except yields the node tags that no address cell holds as its value, and only the
            // first is reported. For example, node tags {A, B} against address values {A} give B.
            var invalidCell = allNodeCells.Except(allAdderessCells).FirstOrDefault();

            // A null result means the template passed this check.
            if (invalidCell == null) return null;

            return new ErrorMessage
            {
                Code = ErrorCodes.CellCanContainJustNodes,
                KeyValues =
                    {
                        new KeyValuePair { Key = Constants.JavascriptValidationRule.Address, Value = invalidCell }
                    }
            };
        }

        private ErrorMessage ValidateGroupSumColumn(GroupColumn column, List<TableTemplateCell> columnCells)
        {
            // Only cells whose value is a custom sum function matter here. With none, the column
            // needs no grouping and the check passes.
            var sumCells = columnCells.Where(cell => cell.Value.IsCustomSumFunction()).ToList();

            if (sumCells.Count <= 0) return null;

            // A missing column, or one whose Id is 0, counts as no grouping. Only the first sum
            // cell's address is reported, even when several exist.
            if (column == null || column.Id == 0)
            {
                var sumCell = sumCells.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.GroupSumFunctionNeedsGrouping,
                    KeyValues =
                    {
                        new KeyValuePair { Key = Constants.JavascriptValidationRule.Address, Value = sumCell.Address }
                    }
                };
            }

            return null;
        }


        public ErrorMessage CheckTotalCostSumCellTypes(string tableId, int periodId, int referencePeriodId,
            List<TableTemplateCell> allCells, List<TableTemplateCell> columnCells)
        {
            // The scheme supplies the table fields whose DataType decides whether a column may be
            // summed.
            var table = dynamicTableService.FindScheme(tableId, periodId, referencePeriodId);

            // Only these three data types are accepted as targets of a sum function.
            var availableCellTypes = new List<TableEnums.DataType>
            {
                TableEnums.DataType.Number,
                TableEnums.DataType.SelectField,
                TableEnums.DataType.Money
            };

            var sumCells = allCells.Where(cell => cell.Value.IsTotalSumFunction()).ToList();

            // Total-sum cells come first and group-sum cells follow, so when both kinds fail, a
            // total-sum cell is reported first.
            sumCells.AddRange(allCells.Where(cell => cell.Value.IsGroupSumFunction()));

            foreach (var sumCell in sumCells)
            {
                var columnName = sumCell.Value.GetColumnName();

                // The column name taken from the sum formula is matched against the Value of the
                // column-header cells. Sums whose column has no header cell are skipped, not
                // reported.
                var columnCell = columnCells.FirstOrDefault(cell => cell.Value == columnName);

                if (columnCell == null) continue;

                var columnId = columnCell.Value.GetColumnId();

                // The column id parsed from the header cell is compared with a field's Order, not
                // its Id. A sum pointing at an order the scheme lacks is skipped.
                var column = table.Fields.FirstOrDefault(col => col.Order == columnId);

                if (column == null) continue;

                // The first sum over a column of any other type stops the loop and returns its
                // address. Later cells are not checked.
                if (!availableCellTypes.Contains(column.DataType))
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.SumFunctionMustBeOnNumeralColumn,
                        KeyValues =
                        {
                            new KeyValuePair {Key = Constants.JavascriptValidationRule.Address, Value = sumCell.Address}
                        }
                    };
            }

            return null;
        }

        public ErrorMessage CheckTotalCostSumPositions(List<TableTemplateCell> allCells)
        {
            // The checks run in a fixed order: repeated total sums in a column, then repeated
            // group sums in a column, then a total and a group sum on the same row. The first
            // failure is returned.
            var firstSumCells = allCells.Where(cell => cell.Value.IsTotalSumFunction()).ToList();

            //check if there are no multiple sum functions in the same column
            var alreadyUsedColumns = new List<int>();

            // The first cell seen in a column is accepted and a later one in the same column
            // fails. For example, total sums in columns 2, 5 and 2 report the third cell's
            // address.
            foreach (var cell in firstSumCells)
                if (!alreadyUsedColumns.Contains(cell.Col))
                    alreadyUsedColumns.Add(cell.Col);
                else
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.CantHaveMultipleTotalSumInColumn,
                        KeyValues =
                        {
                            new KeyValuePair {Key = Constants.JavascriptValidationRule.Address, Value = cell.Address}
                        }
                    };

            var secondSumCells = allCells.Where(cell => cell.Value.IsGroupSumFunction()).ToList();

            //check if there are no multiple sum functions in the same column
            var alreadyUsedColumns2 = new List<int>();

            // The same per-column rule as above, applied on its own to group-sum cells, so one
            // column may hold one total sum and one group sum.
            foreach (var cell in secondSumCells)
                if (!alreadyUsedColumns2.Contains(cell.Col))
                    alreadyUsedColumns2.Add(cell.Col);
                else
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.CantHaveMultipleGroupSumInColumn,
                        KeyValues =
                        {
                            new KeyValuePair {Key = Constants.JavascriptValidationRule.Address, Value = cell.Address}
                        }
                    };

            // This finds the first total-sum cell that shares its Row with any group-sum cell.
            var reportTotalCostFunctionCell =
                firstSumCells.FirstOrDefault(cell => secondSumCells.Any(groupCell => groupCell.Row == cell.Row));

            if (reportTotalCostFunctionCell == null) return null;

            return new ErrorMessage
            {
                Code = ErrorCodes.CantHaveGroupAndTotalInSameRow,
                KeyValues =
                {
                    new KeyValuePair {Key = Constants.JavascriptValidationRule.Address, Value = reportTotalCostFunctionCell.Address}
                }
            };
        }

        public Dictionary<int, List<NodeViewModel>> FindNodesInReportContentToSave(TableTemplateDataViewModel model,
            int periodId, List<ComparativePeriod> comparativePeriods)
        {
            //key == financialperiod , value == nodes
            var usedNodes = new Dictionary<int, List<NodeViewModel>>();

            // Only node-parsable cells count. Without any, the empty dictionary is returned and no
            // tree lookups are made.
            var allCells = model.ReportRows.SelectMany(r => r.RowCells).Where(c => c.IsNodeParsableCell()).ToList();

            if (!allCells.Any()) return usedNodes;

            // Cells without ExtraParams or a FinancialPeriod fall into key 0, which stands for the
            // current periodId.
            var cellContainsFinancialPeriodGrop = allCells.GroupBy(c => c.ExtraParams?.FinancialPeriod ?? 0);

            foreach (var cellGroup in cellContainsFinancialPeriodGrop.ToList())
            {
                var finPeriod = cellGroup.Key;

                // Node codes are gathered from all formulas in the group and deduplicated, so each
                // code is looked up once per period.
                var allValues = cellGroup
                    .SelectMany(c => c.Value.GetNodesCodeList()).Distinct().ToList();

                // A nonzero key must match one of the comparative periods, otherwise the result is
                // 0 and the group is skipped. For example, key 7 with comparative ids {3, 7} looks
                // up period 7, while key 9 yields nothing.
                var tempPeriodId = finPeriod != 0 ? comparativePeriods.FirstOrDefault(o => o.Id == finPeriod)?.Id ?? 0 : periodId;

                if (tempPeriodId == 0) continue;

                var nodes = treeService.GetNodesByCodeList(allValues, tempPeriodId);

                // The dictionary is keyed by the group's period key, 0 included, which is the key
                // ManageNodesCells reads from each cell's ExtraParams.
                usedNodes.Add(finPeriod, nodes);
            }

            return usedNodes;
        }

        public void InitializeFinancialReportData(ReportContent existedContent, TableTemplateData reportTable,
            int periodId, int companyId, CompanyType companyType)
        {
            // The template lookup decides inside ManageFinancialReportCells whether new tags and
            // link sources are generated or existing ones are reconciled.
            var oldTemplate = FindReportTemplate(reportTable.Id);
            // This runs before UpdateRows because it writes the final tags onto the reportTable
            // cells, which are then stored in the content.
            ManageFinancialReportCells(reportTable, oldTemplate, periodId, companyId, companyType);

            AddLinkDestinationsForTemplate(reportTable, periodId);

            // Unlike SaveReportData, this path sets the template id, and it writes the cell values
            // as they are, without rewriting node codes.
            existedContent.ReportTemplateId = reportTable.Id;

            existedContent.Rows = reportTable.Rows;
            existedContent.Cols = reportTable.Cols;
            existedContent.Linked = (HasLinkertable(reportTable.ReportRows));

            existedContent.UpdateRows(reportTable.ReportRows);

            existedContent.UpdateWidthes(reportTable.ColsWidth);

            existedContent.UpdateHiddenRows(reportTable.HiddenRows);
            existedContent.UpdateHiddenCols(reportTable.HiddenCols);
            existedContent.UpdateTotalCostProperties(reportTable.TotalCostProperties);
            existedContent.UpdateFinancialProperties(reportTable.FinancialProperties);
            existedContent.UpdateBinds(reportTable.CellBinds);
            existedContent.UpdateCharts(reportTable.ChartList);
            // The summary is built with an empty node dictionary, so no node data is available to
            // it here.
            var summary = BuildSummaryWithNodes(reportTable.ReportRows, new Dictionary<int, List<NodeViewModel>>());
            existedContent.UpdateSummary(summary);

            // The content is added to the repository and then committed in one step, together with
            // the link changes queued above.
            reportContents.Add(existedContent);

            unitOfWork.Commit();
        }

        public ReportSaveResponseModel SaveReportData(TableTemplateDataViewModel model, int periodId, int companyId,
            CompanyType companyType, Dictionary<int, List<NodeViewModel>> usedNodes)
        {
            // From here on, the mapped domain object is worked on. The view model is used again
            // only for TableId in the summary branch.
            var reportTable = mapper.Map<TableTemplateData>(model);

            var oldTemplate = FindReportTemplate(reportTable.Id);

            var existedContent = FindReportContent(reportTable.Id);
            // A missing content record ends the save before any link or cell change is made.
            if (existedContent == null)
            {
                var errorResponse = new ReportSaveResponseModel
                {
                    Errors = { new ErrorMessage { Code = ErrorCodes.RecordNotFound } }
                };
                return errorResponse;
            }

            var allCells = reportTable.ReportRows.SelectMany(r => r.RowCells).ToList();
            // Node codes in the cell formulas are replaced by node ids before the links and rows
            // are saved, so the stored values carry ids.
            ManageNodesCells(allCells, usedNodes);

            // Link sources are reconciled after the node rewrite and before UpdateRows, so the
            // stored rows hold the tags that the link sources use.
            ManageFinancialReportCells(reportTable, oldTemplate, periodId, companyId, companyType);

            AddLinkDestinationsForTemplate(reportTable, periodId);

            existedContent.Rows = reportTable.Rows;
            existedContent.Cols = reportTable.Cols;
            existedContent.Linked = (HasLinkertable(reportTable.ReportRows));

            existedContent.UpdateRows(reportTable.ReportRows);

            existedContent.UpdateWidthes(reportTable.ColsWidth);
            existedContent.UpdateHiddenRows(reportTable.HiddenRows);
            existedContent.UpdateHiddenCols(reportTable.HiddenCols);
            existedContent.UpdateTotalCostProperties(reportTable.TotalCostProperties);
            existedContent.UpdateFinancialProperties(reportTable.FinancialProperties);

            existedContent.UpdateBinds(reportTable.CellBinds);
            existedContent.UpdateCharts(reportTable.ChartList);

            // Templates of type ReportSchemaField get a table summary built from the view model's
            // TableId. All others get a summary built from the nodes looked up per period.
            var summary = oldTemplate.TemplateTableType == TemplateTableType.ReportSchemaField
                ? BuildTableSummary(reportTable.ReportRows, model.TableId)
                : BuildSummaryWithNodes(reportTable.ReportRows, usedNodes);
            existedContent.UpdateSummary(summary);

            // The content is marked as changed before BulkCommit, which persists it together with
            // the link deletions and additions queued earlier.
            unitOfWork.MarkAsChanged(existedContent);
            unitOfWork.BulkCommit();

            // The response lists every cell's address with its final value, so the caller receives
            // the rewritten formulas.
            var response = new ReportSaveResponseModel
            {
                CellsTag = reportTable.ReportRows.SelectMany(r => r.RowCells)
                    .Select(c => new KeyValuePair { Key = c.Address, Value = c.Value })
                    .ToList()
            };
            return response;
        }

        /// <summary>
        /// This function's use is to change tag attribute of select fields in report, from formulaId to formula concated with "/"
        /// In such a way that: /someFormula#/Group.CustomField - > @SomeNodeId#/Group.CustomField , with available nodes
        /// or:   /Group.CustomField - > @SomeNodeId#/Group.CustomField , with unavailable nodes (when nodes where deleted between report edits)
        /// </summary>
        /// <summary>
        /// منابع لینک سلول های برچسب دار گزارش را ثبت می کند: در قالب تازه برچسب و منبع تازه می سازد،
        /// وگرنه منابع سلول هایی که دیگر برچسب ندارند را با مقصدهایشان حذف و بقیه را به روز می کند
        /// </summary>
        private void ManageFinancialReportCells(TableTemplateData reportTable, ReportTemplate oldTemplate, int periodId, int companyId, CompanyType companyType)
        {
            // Tag changes are made on this mapped view model. The loop at the end copies them back
            // onto the domain cells.
            var model = mapper.Map<TableTemplateDataViewModel>(reportTable);
            // Only cells with a non-blank Tag take part in linking.
            var taggedCells = model.ReportRows.SelectMany(r => r.RowCells).Where(c => !string.IsNullOrWhiteSpace(c.Tag)).ToList();

            if (oldTemplate == null)
            {
                // With no stored template, every tagged cell is given a freshly generated tag and
                // a new link source.
                SaveCellLinks(taggedCells, periodId, model);
            }
            else
            {
                // Source tags that no tagged cell still carries are the removed ones. Their
                // sources and destinations are deleted, and the remaining sources are passed on to
                // be updated.
                var sources = GetCachedSources(periodId, reportTable.Id);
                var removedTags = sources.Select(s => s.Tag).Except(taggedCells.Select(c => c.Tag)).ToList();
                DeleteLinks(sources, removedTags, periodId);
                UpdateLinkSources(taggedCells, sources, model, periodId);
            }

            var tableCells = reportTable.ReportRows.SelectMany(r => r.RowCells).ToList();
            // Tags are copied by Address from the view-model cells to the domain cells. Tagged
            // cells with no matching address are left as they are.
            foreach (var taggedCell in taggedCells)
            {
                var tableCell = tableCells.FirstOrDefault(c => c.Address == taggedCell.Address);
                if (tableCell != null)
                    tableCell.Tag = taggedCell.Tag;
            }
        }

        private void ManageNodesCells(List<TableTemplateCell> allCells, Dictionary<int, List<NodeViewModel>> usedNodes)
        {
            // Each node-parsable cell's formula is rewritten step by step, one code at a time, and
            // written back to the cell at the end.
            var nodeCells = allCells.Where(c => c.IsNodeParsableCell()).ToList();

            foreach (var nodeCell in nodeCells)
            {
                var formula = nodeCell.Value;

                var nodesList = formula.GetNodesCodeList();

                // Cells without ExtraParams use key 0, the same key FindNodesInReportContentToSave
                // gives to the current period.
                var financialPeriod = nodeCell.ExtraParams?.FinancialPeriod ?? 0;

                var tempUsedNodes = new List<NodeViewModel>();

                // When the cell's period has nodes, they are tried first. A code missing there
                // falls back to the first node with that code in any period.
                if (usedNodes.TryGetValue(financialPeriod, out tempUsedNodes))
                {
                    var tempNodes = tempUsedNodes.Where(n => nodesList.Contains(n.Code)).ToList();

                    foreach (var code in nodesList)
                    {
                        var tempNode = tempNodes.FirstOrDefault(n => n.Code == code);

                        if (tempNode != null)
                        {
                            // The branch depends on IsTreeNode of the formula as it stands at this
                            // step. Each branch replaces its own prefix, the code and the closing
                            // tag with the id placed in the matching format.
                            formula = formula.IsTreeNode()
                                ? formula.Replace(Constants.ReportKeys.SelectedFieldPrefix + code +
                                                  Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewSelectedCellFormat, tempNode.Id))
                                : formula.Replace(Constants.ReportKeys.TreeNodePrefix + code +
                                                  Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewTreeCellFormat, tempNode.Id));
                        }
                        else
                        {
                            var allNodes = usedNodes.Values.SelectMany(v => v).ToList();

                            var node = allNodes.FirstOrDefault(n => n.Code == code);

                            if (node != null)
                            {
                                formula = formula.IsTreeNode()
                                    ? formula.Replace(Constants.ReportKeys.SelectedFieldPrefix + code +
                                                      Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewSelectedCellFormat, node.Id))
                                    : formula.Replace(Constants.ReportKeys.TreeNodePrefix + code +
                                                      Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewTreeCellFormat, node.Id));
                            }
                        }
                    }
                }
                else
                {
                    // When the dictionary has no entry for the cell's period, every code is looked
                    // up across all periods. Codes found nowhere stay unchanged in the formula.
                    foreach (var code in nodesList)
                    {
                        var allNodes = usedNodes.Values.SelectMany(v => v).ToList();

                        var node = allNodes.FirstOrDefault(n => n.Code == code);

                        if (node == null) continue;

                        formula = formula.IsTreeNode()
                            ? formula.Replace(Constants.ReportKeys.SelectedFieldPrefix + code +
                                              Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewSelectedCellFormat, node.Id))
                            : formula.Replace(Constants.ReportKeys.TreeNodePrefix + code +
                                              Constants.ReportKeys.CloseSignedTag, string.Format(Constants.ReportKeys.NewTreeCellFormat, node.Id));
                    }
                }

                nodeCell.Value = formula;
            }
        }

        /// <summary>
        /// This function deletes the link sources of the given addresses together with their destinations
        /// </summary>
        private void DeleteLinks(List<LinkSource> sources, List<string> addresses, int templateId)
        {
            // Only sources whose Tag is in the given list are deleted, so an empty list removes
            // nothing.
            var filteredSources = sources
                .Where(s => addresses.Contains(s.Tag)).ToList();

            // The destinations are fetched by the same tags, using templateId and a fixed 0 as the
            // last argument.
            var destinations = GetCachedDestinationBasedOnTags(addresses, templateId, 0);

            // Destinations are passed to DeleteThisRange before their sources. The save methods
            // commit only after all link changes.
            unitOfWork.DeleteThisRange(destinations);

            unitOfWork.DeleteThisRange(filteredSources);
        }

        /// <summary>
        /// This function is to manage update linksources for new templ.
        /// in new templates, we must change the destination of links to new addresses after setting cells
        /// </summary>
        private void SaveCellLinks(List<TableTemplateCellViewModel> cells, int templateId,
            TableTemplateDataViewModel model)
        {
            // One unique tag is requested per tagged cell. The loop relies on GenerateUniqueTags
            // returning at least that many.
            var rows = cells.Count;

            var oldAddresses = GenerateUniqueTags(templateId, rows);

            var i = 0;
            // Tags are assigned in list order. For example, three tagged cells receive the first,
            // second and third generated tag.
            foreach (var cell in cells)
            {
                cell.Tag = oldAddresses[i];
                i++;
            }

            var allCells = model.ReportRows.SelectMany(r => r.RowCells).ToList();

            // The link sources are built after the tags are assigned, so each source carries its
            // cell's new tag. All cells are passed along with the tagged ones.
            var newSources = GetLinkSourceForTemplate(cells, allCells, templateId, model.Id);

            unitOfWork.AddThisRange(newSources);
        }

        /// <summary>
        /// Deletes the link sources of the given cells and applies each cell's formula in its link source
        /// </summary>
        private void ManageLinkSources(List<TableTemplateCellViewModel> cells, List<LinkSource> sources,
            int templateId)
        {
            var modelAddresses = cells.Select(c => c.Tag).ToList();

            // Existing links are deleted first. ApplyFormulaInLinkSource is then called on each
            // cell, which keeps its current tag.
            DeleteLinks(sources, modelAddresses, templateId);

            cells.ForEach(c => c.ApplyFormulaInLinkSource());
        }
    }
}
