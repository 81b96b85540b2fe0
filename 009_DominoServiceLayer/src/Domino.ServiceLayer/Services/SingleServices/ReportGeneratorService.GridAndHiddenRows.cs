/*
 * Prepares everything a report preview needs before and after its grid is filled. It copies the
 * preview flags into interpreting options and resolves the current and comparative periods through
 * the period service. For consolidated companies it also attaches group children and the
 * consolidated periods under each group period. It then applies template metadata and grid size,
 * and checks pairs of bound cells against an exact, percentage or absolute tolerance. Last, it
 * hides, removes or renumbers hidden rows and columns in the table data model. BindingPeriods must
 * run before InterpretLinkedCells, which reads the periods it sets.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        private ReportInterpretingOptions BuildInterpretingOptions(TableTemplatePreviewOptions options)
        {
            // UnsavedData is true whenever the caller passed data in options.Data, whatever that
            // data holds.
            ReportInterpretingOptions result = new ReportInterpretingOptions
            {
                AmountType = options.AmountType,
                CurrentCompanyId = options.CurrentCompanyId,
                CurrentCompanyType = options.CurrentCompanyType,
                CurrentCompanyName = options.CurrentCompanyName,
                JustDynamicValues = options.JustDynamicValues,
                ForExcel = options.ForExcel,
                BeCalculated = options.BeCalculated,
                RemoveHiddens = options.RemoveHiddens,
                TotalCostPreview = options.TotalCostPreview,
                UnsavedData = !(options.Data is null),
                ReferencePeriod=options.ReferencePeriod,
            };

            // The same distinct id list feeds both the period lookup and the consolidated-period
            // filter, so both see the same set of periods.
            var targetPeriods = GetComparativePeriodIds(options);

            // Binding Periods
            result.Periods = BindingPeriods(options, targetPeriods);

            // Set Report Info
            result.ReportInfo = BuildReportInfoList(options.CurrentCompanyPeriodId, options.CurrentCompanyName, options.AmountType, result.Periods);

            // Only consolidated companies get group children and per-period consolidated periods;
            // for other company types those members are left as the initializer set them.
            if (options.CurrentCompanyType == CompanyType.ConsolidatedCompany)
            {
                InterpretLinkedCells(result, targetPeriods);
            }

            return result;
        }

        /// <summary>
        /// Bindings all comparisons periods
        /// </summary>
        /// <returns>List of periodId</returns>
        private List<int> GetComparativePeriodIds(TableTemplatePreviewOptions options)
        {
            // The current period id is added twice, and Distinct below collapses it. For example,
            // current 5 with comparatives 3 and 5 gives [5,5,3,5], which becomes [5,3].
            var result = new List<int> { options.CurrentCompanyPeriodId, options.CurrentCompanyPeriodId };

            if (CollectionHelpers.HasItems(options.ComparativePeriods))
            {
                result.AddRange(options.ComparativePeriods.Select(x => x.Id));
            }


            // Distinct keeps the first occurrence, so the current period always stays first in the
            // returned list.
            return result.Distinct().ToList();
        }

        /// <summary>
        /// دوره جاری و دوره های مقایسه ای (به ترتیب) گزارش
        /// </summary>
        private PeriodsCollection BindingPeriods(TableTemplatePreviewOptions options, List<int> targetPeriods)
        {
            // All periods are fetched in one call; the lookups below only search this in-memory
            // list.
            var periods = periodService.GetPeriodList(targetPeriods);
            var result = new PeriodsCollection
            {
                CurrentPeriod = mapper.Map<TemplatePeriodModel>(periods.FirstOrDefault(p => p.Id == options.CurrentCompanyPeriodId))
            };

            if (CollectionHelpers.HasItems(options.ComparativePeriods))
            {
                foreach (var comparative in options.ComparativePeriods)
                {
                    var period = periods.FirstOrDefault(p => p.Id == comparative.Id);
                    // A comparative whose id was not returned by the period service is skipped
                    // silently, so the collection can hold fewer entries than were requested.
                    if (period == null) continue;
                    var viewModel = mapper.Map<TemplatePeriodModel>(period);
                    // The display order comes from the request, not from the stored period.
                    viewModel.Order = comparative.Order;
                    result.ComparativePeriods.Add(viewModel);
                }
            }

            return result;
        }

        private void InterpretLinkedCells(ReportInterpretingOptions result, List<int> targetPeriods)
        {
            //Find child companies
            result.GroupChildren = companyService.GetGroupChildren<CompanyWithTypeSelectItem>(result.CurrentCompanyId, result.ReferencePeriod);

            // This relies on BindingPeriods having already set a non-null CurrentPeriod.
            var currentPeriodId = result.Periods.CurrentPeriod.Id;

            // ConsolidatedPeriods is filtered once to every target group period, then split below
            // by GroupPeriodId into the current period and each comparative.
            var consolidatedPeriodsFromRepo = ConsolidatedPeriods.Where(x => targetPeriods.Contains(x.GroupPeriodId)).ToList();

            var consolidatedPeriods = consolidatedPeriodsFromRepo.Where(x => x.GroupPeriodId == currentPeriodId)
                          .Select(x => mapper.Map<CompanyPeriod>(x))
                          .ToList();

            result.Periods.CurrentPeriod.ConsolidatedPeriods = consolidatedPeriods;

            foreach (var period in result.Periods.ComparativePeriods)
            {
                period.ConsolidatedPeriods = consolidatedPeriodsFromRepo.Where(x => x.GroupPeriodId == period.Id)
                         .Select(x => mapper.Map<CompanyPeriod>(x))
                         .ToList();
            }
        }

        private void ApplyTemplate(ReportInterpretingOptions result, ReportTemplate reportTemplate)
        {
            result.ReportTemplateId = reportTemplate.Id;
            result.Title = reportTemplate.Title;
            result.TemplateTableType = reportTemplate.TemplateTableType;
            // A template with no account type (zero) is treated as a Profit template.
            result.TemplateAccountType = reportTemplate.AccountType != 0 ? reportTemplate.AccountType : AccountType.Profit;
        }

        private void SetGridSize(ReportInterpretingOptions result, int columnCount, int rowCount)
        {
            result.ColsCount = columnCount;
            result.RowsCount = rowCount;

        }

        /// <summary>
        /// Only the two double-entry table types and TableType5 are validated; any other template
        /// type returns null, the same as "no problems found".
        /// </summary>
        private ResponseModel<CelLBindDescription> BuildCellBindDescriptions(ReportTemplate template, List<TableTemplateRowViewModel> tableTemplateRowViewModel, List<CellBind> cellBinds, bool beCalculatedRow)
        {
            if (template.TemplateTableType == TemplateTableType.DoubleEntryTableOnHorizontalAxis
                || template.TemplateTableType == TemplateTableType.DoubleEntryTableOnVerticalAxis
                || template.TemplateTableType == TemplateTableType.TableType5)
            {
                return ValidateCellBinds(tableTemplateRowViewModel, cellBinds, template.Title, beCalculatedRow);
            }

            return null;
        }
        private ResponseModel<CelLBindDescription> ValidateCellBinds(List<TableTemplateRowViewModel> tableTemplateRowViewModel, List<CellBind> cellBinds, string tableTemplateName, bool beCalculatedRow)
        {
            // Null is also the result when every bind passes, so callers can't tell "nothing to
            // check" from "all balanced".
            if (cellBinds is null || !cellBinds.Any())
            {
                return null;
            }

            // This removes incomplete binds from the caller's own list, not from a copy.
            cellBinds.RemoveAll(x => string.IsNullOrWhiteSpace(x.FirstCell) || string.IsNullOrWhiteSpace(x.SecondCell));

            // Only binds flagged Deterrent are checked; all others are ignored from here on.
            var bindsToBalance = cellBinds.Where(x => x.Deterrent).ToList();

            if (!bindsToBalance.Any())
            {
                return null;
            }

            List<string> errorCells = new List<string>();

            List<CelLBindDescription> cellsBindDescription = new List<CelLBindDescription>();

            // Union removes duplicate addresses, so a cell used by several binds is looked up only
            // once.
            List<string> cellsOrder = bindsToBalance.Select(x => x.FirstCell).Union(bindsToBalance.Select(x => x.SecondCell)).ToList();

            var allCells = tableTemplateRowViewModel.SelectMany(i => i.RowCells).Where(x => cellsOrder.Contains(x.Address)).ToList();

            foreach (var cellBind in bindsToBalance)
            {
                // FirstOrDefault means that if two rows share an address, the first one is used.
                var cell = allCells.FirstOrDefault(x => x.Address == cellBind.FirstCell);

                var beCalculatedCell = allCells.FirstOrDefault(x => x.Address == cellBind.SecondCell);

                // A bind is skipped without error if either cell is missing, has no ExtraParams,
                // or holds text.
                if (cell != null && beCalculatedCell != null && cell.ExtraParams != null && beCalculatedCell.ExtraParams != null && cell.ExtraParams.DataType != CellDataTypes.Text && beCalculatedCell.ExtraParams.DataType != CellDataTypes.Text)
                {
                    string amount1;
                    // For a calculated row the label uses the address the cell had before sorting,
                    // falling back to its current address when none is stored.
                    if (!beCalculatedRow)
                    {
                        amount1 = cell.Address;
                    }
                    else
                    {
                        amount1 = cell.AddressBeforeSort ?? cell.Address;
                    }
                    string amount2;
                    if (!beCalculatedRow)
                    {
                        amount2 = beCalculatedCell.Address;
                    }
                    else
                    {
                        amount2 = beCalculatedCell.AddressBeforeSort ?? beCalculatedCell.Address;
                    }
                    // A missing SignedValue counts as zero in every comparison below.
                    var cellValue = cell.SignedValue.GetValueOrDefault();
                    var beCalculatedValue = beCalculatedCell.SignedValue.GetValueOrDefault();

                    // Each message reads "first : second - " plus a fixed caption, with the bind
                    // title in parentheses after it when a title exists.
                    var errorDescription = $"{amount1} : {amount2} - {"شرح خطا : "}{(string.IsNullOrWhiteSpace(cellBind.Title) ? string.Empty : $" ({cellBind.Title})")}";

                    // Only the exact string "0" means strict equality. A value such as "0.0" falls
                    // through to the absolute branch with a zero tolerance.
                    if (cellBind.ErrorRate == "0")
                    {
                        if (cellValue != beCalculatedValue)
                        {
                            errorCells.Add(errorDescription);

                            var cellBindDescription = mapper.Map<CelLBindDescription>(cellBind);

                            cellBindDescription.TableTemplateName = tableTemplateName;

                            cellsBindDescription.Add(cellBindDescription);
                        }
                    }
                    else if (cellBind.ErrorRate.Contains("%"))
                    {
                        // The percentage must be a whole number. A fractional value such as "2.5%"
                        // makes int.Parse throw.
                        var errorRate = int.Parse(cellBind.ErrorRate.Replace("%", string.Empty));

                        // For example, 200 at 10% gives a deviation of 20 and an allowed range of
                        // 180 to 220.
                        var calcDeviation = (cellValue * errorRate) / 100;

                        var minCalculatedValue = cellValue - calcDeviation;
                        var maxCalculatedValue = cellValue + calcDeviation;

                        // For a non-positive cell value the deviation is negative too, so the
                        // bounds swap. For example, -200 at 10% gives min -180 and max -220. The
                        // test then flags values outside [-220, -180]: -250 is flagged, while -200
                        // passes both checks.
                        if (minCalculatedValue <= 0 && maxCalculatedValue <= 0)
                        {
                            if (beCalculatedValue > minCalculatedValue || beCalculatedValue < maxCalculatedValue)
                            {
                                errorCells.Add(errorDescription);

                                var cellBindDescription = mapper.Map<CelLBindDescription>(cellBind);

                                cellBindDescription.TableTemplateName = tableTemplateName;

                                cellsBindDescription.Add(cellBindDescription);
                            }
                        }
                        else if ((beCalculatedValue < minCalculatedValue) || (beCalculatedValue > maxCalculatedValue))
                        {
                            errorCells.Add(errorDescription);

                            var cellBindDescription = mapper.Map<CelLBindDescription>(cellBind);

                            cellBindDescription.TableTemplateName = tableTemplateName;

                            cellsBindDescription.Add(cellBindDescription);
                        }


                    }
                    else
                    {
                        // An absolute tolerance: cell 100 with ErrorRate "5" allows 95 to 105, so
                        // 106 is flagged.
                        var errorRate = decimal.Parse(cellBind.ErrorRate);

                        var minCalculatedValue = cellValue - errorRate;
                        var maxCalculatedValue = cellValue + errorRate;

                        if ((beCalculatedValue < minCalculatedValue) || (beCalculatedValue > maxCalculatedValue))
                        {
                            errorCells.Add(errorDescription);

                            var cellBindDescription = mapper.Map<CelLBindDescription>(cellBind);

                            cellBindDescription.TableTemplateName = tableTemplateName;

                            cellsBindDescription.Add(cellBindDescription);
                        }
                    }
                }
            }

            // Null means every checked bind matched within its tolerance.
            if (!errorCells.Any())
            {
                return null;
            }

            // Calculated-row callers get the mismatched binds as models, with no warning attached.
            if (beCalculatedRow)
            {
                return new ResponseModel<CelLBindDescription>
                {
                    Models = cellsBindDescription
                };
            }

            // Otherwise one warning carries all mismatch messages joined with HTML line breaks,
            // plus the table title.
            var warnings = new ErrorMessage
            {
                Code = ErrorCodes.NotEqualCellValue,
            };


            warnings.KeyValues.Add(new KeyValuePair { Key = "MessageBind", Value = string.Join("<br>", errorCells) });
            warnings.KeyValues.Add(new KeyValuePair { Key = "TableTitle", Value = tableTemplateName });

            return new ResponseModel<CelLBindDescription>
            {
                Warnings = new List<ErrorMessage>
                {
                    warnings
                }
            };
        }

        /// <summary>
        /// CollectHiddenRows runs only when the model already lists hidden rows. It replaces that
        /// list with the mapped numbers from hiddenRows, and both branches below then read
        /// result.HiddenRows. If the result is neither calculated nor stripped, rows are filtered
        /// and cells cleared with no renumbering. Stripping for Excel removes and renumbers rows
        /// and columns. Stripping without Excel changes nothing here beyond the mapping.
        /// </summary>
        private void ApplyHiddenRowsAndColumns(TableTemplateDataViewModel result, List<int> hiddenRows, List<int> hiddenColumns, bool beCalculated, bool removeHidden, bool forExcel)
        {
            if (CollectionHelpers.HasItems(result.HiddenRows))
            {
                CollectHiddenRows(result, hiddenRows);
            }

            if (!beCalculated && !removeHidden)
            {
                RemoveReportRows(result, result.HiddenRows);

                ClearRowCells(result, hiddenColumns);
            }
            if (removeHidden && forExcel)
            {
                RemoveRowsByNumber(result, result.HiddenRows);
                RemoveColumns(result, hiddenColumns);
            }
        }

        /// <summary>
        /// Extract row and remove from table
        /// </summary>
        /// <param name="result"></param>
        /// <param name="hiddenRows">List of hiddenRow id</param>
        private void RemoveRowsByNumber(TableTemplateDataViewModel result, List<int> hiddenRows)
        {
            if (hiddenRows == null || !hiddenRows.Any())
            {
                return;
            }

            //descending order
            hiddenRows = hiddenRows.OrderByDescending(x => x).ToList();

            foreach (int hiddenRowId in hiddenRows)
            {
                //Removed hidden rows from report table
                result.ReportRows.RemoveAll(x => x.RowNumber == hiddenRowId);

                //Fix row number for next
                result.ReportRows.Where(x => x.RowNumber > hiddenRowId).OrderBy(x => x.RowNumber).ToList().ForEach(q => q.RowNumber--);
            }
        }
        /// <summary>
        /// Extract column and remove from table
        /// </summary>
        /// <param name="result"></param>
        /// <param name="hiddenColumns">List of hidden column id</param>
        private void RemoveColumns(TableTemplateDataViewModel result, List<int> hiddenColumns)
        {
            if (hiddenColumns == null || !hiddenColumns.Any())
            {
                return;
            }

            //descending order
            hiddenColumns = hiddenColumns.OrderByDescending(x => x).ToList();

            // Only cells and widths are removed; the Col values of the remaining cells are not
            // renumbered, only the width ids below are.
            foreach (var columnId in hiddenColumns)
            {
                foreach (var row in result.ReportRows)
                {
                    //Removed hidden columns from report table
                    row.RowCells.RemoveAll(x => x.Col == columnId);
                }

                //Removed hidden columns from column template     
                result.ColsWidth.RemoveAll(x => x.Id == columnId);
            }

            result.ColsWidth.RemoveAll(x => hiddenColumns.Contains(x.Id));

            //Fix column Id for next
            for (int i = 0; i < result.ColsWidth.Count; i++)
            {
                // Width ids become 1-based positions. For example, ids 1 to 4 with 2 hidden leave
                // 1, 3, 4, which become 1, 2, 3.
                result.ColsWidth[i].Id = i + 1;
            }
        }
        /// <summary>
        /// Filtering report rows from hidden rows
        /// </summary>
        /// <param name="result"></param>
        /// <param name="hiddenRows">List of hiddenRow id</param>
        private void RemoveReportRows(TableTemplateDataViewModel result, List<int> hiddenRows)
        {
            // A null or empty list leaves the rows untouched.
            if (!(hiddenRows?.Count > 0))
            {
                return;
            }

            // Row numbers are kept as they are, so the numbering can have gaps after filtering.
            result.ReportRows = result.ReportRows.Where(x => !hiddenRows.Contains(x.RowNumber)).ToList();
        }

        /// <summary>
        /// Filtering report rows from hidden columns
        /// </summary>
        private void ClearRowCells(TableTemplateDataViewModel result, List<int> hiddenColumns)
        {
            if (!(hiddenColumns?.Count > 0))
            {
                return;
            }

            foreach (var row in result.ReportRows)
            {
                // Each row gets a new cell list instead of being changed in place.
                row.RowCells = row.RowCells.Where(x => !hiddenColumns.Contains(x.Col)).ToList();
            }
        }

        /// <summary>
        /// Maps hidden row numbers from before sorting to the current row numbers
        /// </summary>
        private void CollectHiddenRows(TableTemplateDataViewModel result, List<int> hiddenRows)
        {
            // Hidden rows are stored by their number before sorting. For example, if hidden row 3
            // now sits at RowNumber 7, then 7 is recorded. A number with no matching RowBeforeSort
            // is kept unchanged. The output follows the ascending original numbers, not the
            // current ones.
            var currentHiddenRows = new List<int>();

            hiddenRows = hiddenRows.OrderBy(x => x).ToList();

            foreach (var hiddenRowId in hiddenRows)
            {
                var row = result.ReportRows.FirstOrDefault(x => x.RowBeforeSort == hiddenRowId);
                currentHiddenRows.Add(row?.RowNumber ?? hiddenRowId);
            }

            result.HiddenRows = currentHiddenRows;
        }
    }
}
