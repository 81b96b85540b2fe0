/*
 * Validates a table report template before it is saved and collects the problems in a
 * CommonResponse as errors or warnings. ValidateTableTemplate runs field-level validation first,
 * then the duplicate-address check, and only then a chain of checks chosen by the stored
 * template's table type. Each chain runs its checks in a fixed order and stops at the first
 * failure, so at most one structural error comes back per call. The loop check walks cell
 * references recursively through GetReferencedAddresses and ResolveCellReference, sharing one path
 * set per root cell. Compare-period mismatches are the only findings reported as warnings.
 */
using Domino.ActionLogger;
using Domino.DomainClasses;
using Domino.FileStorage;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Stops early after field validation or a duplicate address, because the later checks look
        /// cells up by address and assume each address is unique. The branch is chosen from the
        /// template found by viewModel.Id, not from the submitted data. Table types without a case
        /// get no checks beyond the first two. Compare-period warnings are gathered only for Normal
        /// and Distribution templates, and only alongside their structural errors.
        /// </summary>
        private CommonResponse ValidateTableTemplate(TableTemplateData viewModel, int contractDuration, int definedUnitsCount, int reportPackageDuration, Dictionary<int, List<NodeViewModel>> financialNodes, List<ComparativePeriod> comparativePeriods)
        {
            CommonResponse response = new CommonResponse { Errors = fluentValidationService.ValidateCelluarData(viewModel) };
            if (response.Errors.Any()) return response;

            ErrorMessage errorMessage = CheckDuplicateCellAddresses(viewModel);
            if (errorMessage != null)
            {
                response.Errors.Add(errorMessage);
                return response;
            }

            var tableTemplateEntityModel = FindReportTemplate(viewModel.Id);
            var nodes = financialNodes.SelectMany(c => c.Value).ToList();

            List<ErrorMessage> errorMessages;
            List<ErrorMessage> warningMessages;

            switch (tableTemplateEntityModel.TemplateTableType)
            {
                case TemplateTableType.Normal:
                case TemplateTableType.Distribution:
                    errorMessages = ValidateTemplateStructure(viewModel, financialNodes, contractDuration);
                    if (errorMessages != null && errorMessages.Any()) response.Errors.AddRange(errorMessages);
                    warningMessages = ValidateComparePeriod(viewModel, contractDuration, comparativePeriods);
                    if (warningMessages != null && warningMessages.Any()) response.Warnings.AddRange(warningMessages);
                    break;
                case TemplateTableType.AssetMovementSchedule:
                    ErrorMessage errorMessage1 = ValidateConsolidatedTemplate(viewModel, financialNodes, contractDuration);
                    if (errorMessage1 != null) response.Errors.Add(errorMessage1);
                    break;
                case TemplateTableType.Lease:
                    ErrorMessage errorMessage2 = ValidateFirstRowConsolidation(viewModel, reportPackageDuration, financialNodes, contractDuration);
                    if (errorMessage2 != null) response.Errors.Add(errorMessage2);
                    break;
                case TemplateTableType.CustomSumColumn:
                    ErrorMessage errorMessage3 = CheckTotalCostSum(viewModel, contractDuration, definedUnitsCount);
                    if (errorMessage3 != null) response.Errors.Add(errorMessage3);
                    break;
            }
            return response;
        }

        /// <summary>
        /// Reports only the first duplicated address in group order. For example, the addresses A1,
        /// B1, A1 give one group A1 with count 2, so A1 is reported even if other duplicates exist.
        /// </summary>
        private ErrorMessage CheckDuplicateCellAddresses(TableTemplateData viewModel)
        {
            var cellAddresses = viewModel.ReportRows.SelectMany(p => p.RowCells).Select(c => c.Address).ToList();
            var duplicateCellAddress = cellAddresses.GroupBy(p => p).Where(g => g.Count() > 1).ToList();
            if (duplicateCellAddress.Any())
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.DuplicateCellAddressFound,
                    KeyValues = {new KeyValuePair {Key = ErrorMessageKeys.CellAddress, Value = duplicateCellAddress.FirstOrDefault()?.Key}}
                };
            }

            return null;
        }

        /// <summary>
        /// Returns a one-item list holding the first failing check, or null when every check
        /// passes. The caller treats null and an empty list the same way. The order matters: the
        /// mixed-node check runs before the loop search, and the loop search runs before the period
        /// lookup.
        /// </summary>
        private List<ErrorMessage> ValidateTemplateStructure(TableTemplateData viewModel, Dictionary<int, List<NodeViewModel>> financialNodes, int contractDuration)
        {
            ErrorMessage errorMessage0 = CheckNodesInCellTextuality(viewModel, financialNodes);
            if (errorMessage0 != null) return new List<ErrorMessage> { errorMessage0 };

            ErrorMessage errorMessage1 = CheckLoopInCellValues(viewModel);
            if (errorMessage1 != null) return new List<ErrorMessage> { errorMessage1 };

            ErrorMessage errorMessage2 = CheckPeriod(viewModel, contractDuration);
            if (errorMessage2 != null) return new List<ErrorMessage> { errorMessage2 };

            ErrorMessage errorMessage3 = CheckTotalCostSumCell(viewModel);
            if (errorMessage3 != null) return new List<ErrorMessage> { errorMessage3 };

            ErrorMessage errorMessage4 = CheckManualDecimalNumberFormat(viewModel);
            if (errorMessage4 != null) return new List<ErrorMessage> { errorMessage4 };

            return null;
        }

        /// <summary>
        /// Runs the same checks as the Lease chain, except the final first-row value check. Unlike
        /// the Normal chain, it also requires every referenced node code to exist and every cell to
        /// hold only nodes.
        /// </summary>
        private ErrorMessage ValidateConsolidatedTemplate(TableTemplateData viewModel, Dictionary<int, List<NodeViewModel>> financialNodes, int contractDuration)
        {
            ErrorMessage errorMessage0 = CheckNodesInCellTextuality(viewModel, financialNodes);
            if (errorMessage0 != null) return errorMessage0;

            ErrorMessage errorMessage1 = ValidateCellNodes(viewModel, financialNodes.SelectMany(c => c.Value).ToList());
            if (errorMessage1 != null) return errorMessage1;

            ErrorMessage errorMessage2 = ValidateCellsContainOnlyNodes(viewModel);
            if (errorMessage2 != null) return errorMessage2;

            ErrorMessage errorMessage3 = CheckLoopInCellValues(viewModel);
            if (errorMessage3 != null) return errorMessage3;

            ErrorMessage errorMessage4 = CheckPeriod(viewModel, contractDuration);
            if (errorMessage4 != null) return errorMessage4;

            ErrorMessage errorMessage5 = CheckTotalCostSumCell(viewModel);
            if (errorMessage5 != null) return errorMessage5;

            // Consolidated-group cells may appear only in row 1. The first such cell found in a
            // higher row is reported.
            TableTemplateCell invalidConsolidatedCell = viewModel.ReportRows.SelectMany(p => p.RowCells).Where(c => c.GetCellInfoType() == CellInfoType.ConsolidatedGroup).ToList().FirstOrDefault(p => p.Row > 1);
            if (invalidConsolidatedCell != null)
                return new ErrorMessage { Code = ErrorCodes.InvalidConsolidatedCell, KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = invalidConsolidatedCell.Address } } };

            return null;
        }

        /// <summary>
        /// Runs the same chain as ValidateConsolidatedTemplate, then also pins the value of the
        /// row-1 consolidated cells to the report package duration.
        /// </summary>
        private ErrorMessage ValidateFirstRowConsolidation(TableTemplateData viewModel, int reportPackageDuration, Dictionary<int, List<NodeViewModel>> financialNodes, int contractDuration)
        {
            ErrorMessage errorMessage0 = CheckNodesInCellTextuality(viewModel, financialNodes);
            if (errorMessage0 != null) return errorMessage0;

            ErrorMessage errorMessage1 = ValidateCellNodes(viewModel, financialNodes.SelectMany(c => c.Value).ToList());
            if (errorMessage1 != null) return errorMessage1;

            ErrorMessage errorMessage2 = ValidateCellsContainOnlyNodes(viewModel);
            if (errorMessage2 != null) return errorMessage2;

            ErrorMessage errorMessage3 = CheckLoopInCellValues(viewModel);
            if (errorMessage3 != null) return errorMessage3;

            ErrorMessage errorMessage4 = CheckPeriod(viewModel, contractDuration);
            if (errorMessage4 != null) return errorMessage4;

            ErrorMessage errorMessage5 = CheckTotalCostSumCell(viewModel);
            if (errorMessage5 != null) return errorMessage5;

            var consolidatedCells = viewModel.ReportRows.SelectMany(p => p.RowCells).Where(c => c.GetCellInfoType() == CellInfoType.ConsolidatedGroup).ToList();
            TableTemplateCell invalidConsolidatedCell = consolidatedCells.FirstOrDefault(p => p.Row > 1);
            if (invalidConsolidatedCell != null)
                return new ErrorMessage { Code = ErrorCodes.InvalidConsolidatedCell, KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = invalidConsolidatedCell.Address } } };

            // The value is compared as text. With reportPackageDuration 12, a row-1 consolidated
            // cell must hold exactly "12", so "012" or "12.0" is reported.
            TableTemplateCell invalidFirstRowCell = consolidatedCells.Where(c => c.Row == 1).ToList().FirstOrDefault(c => c.Value != reportPackageDuration.ToString());
            if (invalidFirstRowCell != null)
                return new ErrorMessage { Code = ErrorCodes.InvalidConsolidatedCellInFirstRow, KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = invalidFirstRowCell.Address } } };

            return null;
        }

        /// <summary>
        /// سلول هایی که به دوره مقایسه ای تعریف نشده (ترتیب دوره مالی سلول) اشاره می کنند: هشدار
        /// </summary>
        private List<ErrorMessage> ValidateComparePeriod(TableTemplateData viewModel, int periodId, List<ComparativePeriod> comparativePeriods)
        {
            // Produces one warning for each cell whose FinancialPeriod is non-zero and matches no
            // comparative period Order. With orders {1, 2}, a cell with period 3 is warned. With
            // an empty comparativePeriods list, every cell with a non-zero period is warned,
            // because All is true on an empty list.
            return viewModel.ReportRows.SelectMany(r => r.RowCells)
                .Where(c => c.ExtraParams != null && c.ExtraParams.FinancialPeriod != 0 && comparativePeriods.All(p => p.Order != c.ExtraParams.FinancialPeriod))
                .Select(c => new ErrorMessage
                {
                    Code = ErrorCodes.IncompatibleComparativeCount,
                    KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = c.Address } }
                })
                .ToList();
        }

        /// <summary>
        /// قالب دوره بسته یا بایگانی شده تغییر نمی کند
        /// </summary>
        private ErrorMessage CheckPeriod(TableTemplateData viewModel, int periodId)
        {
            // The period is looked up by the value the caller passes, which is contractDuration.
            // An unknown period gives no error.
            var period = periodService.GetPeriod(periodId);
            if (period == null || (!period.Closed && !period.Archived)) return null;

            // This error carries no cell address because it concerns the whole template.
            return new ErrorMessage { Code = ErrorCodes.ClosedPeriodUpdateFailed };
        }

        /// <summary>
        /// تابع های جمع ستون جدول پویا (جمع کل و جمع گروه) فقط در قالب جمع ستون سفارشی معنا دارند
        /// </summary>
        private ErrorMessage CheckTotalCostSumCell(TableTemplateData viewModel)
        {
            // Only the first matching cell is reported. Empty or null values are skipped before
            // the function tests run.
            var sumCell = viewModel.ReportRows.SelectMany(r => r.RowCells)
                .FirstOrDefault(c => !string.IsNullOrEmpty(c.Value) && (c.Value.IsTotalSumFunction() || c.Value.IsGroupSumFunction()));
            if (sumCell == null) return null;

            return new ErrorMessage
            {
                Code = ErrorCodes.InvalidCellValue,
                KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = sumCell.Address } }
            };
        }

        /// <summary>
        /// عدد دستی اعشاری در سلولی که اعشار ندارد پذیرفته نیست
        /// </summary>
        private ErrorMessage CheckManualDecimalNumberFormat(TableTemplateData viewModel)
        {
            // The check applies only to constant cells. A missing ExtraParams counts as zero
            // decimals, so "3.5" is rejected when Decimals is null or 0 and accepted when Decimals
            // is 2.
            var decimalCell = viewModel.ReportRows.SelectMany(r => r.RowCells)
                .FirstOrDefault(c => c.GetValueType() == CellValueType.Constant && c.Value.Contains(".") && (c.ExtraParams?.Decimals ?? 0) == 0);
            if (decimalCell == null) return null;

            return new ErrorMessage
            {
                Code = ErrorCodes.DecimalNotAllowed,
                KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = decimalCell.Address } }
            };
        }

        /// <summary>
        /// گره های سلول ها باید در دوره باشند
        /// </summary>
        private ErrorMessage ValidateCellNodes(TableTemplateData viewModel, List<NodeViewModel> nodes)
        {
            // The nodes list is flattened across all periods. A code that exists in any period
            // therefore passes, even if it is absent from the period the cell points at.
            foreach (var cell in viewModel.ReportRows.SelectMany(r => r.RowCells).Where(c => c.IsNodeParsableCell()))
            {
                // For each cell, only the first missing code is taken. The error names both the
                // cell and that code.
                var missingCode = cell.Value.GetNodesCodeList().FirstOrDefault(code => nodes.All(n => n.Code != code));
                if (missingCode == null) continue;

                return new ErrorMessage
                {
                    Code = ErrorCodes.NodeNotFoundInPeriod,
                    KeyValues =
                    {
                        new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = cell.Address },
                        new KeyValuePair { Key = Constants.Node, Value = missingCode }
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Used only for CustomSumColumn templates. When the template has no column, sum or
        /// custom-sum function cells, it returns null at once and skips every later check,
        /// including the reportable data count.
        /// </summary>
        private ErrorMessage CheckTotalCostSum(TableTemplateData viewModel, int contractDuration, int definedUnitsCount)
        {
            var sumCells = viewModel.ReportRows.SelectMany(r => r.RowCells).Where(c => c.GetCellInfoType() == CellInfoType.ColumnFunction || c.GetCellInfoType() == CellInfoType.SumFunction ||
                 c.GetCellInfoType() == CellInfoType.CustomSumFunction1 || c.GetCellInfoType() == CellInfoType.CustomSumFunction2 || c.GetCellInfoType() == CellInfoType.CustomSumFunction3).ToList();

            if (!sumCells.Any()) return null;

            // The checks run in this order: cell types against contract duration and unit count,
            // then the group column (only when TotalCostProperties is set), then function
            // positions, and last the data count.
            ErrorMessage errorMessage = CheckTotalCostSumCellTypes(viewModel.TableId, contractDuration, definedUnitsCount, viewModel.ReportRows.SelectMany(r => r.RowCells).ToList(), sumCells);
            if (errorMessage != null) return errorMessage;

            if (viewModel.TotalCostProperties != null)
            {
                var groupColumn = viewModel.TotalCostProperties.GroupColumn;
                ErrorMessage errorMessage2 = ValidateGroupSumColumn(groupColumn, viewModel.ReportRows.SelectMany(r => r.RowCells).ToList());
                if (errorMessage2 != null)
                    return errorMessage2;
            }

            ErrorMessage errorMessage3 = CheckTotalCostSumPositions(viewModel.ReportRows.SelectMany(r => r.RowCells).ToList());
            if (errorMessage3 != null)
                return errorMessage3;

            // The ErrorMessage from the dynamic table service becomes this check's result
            // directly, so null from it means the template passes.
            return dynamicTableService.HasReportableDataCount(viewModel.TableId, contractDuration, definedUnitsCount);
        }

        /// <summary>
        /// For each MonthlyFinancial cell, the node codes in its value are matched against the
        /// nodes of that cell's financial period. A cell fails when the matched nodes mix
        /// NonNumeral with any other value type. For example, one NonNumeral node and one numeric
        /// node in the same cell give an error.
        /// </summary>
        private ErrorMessage CheckNodesInCellTextuality(TableTemplateData viewModel, Dictionary<int, List<NodeViewModel>> financialNodes)
        {
            var financialCells = viewModel.ReportRows.SelectMany(c => c.RowCells).Where(c => c.GetCellInfoType() == CellInfoType.MonthlyFinancial).ToList();
            if (!financialCells.Any()) return null;

            foreach (var financialCell in financialCells)
            {
                // A missing ExtraParams or a null period falls back to period 0. Periods that are
                // not keys in financialNodes are skipped rather than reported.
                int financialPeriod = financialCell.ExtraParams != null && financialCell.ExtraParams.FinancialPeriod != null ? (int)financialCell.ExtraParams.FinancialPeriod : 0;
                if (!financialNodes.ContainsKey(financialPeriod)) continue;

                var nodesCode = financialCell.Value.GetNodesCodeList();
                // Codes in the cell that match no node of that period are ignored here. Only the
                // nodes that are found decide the mix.
                var nodes = financialNodes[financialPeriod].Where(f => nodesCode.Contains(f.Code)).ToList();
                if (nodes.Any(n => n.ValueType == Domino.CommonResource.Enums.ValueType.NonNumeral) && nodes.Any(n => n.ValueType != Domino.CommonResource.Enums.ValueType.NonNumeral))
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.NodesInCellMustBeTextualOrNonTextual,
                        KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = financialCell.Address } }
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The cell type comes from the first CellInfo. A cell with no infos maps to 0, matches no
        /// case, and yields an empty list, which means it references nothing.
        /// </summary>
        private List<string> GetReferencedAddresses(TableTemplateCell tableTemplateCell)
        {
            var addresses = new List<string>();

            var cellInfoType = tableTemplateCell.CellInfos?.FirstOrDefault()?.Type ?? 0;
            switch (cellInfoType)
            {
                case CellInfoType.ColumnFunction:
                case CellInfoType.SumFunction:
                case CellInfoType.CustomSumFunction1:
                case CellInfoType.CustomSumFunction2:
                case CellInfoType.CustomSumFunction3:
                    string value = tableTemplateCell.Value;
                    // Column functions are expanded relative to the cell's own row, and custom sum
                    // functions into a plain sum, before addresses are extracted.
                    if (value.IsColumnFunction())
                    {
                        value = value.BuildColumnFunction(tableTemplateCell.Row);
                    }
                    else if (value.IsCustomSumFunction())
                    {
                        value = value.BuildSumFunction();
                    }
                    var output = value.GetCellAddresses();
                    // A function range may cover the cell holding it, so its own address is
                    // dropped here. Otherwise a column total would always be reported as a loop on
                    // itself.
                    if (output.Contains(tableTemplateCell.Address)) output.Remove(tableTemplateCell.Address);
                    addresses.AddRange(output);
                    break;
                case CellInfoType.Sum:
                    string valueForCell = tableTemplateCell.Value;
                    // Unlike the function case, a Sum keeps its own address, so a Sum cell that
                    // names itself is caught as a loop.
                    if (valueForCell.HasMiddleColumnFunction())
                    {
                        valueForCell = valueForCell.BuildColumnFunction(tableTemplateCell.Row);
                    }
                    var cellAddresses = valueForCell.GetCellAddresses();
                    addresses.AddRange(cellAddresses);
                    break;
                case CellInfoType.ConceptResult:
                    var refddresses = tableTemplateCell.Value.GetCellAddresses();
                    addresses.AddRange(refddresses);
                    break;
            }

            return addresses;
        }

        /// <summary>
        /// Starts a depth-first search from a root cell, with both the root and its parent address
        /// in the visited path.
        /// </summary>
        private string ResolveCellReference(List<TableTemplateCell> allTemplateCells, TableTemplateCell tableTemplateCell, string rootAddress, string parentAddress)
        {
            return ResolveCellReference(allTemplateCells, tableTemplateCell, rootAddress, parentAddress, new HashSet<string> { rootAddress, parentAddress });
        }

        /// <summary>
        /// Returns the address at which a reference cycle closes, or an empty string when none is
        /// reachable from this cell. For example, with A1 referencing B1 and B1 referencing A1,
        /// starting from A1 finds B1, recurses into B1 with parent A1, and returns A1 because B1
        /// references its parent.
        /// </summary>
        private string ResolveCellReference(List<TableTemplateCell> allTemplateCells, TableTemplateCell tableTemplateCell, string rootAddress, string parentAddress, HashSet<string> path)
        {
            var valueReferenceAddresses = GetReferencedAddresses(tableTemplateCell);
            string consolidateReferenceAddress = string.Empty;
            // A cell with no references ends the branch with an empty string, which callers read
            // as "no loop".
            if (valueReferenceAddresses == null || !valueReferenceAddresses.Any()) return consolidateReferenceAddress;
            if (valueReferenceAddresses.Contains(tableTemplateCell.Address)) return tableTemplateCell.Address;
            if (valueReferenceAddresses.Contains(parentAddress)) return parentAddress;
            if (valueReferenceAddresses.Contains(rootAddress)) return rootAddress;
            // Catches cycles that close on an ancestor further up the current branch than the
            // parent or root.
            var loopAddress = valueReferenceAddresses.FirstOrDefault(path.Contains);
            if (loopAddress != null) return loopAddress;

            // The cell is added before its references are explored. It is removed again
            // afterwards, so a cell reached through two separate branches, such as A1 referencing
            // both B1 and C1 that each reference D1, is not mistaken for a loop.
            path.Add(tableTemplateCell.Address);
            foreach (var valueReferenceAddress in valueReferenceAddresses)
            {
                // References to addresses that have no cell in the template are skipped instead of
                // failing the search.
                var cell = allTemplateCells.FirstOrDefault(t => t.Address == valueReferenceAddress);
                if (cell == null) continue;

                consolidateReferenceAddress = ResolveCellReference(allTemplateCells, cell, rootAddress, tableTemplateCell.Address, path);
                if (!string.IsNullOrEmpty(consolidateReferenceAddress)) return consolidateReferenceAddress;
            }
            path.Remove(tableTemplateCell.Address);

            return consolidateReferenceAddress;
        }

        /// <summary>
        /// Each address-parsable cell is used as the root of its own search. The first cycle found
        /// ends validation, and the error names the address where that cycle closed.
        /// </summary>
        private ErrorMessage CheckLoopInCellValues(TableTemplateData viewModel)
        {
            var outputCells = viewModel.ReportRows.SelectMany(r => r.RowCells).ToList();
            foreach (var outputCell in outputCells.Where(c => c.IsAddressParsableCell()).ToList())
            {
                // The root is passed as both root and parent, so a direct reference back to the
                // root is caught by the first containment checks.
                var outputAddress = ResolveCellReference(outputCells, outputCell, outputCell.Address, outputCell.Address);
                if (!string.IsNullOrEmpty(outputAddress))
                {
                    var cell = outputCells.FirstOrDefault(o => o.Address == outputAddress);
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.LoopInCellValue,
                        KeyValues = { new KeyValuePair { Key = ErrorMessageKeys.CellAddress, Value = cell.Address } }
                    };
                }
            }

            return null;
        }
    }
}
