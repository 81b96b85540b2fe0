/*
 * Fills report table cells with values taken from account-tree nodes or from other cells.
 * ApplyPreCalculatedValues turns the node ids named in cell formulas into NodeCalculationOption
 * requests, one per root tree, and hands them to the tree service. CalculateCellValue then picks
 * the matching options and sends the cell to the fiscal, non-numeral or numeral writer according
 * to tree type. CalculateFormulaCell and CalculateFunctionCell evaluate spreadsheet-style
 * expressions after ReplaceCellReferences has swapped cell addresses for computed values, or has
 * marked the cell Postpone when a referenced cell is not ready. Each of these three calculators
 * first copies from the PreCalculatedCells cache for the template when UsePreCalculatedCells is
 * set.
 */
using Domino.Cache;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System.Collections.Generic;
using Domino.DomainClasses;
using Domino.DataLayer;
using System.Linq;
using System;
using Domino.Utility.Helper;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Builds one NodeCalculationOption per root tree across every cell in reportList, merging
        /// the node ids and cell addresses of all cells that touch that tree. A cell adds nothing
        /// when its financial period has no entry in NodeValues or its comparative period cannot be
        /// resolved. As a side effect, each cell's Value is rewritten without spaces.
        /// </summary>
        private List<NodeCalculationOption> ApplyPreCalculatedValues(List<TableTemplateCellViewModel> reportList, ReportInterpretingOptions interpretingOptions, Dictionary<int, List<NodeViewModel>> NodeValues)
        {
            var options = new List<NodeCalculationOption>();

            foreach (var item in reportList)
            {
                // Spaces are stripped before node ids are parsed, and the cleaned formula is
                // written back to the cell.
                item.Value = RegexHandler.RemoveSpaces(item.Value);

                var nodeIds = item.Value.GetNodesIdList();
                // An explicit, non-Default ValueSource wins. Otherwise a Consolidated id above
                // zero gives CompanyOrConsolidated, and a null or zero one gives Company. Example:
                // ExtraParams null with Consolidated 5 gives CompanyOrConsolidated.
                var valueSource = item.ExtraParams == null || item.ExtraParams.ValueSource == ValueSource.Default ? ((item.Consolidated ?? 0) > 0 ? ValueSource.CompanyOrConsolidated : ValueSource.Company) : item.ExtraParams.ValueSource;
                var valueAccountType = item.ExtraParams?.ValueAccountType ?? AccountType.Default;
                // Preiods
                var periods = interpretingOptions.Periods;
                // 0 is used when the cell names no financial period; ResolveComparativePeriodId
                // maps it to the current period.
                var financialPeriod = item.ExtraParams?.FinancialPeriod ?? 0;

                if (NodeValues.ContainsKey(financialPeriod))
                {
                    // Keeps only the loaded nodes this cell names and groups their ids by root
                    // tree; a node without RootId counts as its own root. Example: nodes 10 and 11
                    // with RootId 1, plus node 1 with no RootId, give {1: [10, 11, 1]}.
                    var query = NodeValues[financialPeriod].Where(o => nodeIds.Contains(o.Id)).GroupBy(o => o.RootId.GetValueOrDefault(o.Id)).ToDictionary(o => o.Key, o => o.Select(a => a.Id).ToList());
                    // Without ExtraParams the current period is used. With them, 0 also means
                    // current, and any other id must appear among the comparative periods or -1
                    // comes back.
                    int periodId = item.ExtraParams != null ? ResolveComparativePeriodId(item.ExtraParams.FinancialPeriod, periods.CurrentPeriod.Id, interpretingOptions.Periods.ComparativePeriods) : periods.CurrentPeriod.Id;

                    // -1 means the cell's comparative period is not part of this report, so the
                    // cell is skipped.
                    if (periodId != -1)
                    {
                        foreach (var node in query)
                        {
                            // Options are matched by TreeId only. The period, value source and
                            // account type therefore come from whichever cell created the option,
                            // even for later cells that share the tree.
                            var option = options.FirstOrDefault(o => o.TreeId == node.Key);
                            if (option == null)
                            {
                                option = new NodeCalculationOption
                                {
                                    TreeId = node.Key,
                                    PeriodId = periodId,
                                    ConsolidatedCompany = item.Consolidated,
                                    ValueSource = valueSource,
                                    ValueAccountType = valueAccountType,
                                };

                                options.Add(option);
                            }

                            if (item.Consolidated.HasValue)
                            {
                                var consolidatedPeriod = item.ExtraParams?.FinancialPeriod ?? 0;
                                // Each consolidated cell overwrites ConsolidatedCompanyPeriod on
                                // the shared option, so the last such cell for a tree decides it.
                                // -1 is stored when no period is found for that company.
                                var consolidatedCompanyPeriod = GetConsolidatedNodePeriod(consolidatedPeriod, interpretingOptions.Periods, item.Consolidated.Value);

                                option.ConsolidatedCompanyPeriod = consolidatedCompanyPeriod?.PeriodId ?? -1;
                            }

                            // Except keeps only ids not yet on the option and also drops repeats
                            // within the group, so Nodes holds each id once.
                            option.Nodes.AddRange(node.Value.Except(option.Nodes));

                            // The address is recorded once per tree the cell touches, so a cell
                            // spanning two trees appears in two options.
                            option.CellAddresses.Add(item.Address);
                        }
                    }
                }
            }

            // The options are passed to the tree service with the company type before they are
            // returned; CalculateCellValue reads NodesWithValue and TreeType from them afterwards.
            treeService.GetNodeValuesForReportTemplate(options, interpretingOptions.CurrentCompanyType);

            return options;
        }

        /// <summary>
        /// Maps a cell's financial period to a report period id. 0 gives currentPeriodId; another
        /// id is returned only if it is in periods, otherwise -1. Example: periodId 7 with
        /// comparative ids {5, 7} gives 7, while periodId 9 gives -1.
        /// </summary>
        private int ResolveComparativePeriodId(int periodId, int currentPeriodId, List<TemplatePeriodModel> periods)
        {
            if (periodId != 0)
            {
                return periods.FirstOrDefault(o => o.Id == periodId)?.Id ?? -1;
            }

            return currentPeriodId;
        }

        /// <summary>
        /// Finds the period of the given company that backs a consolidated cell. Company 0 gets a
        /// new CompanyPeriod holding the report's current or matching comparative period id. Any
        /// other company is looked up in that period's ConsolidatedPeriods. A null result means no
        /// match, which ApplyPreCalculatedValues stores as -1.
        /// </summary>
        public CompanyPeriod GetConsolidatedNodePeriod(int comparativePeriod, PeriodsCollection collection, int companyId)
        {
            if (companyId == 0)
            {
                var result = new CompanyPeriod() { CompanyId = 0 };

                if (comparativePeriod == 0)
                {
                    var currentPeriod = collection.CurrentPeriod;
                    result.PeriodId = currentPeriod.Id;
                    return result;
                }
                else
                {
                    // For company 0 with an unknown comparative id, control falls through to the
                    // lookup below, which searches the same list and returns null.
                    var comparativePeriodModel = collection.ComparativePeriods.FirstOrDefault(p => p.Id == comparativePeriod);
                    if (comparativePeriodModel != null)
                    {
                        result.PeriodId = comparativePeriodModel.Id;
                        return result;
                    }
                }
            }

            if (comparativePeriod == 0)
            {
                return collection.CurrentPeriod.ConsolidatedPeriods.FirstOrDefault(o => o.CompanyId == companyId);
            }

            var period = collection.ComparativePeriods.FirstOrDefault(o => o.Id == comparativePeriod);

            if (period == null)
            {
                return null;
            }

            return period.ConsolidatedPeriods.FirstOrDefault(o => o.CompanyId == companyId);
        }

        /// <summary>
        /// Writes a fiscal result into the cell. Text comes from evaluating the cell formula over
        /// the node values with the cell's account type, or is empty when no nodes matched.
        /// ExtraParams must be non-null; CalculateCellValue ensures this before calling.
        /// </summary>
        private void ApplyFiscalValues(TableTemplateCellViewModel cell, List<NodeViewModel> CalcResultList)
        {
            cell.Text = CalcResultList.Any() ? TableTemplateCalculator.CalculateMappingFiscalValues(cell.Value, CalcResultList.Select(o => new ReportTreeNode
            {
                Id = o.Id,
                Value = o.Value,
                AccountType = o.AccountType,
            }).ToList(), cell.ExtraParams.AccountType) : "";

            cell.SetOriginalValue();

            // With a single node, the node's own account type picks the positive side; with
            // several, the cell's configured account type does. Items must be NodeAddModel
            // instances for the cast to succeed. Example: OriginalValue 250 from one Creditor node
            // gives CreditorValue "250" and DebtorValue "-250".
            if (CalcResultList.Count == 1)
            {
                var nodeModel = (NodeAddModel)CalcResultList.FirstOrDefault();

                switch (nodeModel.AccountType)
                {
                    case AccountType.Creditor:
                        cell.CreditorValue = cell.OriginalValue.ToString();
                        cell.DebtorValue = (-1 * cell.OriginalValue).ToString();
                        break;
                    case AccountType.Debtor:
                        cell.DebtorValue = cell.OriginalValue.ToString();
                        cell.CreditorValue = (-1 * cell.OriginalValue).ToString();
                        break;
                    // Default leaves both side values as they were; when they are null,
                    // ReplaceCellReferences falls back to OriginalValue.
                    default:
                        break;
                }
            }
            else
            {
                switch (cell.ExtraParams.AccountType)
                {
                    case AccountType.Creditor:
                        cell.CreditorValue = cell.OriginalValue.ToString();
                        cell.DebtorValue = (-1 * cell.OriginalValue).ToString();
                        break;
                    case AccountType.Debtor:
                        cell.DebtorValue = cell.OriginalValue.ToString();
                        cell.CreditorValue = (-1 * cell.OriginalValue).ToString();
                        break;
                    default:
                        break;
                }
            }

            cell.SetExcelValue();
        }

        /// <summary>
        /// For text-valued trees, the raw node values go to the non-numeral calculator and no
        /// OriginalValue is derived.
        /// </summary>
        private void ApplyNonNumeralValues(TableTemplateCellViewModel cell, List<NodeViewModel> CalcResultList)
        {
            var list = CalcResultList.Select(o => o.Value).ToList();

            cell.Text = TableTemplateCalculator.CalculateNonNumeralValues(list);
            cell.SetExcelValue();
        }

        /// <summary>
        /// Evaluates the cell formula with each node value bound to the key "NodeId" plus its id.
        /// Example: node 42 with value "1500" becomes NodeId42 → "1500", and a null value becomes
        /// "". Node ids must be distinct because Dictionary.Add throws on a repeated key. An empty
        /// node list leaves Text empty.
        /// </summary>
        private void ApplyNumeralValues(TableTemplateCellViewModel cell, List<NodeViewModel> nodes)
        {
            var dict = new Dictionary<string, string>();

            foreach (var node in nodes)
            {
                var key = $"NodeId{node.Id}";
                var value = node.Value ?? "";

                dict.Add(key, value);
            }

            cell.Text = dict.Any() ? TableTemplateCalculator.CalculateNumeralValues(cell.Value, dict) : "";
            cell.SetOriginalValue();
            cell.SetExcelValue();
        }

        /// <summary>
        /// Used when nodes from several trees have mixed value types. Each node still on Default
        /// gets an account type from its sign and is stored as an absolute value before the fiscal
        /// calculation. A value that fails to parse counts as 0 and becomes Debtor. Example: "-300"
        /// becomes Creditor with value "300". The nodes are changed in place.
        /// </summary>
        private void AssignAccountTypesAndApply(TableTemplateCellViewModel cell, List<NodeViewModel> nodes)
        {
            foreach (var node in nodes.Where(o => ((NodeAddModel)o).AccountType == AccountType.Default))
            {
                decimal.TryParse(node.Value, out var value);
                ((NodeAddModel)node).AccountType = value < 0 ? AccountType.Creditor : AccountType.Debtor;
                node.Value = value < 0 ? (-1 * value).ToString() : value.ToString();
            }

            ApplyFiscalValues(cell, nodes);
        }

        /// <summary>
        /// Computes a node-formula cell. It copies the cached result when one exists for the same
        /// template and address. Otherwise it builds options for this cell alone, keeps those whose
        /// ValueAccountType equals the cell's AccountType, and writes the result by tree type. If
        /// nothing matches, the cell keeps its current Text.
        /// </summary>
        private void CalculateCellValue(TableTemplateCellViewModel conflictedCell, ReportInterpretingOptions interpretingOptions, List<TableTemplateCellViewModel> cells, Dictionary<int, List<NodeViewModel>> NodeValues, Dictionary<int, List<TableTemplateCellViewModel>> PreCalculatedCells)
        {
            // Cached values are used only when the flag is set, the cache holds the template id
            // and it has a cell at this address; otherwise calculation proceeds normally.
            if (interpretingOptions.UsePreCalculatedCells && PreCalculatedCells != null && PreCalculatedCells.Any(o => o.Key == interpretingOptions.ReportTemplateId))
            {
                var item = PreCalculatedCells[interpretingOptions.ReportTemplateId].FirstOrDefault(o => o.Address == conflictedCell.Address);

                if (item != null)
                {
                    conflictedCell.Text = item.Text;
                    conflictedCell.OriginalValue = item.OriginalValue;
                    conflictedCell.CreditorValue = item.CreditorValue;
                    conflictedCell.DebtorValue = item.DebtorValue;
                    return;
                }
            }

            var options = ApplyPreCalculatedValues(new List<TableTemplateCellViewModel> { conflictedCell }, interpretingOptions, NodeValues);

            // Setting AccountType based of ExpandTable value and mapping table account type
            if (conflictedCell.ExtraParams == null)
            {
                // A default ExtraParams is created here, after ApplyPreCalculatedValues has run,
                // so the options built above carry ValueAccountType Default for this cell.
                conflictedCell.ExtraParams = new TableTemplateCellParamViewModel().SetDefaultAccountType(interpretingOptions.TemplateAccountType.GetValueOrDefault());
            }

            var searchResult = options.Where(o => o.ValueAccountType == conflictedCell.ExtraParams.AccountType).ToList();

            if (!searchResult.Any())
            {
                return;
            }

            // True when every matching option belongs to one tree.
            bool hasSumOfMultiTypeTrees = searchResult.Select(o => o.TreeId).Distinct().Count() == 1;
            // True when the matching nodes are all non-numeral or all numeral. Mixed value types
            // across several trees send the cell to AssignAccountTypesAndApply.
            bool hasAllFiscalValues = searchResult.All(o => o.NodesWithValue.All(n => n.ValueType == Domino.CommonResource.Enums.ValueType.NonNumeral)) || searchResult.All(o => o.NodesWithValue.All(n => n.ValueType != Domino.CommonResource.Enums.ValueType.NonNumeral));

            var nodeIds = conflictedCell.Value.GetNodesIdList();

            var calcResultList = searchResult.SelectMany(o => o.NodesWithValue).Where(o => nodeIds.Contains(o.Id)).ToList();

            // The formula is kept so it can be restored after evaluation. A postponed cell returns
            // early, but in that case ReplaceCellReferences has already handed back the formula
            // unchanged.
            var tempFormula = conflictedCell.Value;
            conflictedCell.Value = ReplaceCellReferences(conflictedCell.Value, conflictedCell, cells);

            if (conflictedCell.Postpone)
            {
                return;
            }

            if (hasSumOfMultiTypeTrees || hasAllFiscalValues)
            {
                // The first option's tree type picks the writer: Asset, Liability and Incom are
                // fiscal, Sifasa is non-numeral, and any other type is numeral.
                switch (searchResult.Select(o => o.TreeType).FirstOrDefault())
                {
                    case TreeType.Asset:
                    case TreeType.Liability:
                    case TreeType.Incom:
                        ApplyFiscalValues(conflictedCell, calcResultList);
                        break;
                    case TreeType.Sifasa:
                        ApplyNonNumeralValues(conflictedCell, calcResultList);
                        break;
                    default:
                        ApplyNumeralValues(conflictedCell, calcResultList);
                        break;
                }
            }
            else
            {
                AssignAccountTypesAndApply(conflictedCell, calcResultList);
            }

            // Restoring the formula keeps cell references in Value, so the cell can be evaluated
            // again on a later pass.
            conflictedCell.Value = tempFormula;
        }

        /// <summary>
        /// Evaluates a Calculate cell in four steps: cached result first, then middle-column
        /// function expansion for the cell's row, then reference substitution, then evaluation. A
        /// postponed cell gets no new Text, so the caller can revisit it once its inputs have
        /// values.
        /// </summary>
        private void CalculateFormulaCell(TableTemplateCellViewModel item, List<TableTemplateCellViewModel> cells, ReportInterpretingOptions interpretingOptions, Dictionary<int, List<TableTemplateCellViewModel>> PreCalculatedCells)
        {
            if (interpretingOptions.UsePreCalculatedCells && PreCalculatedCells != null && PreCalculatedCells.Any(o => o.Key == interpretingOptions.ReportTemplateId))
            {
                var preCalculatedItem = PreCalculatedCells[interpretingOptions.ReportTemplateId].FirstOrDefault(o => o.Address == item.Address);

                if (preCalculatedItem != null)
                {
                    item.Text = preCalculatedItem.Text;
                    item.OriginalValue = preCalculatedItem.OriginalValue;
                    item.CreditorValue = preCalculatedItem.CreditorValue;
                    item.DebtorValue = preCalculatedItem.DebtorValue;
                    return;
                }
            }

            var value = item.Value;

            if (value.HasMiddleColumnFunction())
            {
                value = value.BuildColumnFunction(item.Row);
            }

            value = ReplaceCellReferences(value, item, cells);

            if (item.Postpone)
            {
                return;
            }

            item.Text = TableTemplateCalculator.CalculateFormula(value);
            item.SetOriginalValue();
            item.SetExcelValue();
        }

        /// <summary>
        /// Uses the same cache and postpone handling as CalculateFormulaCell. A column function is
        /// expanded for the cell's row, and a custom sum is rewritten by BuildSumFunction, before
        /// references are substituted.
        /// </summary>
        private void CalculateFunctionCell(TableTemplateCellViewModel item, List<TableTemplateCellViewModel> cells, ReportInterpretingOptions interpretingOptions, Dictionary<int, List<TableTemplateCellViewModel>> PreCalculatedCells)
        {
            if (interpretingOptions.UsePreCalculatedCells && PreCalculatedCells != null && PreCalculatedCells.Any(o => o.Key == interpretingOptions.ReportTemplateId))
            {
                var preCalculatedItem = PreCalculatedCells[interpretingOptions.ReportTemplateId].FirstOrDefault(o => o.Address == item.Address);

                if (preCalculatedItem != null)
                {
                    item.Text = preCalculatedItem.Text;
                    item.OriginalValue = preCalculatedItem.OriginalValue;
                    item.CreditorValue = preCalculatedItem.CreditorValue;
                    item.DebtorValue = preCalculatedItem.DebtorValue;
                    return;
                }
            }

            var value = item.Value;

            if (item.Value.IsColumnFunction())
            {
                value = item.Value.BuildColumnFunction(item.Row);
            }
            else if (item.Value.IsCustomSumFunction())
            {
                value = item.Value.BuildSumFunction();
            }

            value = ReplaceCellReferences(value, item, cells);

            if (item.Postpone)
            {
                return;
            }

            item.Text = TableTemplateCalculator.CalculateFunction(value);

            item.SetOriginalValue();
            item.SetExcelValue();
        }

        /// <summary>
        /// Substitutes referenced cells' values into a formula and records the referenced
        /// addresses, minus any self-reference, in item.CellsInFormula. If a referenced cell is
        /// postponed, or has a formula but no Text yet, item is marked Postpone and the formula
        /// comes back unchanged. When item is already postponed on entry, that check is skipped:
        /// the second pass substitutes whatever is available and clears Postpone.
        /// </summary>
        private string ReplaceCellReferences(string value, TableTemplateCellViewModel item, List<TableTemplateCellViewModel> cells)
        {
            var addresses = value.GetCellAddresses();

            if (addresses.Contains(item.Address))
            {
                addresses.Remove(item.Address);
            }

            item.CellsInFormula = addresses;

            if (addresses.Count > 0)
            {
                var dict = new Dictionary<string, string>();

                foreach (var address in addresses)
                {
                    var colum = cells.FirstOrDefault(o => o.Address == address);

                    if (colum != null && (colum.Postpone || (string.IsNullOrEmpty(colum.Text) && !string.IsNullOrEmpty(colum.Value))) && !item.Postpone)
                    {
                        // item.Postpone is false here, so this always sets it to true and the
                        // early return follows.
                        item.Postpone = !item.Postpone;

                        if (item.Postpone)
                        {
                            return value;
                        }
                    }

                    if (!dict.ContainsKey(address))
                    {
                        // Only existing cells not typed String get an entry; missing cells and
                        // String cells are not put in the map.
                        if (colum != null && (colum.ExtraParams == null || colum.ExtraParams.DataType != CellDataTypes.String))
                        {
                            if (!string.IsNullOrEmpty(colum.Text))
                            {
                                // A Creditor item reads the source's CreditorValue and any other
                                // item reads its DebtorValue, each falling back to OriginalValue
                                // when null. Example: a Creditor item referring to a cell whose
                                // CreditorValue is "-250" substitutes "-250". A cell with empty
                                // Text contributes "".
                                var v = item.ExtraParams?.AccountType != AccountType.Creditor ? colum.DebtorValue ?? colum.OriginalValue.ToString() : colum.CreditorValue ?? colum.OriginalValue.ToString();
                                dict.Add(address, v);
                            }
                            else
                            {
                                dict.Add(address, "");
                            }
                        }
                    }
                }

                // The flag passed is true only for Calculate and Mapping_Result cells.
                value = value.ReplaceAddressesWithValues(dict, item.CellValueType == CellValueType.Calculate || item.CellValueType == CellValueType.Mapping_Result);
                item.Postpone = false;
            }

            return value;
        }

        /// <summary>
        /// Maps each cell address to the addresses its formula reads, excluding self-references. It
        /// uses the same column and sum function expansions as CalculateFunctionCell and
        /// CalculateFormulaCell. Cells are ordered by row then column, so for a repeated address
        /// the first in that order wins; constants are scanned unchanged.
        /// </summary>
        private Dictionary<string, List<string>> BuildCellDependencyMap(List<TableTemplateCellViewModel> cells)
        {
            cells = cells.OrderBy(o => o.Row).ThenBy(o => o.Col).ToList();
            string formula;

            var addresses = new Dictionary<string, List<string>>();

                foreach (var item in cells)
            {
                if (!addresses.ContainsKey(item.Address))
                {
                    formula = item.Value;

                    switch (item.CellValueType)
                    {
                        case CellValueType.Constant:
                            break;
                        case CellValueType.Function:
                            if (item.Value.IsColumnFunction())
                            {
                                formula = item.Value.BuildColumnFunction(item.Row);
                            }
                            else if (item.Value.IsCustomSumFunction())
                            {
                                formula = item.Value.BuildSumFunction();
                            }
                            break;
                        case CellValueType.Calculate:
                            if (item.Value.HasMiddleColumnFunction())
                            {
                                formula = item.Value.BuildColumnFunction(item.Row);
                            }
                            break;
                        default:
                            break;
                    }

                    var addressList = formula.GetCellAddresses();

                    if (addressList.Contains(item.Address))
                    {
                        addressList.Remove(item.Address);
                    }

                    addresses.Add(item.Address, addressList);
                }
            }

            return addresses;
        }
    }
}
