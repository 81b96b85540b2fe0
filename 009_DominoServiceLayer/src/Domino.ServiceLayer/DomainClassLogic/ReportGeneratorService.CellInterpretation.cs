/*
 * Turns report template cells into display values. Cells are flattened in row and column order,
 * interpreted by value type, then formatted as numbers and styled with CSS. InterpretCellGroups
 * does most of the work: it fills cells by kind (pre-calculated or parsed node values, constant
 * text, consolidated text, maximum functions, node names and node-based sums), then runs Multiply,
 * TahsilDarsad and the remaining Summerizer cells in the order of their dependency map. The
 * doneCells dictionary, keyed by report template id, lets earlier results be reused when
 * UsePreCalculatedCells is set. Postponed cells get a second pass, without that reuse, before
 * formatting.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        #region report

        #region Interpret

        #region cells

        #region interpret all cells

        /// <summary>
        /// Entry point for a whole table: interprets every cell of every row as one flat list, then
        /// puts each row back in column order.
        /// </summary>
        private void InterpretCells(ReportInterpretingOptions reportInfo, List<TableTemplateRowViewModel> allCells, Dictionary<int, List<TableTemplateCellViewModel>> doneCells)
        {
            // Sorting by Row, then Col, places a cell at (1,5) before one at (2,1), so cells are
            // interpreted in reading order.
            var leafCells = allCells.SelectMany(x => x.RowCells).OrderBy(x => x.Row).ThenBy(x => x.Col).ToList();

            #region cellsWithOutFormula

            InterpretCells(reportInfo, leafCells, doneCells);

            #endregion

            #region cells With formula

            foreach (var item in allCells)
            {
                // Whatever order RowCells had before, each row leaves here with its cells sorted
                // by Col.
                item.RowCells = item.RowCells.OrderBy(x => x.Col).ToList();
            }

            #endregion
        }

        /// <summary>
        /// The order matters: all values are calculated first, postponed cells are then
        /// recalculated against them, and only then is text formatted and styled.
        /// </summary>
        private void InterpretCells(ReportInterpretingOptions reportInfo, List<TableTemplateCellViewModel> leafCells, Dictionary<int, List<TableTemplateCellViewModel>> doneCells)
        {
            InterpretCellGroups(reportInfo, leafCells, doneCells, null);

            InterpretLinkedCells(reportInfo, leafCells);

            // Numeric formatting is skipped when the interpretation is for a linked cell.
            if (!reportInfo.ForLinkedCell)
            {
                DecorateNumericCells(leafCells, reportInfo.AmountType, reportInfo.BeCalculated);
            }
            // decorate text
            if (!reportInfo.ForExcel && !reportInfo.JustDynamicValues)
            {
                // CSS classes and inline styles are only needed for on-screen output, so they are
                // skipped for Excel export and when only dynamic values are wanted.
                ApplyCellStyles(leafCells);
            }
        }

        private void InterpretCellGroups(ReportInterpretingOptions reportInfo, List<TableTemplateCellViewModel> leafCells, Dictionary<int, List<TableTemplateCellViewModel>> doneCells, List<TableTemplateCellViewModel> percentOrMultiplyAndTahsilDarsadCells)
        {
            // When the subset is null, every leaf cell is interpreted. Otherwise only the subset
            // is filled, while leafCells is still passed on as the set that formulas and functions
            // read from.
            percentOrMultiplyAndTahsilDarsadCells = percentOrMultiplyAndTahsilDarsadCells ?? leafCells;

            //Calc PeriodEquivalent
            var parentGeneratedNodesFromPreviousPeriod = PrepareNodeLists(percentOrMultiplyAndTahsilDarsadCells, reportInfo.Periods.CurrentPeriod.Id, reportInfo.Periods.ComparativePeriods.ToComparativePeriod());

            // Any cell that parses as a node reference gets its original and Excel values here,
            // whatever its value type. Summerizer cells among them are filled again further down.
            var leafCellsWithSimpleNode = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.IsNodeParsableCell()).ToList();
            ApplyPreCalculatedValues(leafCellsWithSimpleNode, reportInfo, doneCells);

            var percentCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Percent).ToList();
            ApplyConstantText(percentCells, reportInfo);

            var generalSumCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Gtotal).ToList();
            ApplyConsolidatedText(generalSumCells, reportInfo);

            var maximumCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Maximum).ToList();
            InterpretMaximumCells(maximumCells, leafCells, reportInfo, doneCells);

            var minimumCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Minimum).ToList();
            ApplyNodeNameText(minimumCells, parentGeneratedNodesFromPreviousPeriod);

            var summerizeCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Summerizer).ToList();
            // Node-parsable Summerizer cells are calculated straight from the node lists. The rest
            // depend on other cells and join the dependency pass below.
            var summerizeSpliteCellsResult = PartitionCells(summerizeCells);
            CalculateNodeCells(summerizeSpliteCellsResult.Item1, reportInfo, parentGeneratedNodesFromPreviousPeriod, doneCells);

            var mergedCells = percentOrMultiplyAndTahsilDarsadCells.Where(a => a.CellValueType == CellValueType.Multiply || a.CellValueType == CellValueType.TahsilDarsad).ToList();
            mergedCells.AddRange(summerizeSpliteCellsResult.Item2);
            // Multiply, TahsilDarsad and the non-node Summerizer cells are put into one map, so
            // that a cell of one kind can refer to a cell of another kind.
            var mergedCss = BuildCellDependencyMap(mergedCells);
            foreach (var item in OrderDependencyKeys(mergedCss))
            {
                // The address is looked up in the target cells, not in all leaf cells, and the
                // first cell with that address is used.
                var cell = percentOrMultiplyAndTahsilDarsadCells.FirstOrDefault(x => x.Address == item);
                #region parse
                switch (cell.CellValueType)
                {
                    case CellValueType.Multiply:
                        CalculateFormulaCell(cell, leafCells, reportInfo, doneCells);
                        break;
                    case CellValueType.TahsilDarsad:
                        CalculateFunctionCell(cell, leafCells, reportInfo, doneCells);
                        break;
                    case CellValueType.Summerizer:
                        CalculateCellValue(cell, reportInfo, leafCells, parentGeneratedNodesFromPreviousPeriod, doneCells);
                        break;
                }

                #endregion
            }

        }

        /// <summary>
        /// سلول های تابع بیشینه: مانند سلول های تابع دیگر از روی سلول هایی که به آنها ارجاع می دهند محاسبه می شوند
        /// </summary>
        private void InterpretMaximumCells(List<TableTemplateCellViewModel> maximumCells, List<TableTemplateCellViewModel> leafCells, ReportInterpretingOptions reportInfo, Dictionary<int, List<TableTemplateCellViewModel>> doneCells)
        {
            // Each maximum cell is calculated on its own, in list order. This happens before the
            // dependency pass of InterpretCellGroups runs.
            foreach (var cell in maximumCells)
            {
                CalculateFunctionCell(cell, leafCells, reportInfo, doneCells);
            }
        }

        private void InterpretLinkedCells(ReportInterpretingOptions reportInfo, List<TableTemplateCellViewModel> leafCells)
        {
            // Postponed cells need values from cells that the first pass has already filled.
            var postponedCells = leafCells.Where(a => a.Postpone).ToList();
            if (CollectionHelpers.HasItems(postponedCells))
            {
                // Every leaf cell that shares an address with a postponed cell is taken, including
                // the postponed cell itself.
                var linkedCells = leafCells.Where(a => postponedCells.Any(p => p.Address == a.Address)).ToList();
                // Passing null for doneCells means no pre-calculated values are reused, so these
                // cells are always recalculated.
                InterpretCellGroups(reportInfo, leafCells, null, linkedCells);
            }
        }

        private void ApplyConstantText(List<TableTemplateCellViewModel> leafCells, ReportInterpretingOptions reportInfo)
        {
            foreach (var cell in leafCells)
            {
                // Percent cells get fixed text from the report info, and their Excel value is then
                // derived from that text.
                cell.Text = cell.Value.GetConstant(reportInfo.ReportInfo);
                cell.SetExcelValue();
            }
        }

        private void ApplyConsolidatedText(List<TableTemplateCellViewModel> leafCells, ReportInterpretingOptions reportInfo)
        {
            foreach (var cell in leafCells)
            {
                // The lookup is rebuilt for each cell from GroupChildren, keyed by Value.
                // ToDictionary throws if two children share a Value.
                cell.Text = cell.Value.GetConsolidatedText(reportInfo.GroupChildren.ToDictionary(a => a.Value, b => b.Text), reportInfo.CurrentCompanyId);
                cell.SetExcelValue();
            }
        }

        private void DecorateNumericCells(List<TableTemplateCellViewModel> leafCells, AmountType amountType, bool beCalculated)
        {
            foreach (var cell in leafCells)
            {
                // Empty cells and constant cells keep their text unchanged.
                if (string.IsNullOrEmpty(cell.Text))
                    continue;
                if (cell.Value.IsConstant())
                    continue;

                var isNumber = cell.Text.IsNumber();
                // Numeric text is formatted unless the cell's data type is marked Persian, which
                // leaves such numbers as they are.
                if (isNumber && (cell.ExtraParams == null || cell.ExtraParams.DataType != CellDataTypes.Persian))
                {
                    cell.DecorateNumber(amountType);
                    cell.SetSignedValue(amountType);
                    // Calculated reports store the Excel value without the amount type. Other
                    // reports pass the amount type in.
                    if (beCalculated)
                        cell.SetExcelValue();
                    else
                        cell.SetExcelValue(amountType);
                }
            }
        }

        private void ApplyCellStyles(List<TableTemplateCellViewModel> allCells)
        {
            foreach (var cell in allCells)
            {
                if (!string.IsNullOrEmpty(cell.Text))
                {
                    // Persian text is centred and numeric text is left-aligned. The class is
                    // appended with a leading space, so each call adds another copy.
                    if (Regex.IsMatch(cell.Text, GeneralPatterns.PersianText))
                    {
                        cell.CellClass += " TextCenter";
                    }
                    else if (Regex.IsMatch(cell.Text, GeneralPatterns.NumericPattern))
                    {
                        cell.CellClass += " TextLeft";
                    }
                }

                // A cell without a style gets an empty style object, and its CellStyle is left as
                // it was. A style that produces null yields an empty CellStyle.
                if (cell.Style == null)
                {
                    cell.Style = new TableTemplateCellStyleViewModel();
                }
                else
                {
                    cell.CellStyle = (cell.Style.GenerateCellStyle() ?? "");
                }
            }
        }

        #endregion

        #region simple node

        private void ApplyPreCalculatedValues(List<TableTemplateCellViewModel> leafCells, ReportInterpretingOptions reportInfo, Dictionary<int, List<TableTemplateCellViewModel>> doneCells)
        {
            // Reuse happens only when it is switched on and doneCells holds an entry for this
            // template id. Otherwise every cell is computed afresh.
            if (reportInfo.UsePreCalculatedCells && doneCells != null
                && doneCells.Any(a => a.Key == reportInfo.ReportTemplateId))
            {
                var cells = doneCells[reportInfo.ReportTemplateId];

                foreach (var item in leafCells)
                {
                    // Cached cells are matched by address. A cell missing from the cache is
                    // computed normally.
                    var parsedCell = cells.FirstOrDefault(tc => tc.Address == item.Address);

                    if (parsedCell != null)
                    {
                        item.OriginalValue = parsedCell.OriginalValue;
                        item.ExcelValue = parsedCell.ExcelValue;
                    }
                    else
                    {
                        item.SetOriginalValue();
                        item.SetExcelValue();
                    }
                }
            }
            else
            {
                foreach (var item in leafCells)
                {
                    item.SetOriginalValue();
                    item.SetExcelValue();
                }
            }
        }

        #endregion

        #region node name

        private void ApplyNodeNameText(List<TableTemplateCellViewModel> nodeCells, Dictionary<int, List<NodeViewModel>> parentGeneratedNodesFromPreviousPeriod)
        {
            foreach (var cell in nodeCells)
            {
                // Only the first referenced node id is used. When it is 0, the cell is left
                // untouched.
                var nodeId = CollectionHelpers.GetFirstItem(cell.Value.GetNodesIdList());
                if (nodeId != 0)
                {
                    // A cell without a financial period looks in the node list stored under key 0.
                    var financialPeriod = (cell.ExtraParams?.FinancialPeriod ?? 0);
                    var currentNode = parentGeneratedNodesFromPreviousPeriod.TryGetValue(financialPeriod, out List<NodeViewModel> nodes) ? nodes.FirstOrDefault(x => x.Id == nodeId) : null;
                    // The display name is preferred over the name. An unknown period or node
                    // yields empty text.
                    cell.Text = currentNode != null ? (currentNode.DisplayName ?? currentNode.Name) : string.Empty;
                    cell.SetExcelValue();
                }
            }
        }

        #endregion

        #region sum

        private Tuple<List<TableTemplateCellViewModel>, List<TableTemplateCellViewModel>> PartitionCells(List<TableTemplateCellViewModel> summerizeCells)
        {
            // Item1 holds the node-parsable cells and Item2 holds the rest. The split is by
            // address, so a cell sharing an address with a node-parsable one is left out of Item2.
            var summerizeSplites = summerizeCells.Where(x => x.IsNodeParsableCell()).ToList();
            var datas = summerizeSplites.Select(x => x.Address).ToList();
            var summerisedDatas = summerizeCells.Where(x => !datas.Contains(x.Address)).ToList();
            return Tuple.Create(summerizeSplites, summerisedDatas);
        }

        private void CalculateNodeCells(List<TableTemplateCellViewModel> nodeCells, ReportInterpretingOptions reportInfo, Dictionary<int, List<NodeViewModel>> parentGeneratedNodesFromPreviousPeriod, Dictionary<int, List<TableTemplateCellViewModel>> doneCells)
        {
            // With reuse on, Text, OriginalValue, CreditorValue and DebtorValue are copied from
            // cached Summerizer cells with the same address. The addresses filled this way go into
            // uncompleteCells.
            if (reportInfo.UsePreCalculatedCells && doneCells != null
                                    && doneCells.Any(a => a.Key == reportInfo.ReportTemplateId))
            {
                var cells = doneCells[reportInfo.ReportTemplateId].Where(a => a.CellValueType == CellValueType.Summerizer).ToList();
                var uncompleteCells = new List<string>();
                foreach (var cl in cells)
                {
                    var cell = nodeCells.FirstOrDefault(tc => tc.Address == cl.Address);
                    if (cell != null)
                    {
                        cell.Text = cl.Text;
                        cell.OriginalValue = cl.OriginalValue;
                        cell.CreditorValue = cl.CreditorValue;
                        cell.DebtorValue = cl.DebtorValue;
                        uncompleteCells.Add(cell.Address);
                    }
                }

                // Cells filled from the cache are dropped, so only the remaining ones are
                // calculated.
                nodeCells = nodeCells.Where(a => !uncompleteCells.Contains(a.Address)).ToList();
            }

            // If every cell came from the cache, or there were none, there is nothing left to
            // generate.
            if (!CollectionHelpers.HasItems(nodeCells))
            {
                return;
            }

            var generateNodes = ApplyPreCalculatedValues(nodeCells, reportInfo, parentGeneratedNodesFromPreviousPeriod);
            foreach (var cell in nodeCells)
            {
                // A cell without parameters gets the template's account type, or 0 when the
                // template has none.
                if (cell.ExtraParams == null)
                {
                    cell.ExtraParams = new TableTemplateCellParamViewModel()
                                        .SetDefaultAccountType(reportInfo.TemplateAccountType ?? 0);
                }

                // Only generated node sets whose value account type matches the cell's account
                // type can feed it.
                var allowedCalculationOption = generateNodes.Where(a => a.ValueAccountType == cell.ExtraParams.AccountType)
                                                              .ToList();
                // With no matching node set, the text is cleared and the values are recomputed
                // from the cell itself.
                if (!CollectionHelpers.HasItems(allowedCalculationOption))
                {
                    cell.Text = string.Empty;
                    cell.SetOriginalValue();
                    cell.SetExcelValue();
                    continue;
                }

                // Both flags decide whether one tree type can drive the calculation. Either every
                // option comes from a single tree, or the value nodes are uniformly non-numeral or
                // uniformly numeral.
                var sameTreeSelected = allowedCalculationOption.Select(a => a.TreeId).Distinct().Count() == 1;

                var onlyMultiDimention = allowedCalculationOption.All(b => b.NodesWithValue.All(n => n.ValueType == Domino.CommonResource.Enums.ValueType.NonNumeral)) ||
                    allowedCalculationOption.All(b => b.NodesWithValue.All(n => n.ValueType != Domino.CommonResource.Enums.ValueType.NonNumeral));
                var linkNodeIds = cell.Value.GetNodesIdList();
                // These are the value nodes whose ids the cell's value lists, gathered across all
                // matching options.
                var linkNodes = allowedCalculationOption.SelectMany(a => a.NodesWithValue).Where(a => linkNodeIds.Contains(a.Id)).ToList();
                if (sameTreeSelected || onlyMultiDimention)
                {
                    // The first option's tree type stands for all of them. Summation trees take
                    // fiscal values, MultiDemSumm takes non-numeral values, and any other type
                    // takes numeral values.
                    switch (allowedCalculationOption.Select(a => a.TreeType).FirstOrDefault())
                    {
                        case TreeType.NormalSumm:
                        case TreeType.FinalSumm:
                        case TreeType.MainSumm:
                            ApplyFiscalValues(cell, linkNodes);
                            break;
                        case TreeType.MultiDemSumm:
                            ApplyNonNumeralValues(cell, linkNodes);
                            break;
                        default:
                            ApplyNumeralValues(cell, linkNodes);
                            break;
                    }
                }
                else
                {
                    // Mixed trees with mixed value kinds are handled node by node according to
                    // account types.
                    AssignAccountTypesAndApply(cell, linkNodes);
                }
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
