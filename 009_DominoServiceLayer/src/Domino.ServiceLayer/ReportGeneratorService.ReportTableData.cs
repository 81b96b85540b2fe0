/*
 * Builds report table data from report templates and hands it back as view models. For each table
 * it computes cell values, runs cell interpretation or expands master-table rows, compares bound
 * cells, and adjusts spans and hidden rows and columns. CalculateReportTableData handles one
 * template preview, and CalculateDynamicReportTableData flattens that result into a list of cell
 * addresses plus red-text row ids. GetReportTemplateContentsProcess runs BuildTemplateData over
 * many templates, checking for cancellation and reporting progress in portions. The private
 * helpers gather linker cell values, map used tags to newly generated ones, rewrite tags, and
 * record link sources and Excel links.
 */
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Security;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.ViewModels;
using Domino.ViewModels.Validators;
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        #region Private Methods

        /// <summary>
        /// Maps each table's Id to the Value of every linker cell in it, in row-then-cell order.
        /// Dictionary.Add throws if two models share an Id. The shape matches the oldValues
        /// argument of ReplaceTagsInTables.
        /// </summary>
        private Dictionary<int, List<string>> BuildNodeTooltips(List<TableTemplateDataViewModel> models)
        {
            Dictionary<int, List<string>> dictionary = new Dictionary<int, List<string>>();
            foreach (TableTemplateDataViewModel model in models)
            {
                List<string> values =
                    model.ReportRows.SelectMany(row => row.RowCells)
                        .ToList()
                        .Where(cell => cell.IsLinker())
                        .Select(cell => cell.Value).ToList();
                dictionary.Add(model.Id, values);
            }
            return dictionary;
        }

        /// <summary>
        /// Pairs each tag that FindUsedTags picks from oldValues with a freshly generated tag, by
        /// position. For example, found tags [a, b] and generated [x, y] give a→x and b→y. A
        /// duplicate found tag would make Add throw, and GenerateUniqueTags must return at least as
        /// many tags as were found.
        /// </summary>
        private Dictionary<string, string> CreateTagMap(List<string> oldValues, int generatedNumber)
        {
            Dictionary<string, string> replaceValues = new Dictionary<string, string>();
            List<string> assignValues = FindUsedTags(oldValues, generatedNumber);
            if (!CollectionHelpers.HasItems(assignValues))
            {
                // No used tags means an empty map, which ReplaceTagsInTables treats as nothing to
                // do.
                return replaceValues;
            }

            List<string> newValues = GenerateUniqueTags(generatedNumber, assignValues.Count);
            int i = 0;
            foreach (string assignValue in assignValues)
            {
                replaceValues.Add(assignValue, newValues[i]);
                i++;
            }

            return replaceValues;
        }

        /// <summary>
        /// Renames the Tag of linker cells using replaceValues. oldValues must hold an entry for
        /// every model Id, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void ReplaceTagsInTables
            (Dictionary<int, List<string>> oldValues, Dictionary<string, string> replaceValues, List<TableTemplateDataViewModel> models
            )
        {
            List<string> oldValueList = replaceValues.Keys.ToList();
            if (!replaceValues.Any())
            {
                return;
            }

            foreach (TableTemplateDataViewModel model in models)
            {
                // The skip test compares the table's collected linker values with the map keys.
                // The rename below compares each cell's Tag instead.
                if (!oldValues[model.Id].Intersect(oldValueList).Any())
                {
                    continue;
                }

                foreach (TableTemplateCellViewModel cellViewModel in model.ReportRows
                    .SelectMany(row => row.RowCells)
                    .ToList()
                    .Where(cell => cell.IsLinker()).ToList())
                {
                    // Only linker cells whose Tag is a map key are renamed. All other cells keep
                    // their tag.
                    if (oldValueList.Contains(cellViewModel.Tag))
                    {
                        cellViewModel.Tag = replaceValues[cellViewModel.Tag];
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates the table's cell values, then builds link sources from the cells with a
        /// non-blank Tag, passing the full cell list as context. The sources are only added to the
        /// unit of work here, not saved.
        /// </summary>
        private void AddLinkSources(TableTemplateDataViewModel model, ReportTemplate reportTemplate,
            int currentPeriodId,
            int currentCompanyId, CompanyType currentCompanyType
        )
        {
            CalculateCellValues(model, reportTemplate, currentPeriodId, currentCompanyId, currentCompanyType);
            List<TableTemplateCellViewModel> cells = model.ReportRows.SelectMany(row => row.RowCells).ToList();
            List<TableTemplateCellViewModel> cellWhere =
                cells.Where(cell => !string.IsNullOrWhiteSpace(cell.Tag)).ToList();
            List<LinkSource> linkSources = GetLinkSourceForTemplate(cellWhere, cells, currentPeriodId, model.Id);
            unitOfWork.AddThisRange(linkSources);
        }

        /// <summary>
        /// Overload for domain tables. It returns one flat list of linker cell values across all
        /// tables, with no grouping by table and duplicates kept.
        /// </summary>
        private List<string> BuildNodeTooltips(List<TableTemplateData> models)
        {
            List<string> values = new List<string>();
            foreach (TableTemplateData model in models)
            {
                List<string> embeddedValues =
                    model.ReportRows.SelectMany(row => row.RowCells)
                        .Where(cell => cell.IsLinker())
                        .Select(cell => cell.Value)
                        .ToList();
                values.AddRange(embeddedValues);
            }

            return values;
        }

        /// <summary>
        /// Rewrites linker cell values in one table. It returns false only when the table has no
        /// linker cells, and true otherwise even if nothing changed.
        /// </summary>
        private bool ApplyTagValues(TableTemplateData model, List<string> oldNames, Dictionary<string, string> replaceValue)
        {
            List<TableTemplateCell> cells = model.ReportRows
                .SelectMany(r => r.RowCells)
                .ToList()
                .Where(cell => cell.IsLinker())
                .ToList();

            if (!CollectionHelpers.HasItems(cells))
            {
                return false;
            }

            foreach (TableTemplateCell cell in cells)
            {
                // A tag not in oldNames empties the cell and strips its LinkedCell infos. A known
                // tag with a mapping is rewritten wrapped in WrapTag on both sides, so mapping A→B
                // gives WrapTag+"B"+WrapTag. A known tag without a mapping is left as it is.
                string tagName = cell.Value.GetLinkTag();
                if (!oldNames.Contains(tagName))
                {
                    cell.Value = String.Empty;
                    if (CollectionHelpers.HasItems(cell.CellInfos))
                    {
                        cell.CellInfos.RemoveAll(x => x.Type == CellInfoType.LinkedCell);
                    }
                }
                else if (replaceValue.ContainsKey(tagName))
                {
                    cell.Value = Constants.WrapTag + replaceValue[tagName] + Constants.WrapTag;
                }
            }

            return true;
        }

        #endregion
        #region public methods
        #region ReportGenerator

        /// <summary>
        /// Runs a preview with cell comparison forced on; note that this flag is set on the
        /// caller's options object. A null preview yields an empty response, and preview errors are
        /// returned without any cells.
        /// </summary>
        public ReportPreviewResponseModel CalculateDynamicReportTableData(TableTemplatePreviewOptions model)
        {
            var operationResult = new ReportPreviewResponseModel();
            model.ShouldCompareCells = true;
            ReturnModel<TableTemplateDataViewModel> previewReportModel = CalculateReportTableData(model);
            if (previewReportModel == null)
            {
                return operationResult;
            }
            if (CollectionHelpers.HasItems(previewReportModel.Errors))
            {
                operationResult.Errors = previewReportModel.Errors;
                return operationResult;
            }

            if (CollectionHelpers.HasItems(previewReportModel.Warnings))
            {
                // Takes the first "RowIds" value of the NotEqualCellValue warnings. GetFirstItem
                // can yield null, hence the null-conditional call. A value of "3,7" adds two
                // red-text entries with Value "3" and "7".
                string errorKeyValues = CollectionHelpers.GetFirstItem(previewReportModel.Warnings.ExtractValuesOfErrorKey(ErrorCodes.NotEqualCellValue, "RowIds"));
                errorKeyValues?.Split(',').ToList().ForEach(rowId =>
               {
                   var result = new DynamicReportCell { Value = rowId, RedText = true };
                   operationResult.Models.Add(result);
               });
            }

            List<TableTemplateCellViewModel> rowsCells = previewReportModel.Model.ReportRows.SelectMany(tableRow => tableRow.RowCells).ToList();

            // Collects cells by category: table-column values, functions, cells with infos, every
            // cell in a row holding a linker, linker cells, and tagged cells. Categories overlap,
            // so duplicates are removed by Distinct further down.
            List<TableTemplateCellViewModel> allCells = new List<TableTemplateCellViewModel>();
            allCells = rowsCells.Where(cell => cell.Value.IsTableColumn()).ToList();
            allCells.AddRange(rowsCells.Where(c => c.GetValueType() == CellValueType.Function));
            allCells.AddRange(rowsCells.Where(c => c.CellInfos != null && c.CellInfos.Count > 0));
            allCells.AddRange(previewReportModel.Model.ReportRows.Where(r => r.RowCells.Any(c => c.IsLinker()))
                                                        .SelectMany(r => r.RowCells).Except(allCells));
            allCells.AddRange(rowsCells.Where(c => c.IsLinker()));
            allCells.AddRange(rowsCells.Where(c => !string.IsNullOrWhiteSpace(c.Tag)));

            // Red-text row entries stay ahead of the address entries. The coalesce guards against
            // Models not having been initialised.
            operationResult.Models = (operationResult.Models ?? new List<DynamicReportCell>())
                .Concat(allCells.Distinct().Select(c => new DynamicReportCell { Value = c.Address, Text = c.Text })).ToList();

            operationResult.HiddenRows = previewReportModel.Model.HiddenRows;
            operationResult.HiddenCols = previewReportModel.Model.HiddenCols;
            return operationResult;
        }


        /// <summary>
        /// Builds table data for many templates and reports progress every portion templates, where
        /// portion = Count / Share with a minimum of 1. For example, 10 templates with Share 4 give
        /// portion 2, so there are updates after templates 2, 4, 6, 8 and 10. A Share of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public List<TableTemplateDataReturnModel> GetReportTemplateContentsProcess(
        List<ReportTemplate> reportTemplates, TableTemplatePreviewOptions options, ProcessingUpdateModel processingUpdate,
            Dictionary<int, List<TableTemplateCellViewModel>> preCalculatedCells = null)
        {
            processService.SetIncrementValue(processingUpdate.Id, 1);
            // Duplicate templates, as judged by ReportTemplate's equality, are processed only
            // once.
            reportTemplates = reportTemplates.Distinct().ToList();

            var portion = reportTemplates.Count / processingUpdate.Share;

            portion = portion == 0 ? 1 : portion;

            var reportTableData = new List<TableTemplateDataReturnModel>();
            var cnt = 0;
            var then = portion;
            // One options object serves every template. ApplyTemplate and SetGridSize refresh the
            // per-template values on each pass, and the comparison flags stay fixed for the whole
            // run.
            var opt = BuildInterpretingOptions(options);
            opt.ShouldCompareCells = true;
            opt.UsePreCalculatedCells = true;
            opt.NeedReportOfCompareCell = true;
            foreach (ReportTemplate reportTemplate in reportTemplates)
            {
                // On cancellation, the tables built so far are returned.
                if (processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Canceled)
                {
                    return reportTableData;
                }
                ApplyTemplate(opt, reportTemplate);
                if (reportTemplate.ReportContent != null)
                {
                    SetGridSize(opt, reportTemplate.ReportContent.Cols, reportTemplate.ReportContent.Rows);
                }
                TableTemplateDataReturnModel reportTable = BuildTemplateData(opt, reportTemplate, preCalculatedCells);
                if (reportTable != null)
                {
                    reportTable.Model.ExtractCells();
                    reportTableData.Add(reportTable);
                }

                cnt++;
                if (cnt != then)
                {
                    continue;
                }

                processService.UpdateProcess(processingUpdate);
                then += portion;
            }

            // With fewer templates than Share, Share grows by the difference. For example, 3
            // templates with Share 5 leave Share at 7.
            if (reportTemplates.Count < processingUpdate.Share)
            {
                processingUpdate.Share += (processingUpdate.Share - reportTemplates.Count);
            }
            return reportTableData;
        }

        /// <summary>
        /// Returns an empty result with a null Model when the template or its content is missing.
        /// Master tables get expanded rows. Other tables get calculated values, then cell
        /// interpretation with the supplied pre-calculated cells, then region sorting.
        /// </summary>
        private TableTemplateDataReturnModel BuildTemplateData(ReportInterpretingOptions opt, ReportTemplate reportTemplate, Dictionary<int, List<TableTemplateCellViewModel>> preCalculatedCells)
        {
            var tableReport = new TableTemplateDataReturnModel();
            if (reportTemplate == null || reportTemplate.ReportContent == null)
            {
                return tableReport;
            }
            TableTemplateData reportContent = BuildTableTemplateData(reportTemplate.ReportContent,
                reportTemplate.AccountType, opt.CurrentCompanyType);
            var viewModel = mapper.Map<TableTemplateDataViewModel>(reportContent);
            viewModel.Name = reportTemplate.Title;
            if (reportTemplate.TemplateTableType == TemplateTableType.MasterTable)
            {
                var then = reportContent.ReportRows;
                // For master tables, TableId comes from the content summary and is written onto
                // the shared options before the rows are expanded.
                opt.TableId = reportTemplate.ReportContent.ContentSummary.TableId;
                viewModel.ReportRows = GetExpandedReportRows(opt, then, viewModel.TotalCostProperties);
            }
            else
            {
                // then refers to the view model's own rows list, so InterpretCells changes the
                // rows that end up in the result.
                var then = viewModel.ReportRows;
                CalculateCellValues(viewModel, reportTemplate, opt.Periods.CurrentPeriod.Id,
                    opt.CurrentCompanyId, opt.CurrentCompanyType);
                InterpretCells(opt, then, preCalculatedCells);
                ApplyRegionSorting(viewModel);
            }

            if (opt.ShouldCompareCells)
            {
                var rows = viewModel.ReportRows;
                // Comparison warnings and bind descriptions are copied into the result only when a
                // report comes back.
                ResponseModel<CelLBindDescription> report = BuildCellBindDescriptions(reportTemplate, rows, viewModel.CellBinds, opt.NeedReportOfCompareCell);
                if (report != null)
                {
                    tableReport.Warnings.AddRange(report.Warnings);
                    tableReport.CellBindDescriptions.AddRange(report.Models);
                }
            }

            // Span adjustment runs before the hidden rows and columns are applied, using the same
            // hidden lists.
            ApplySpanAdjustments(viewModel, viewModel.HiddenRows, viewModel.HiddenCols);
            ApplyHiddenRowsAndColumns(viewModel, viewModel.HiddenRows,
                viewModel.HiddenCols, opt.JustDynamicValues, opt.ForExcel, opt.RemoveHiddens);

            tableReport.Model = viewModel;
            return tableReport;
        }

        /// <summary>
        /// Returns null when the request has neither a template id nor data, or when the template
        /// is not found; callers must check for null. Missing content yields a
        /// ReportTemplateContentIsNull error. Any exception during calculation is turned into an
        /// ErrorInCalculatingReportTemplate error carrying the template title, and Model is left
        /// unset.
        /// </summary>
        public ReturnModel<TableTemplateDataViewModel> CalculateReportTableData(TableTemplatePreviewOptions model)
        {
            TableTemplateDataViewModel viewModel;
            var operationResult = new ReturnModel<TableTemplateDataViewModel>();
            if (model.TableTemplateId == 0 && model.Data == null)
            {
                return null;
            }
            ReportTemplate reportTemplate = FindReportTemplate(model.TableTemplateId);
            if (reportTemplate == null)
            {
                return null;
            }

            TableTemplateData reportContent = BuildPreviewData(model, reportTemplate);
            if (reportContent == null)
            {
                operationResult.Errors.Add(new ErrorMessage(ErrorCodes.ReportTemplateContentIsNull,
                    new KeyValuePair { Key = "Repport", Value = reportTemplate.Title }
                ));
                return operationResult;
            }

            try
            {
                ReportInterpretingOptions ops = BuildInterpretingOptions(model, reportTemplate, reportContent);
                if (model.Data != null)
                {
                    // Caller-supplied data has its node cells managed against UsedNodes before
                    // mapping, so the view model is built from the adjusted cells.
                    ManageNodesCells(reportContent.ReportRows.SelectMany(tableRow => tableRow.RowCells).ToList(), model.UsedNodes);
                }

                viewModel = mapper.Map<TableTemplateDataViewModel>(reportContent);
                viewModel.Id = reportTemplate.Id;
                viewModel.Name = reportTemplate.Title;

                if (reportTemplate.TemplateTableType == TemplateTableType.MasterTable)
                {
                    var then = reportContent.ReportRows;
                    ops.TableId = reportContent.TableId;
                    viewModel.ReportRows = GetExpandedReportRows(ops, then, viewModel.TotalCostProperties);
                }
                else
                {
                    var reportRowList = viewModel.ReportRows;
                    CalculateCellValues(viewModel, reportTemplate, model.CurrentCompanyPeriodId,
                        model.CurrentCompanyId, model.CurrentCompanyType);
                    InterpretCells(ops, reportRowList, null);
                    ApplyRegionSorting(viewModel);
                }

                if (model.ShouldCompareCells)
                {
                    var rows = viewModel.ReportRows;
                    ResponseModel<CelLBindDescription> report = BuildCellBindDescriptions(reportTemplate, rows, viewModel.CellBinds, model.NeedReportOfCompareCell);
                    if (report != null)
                    {
                        operationResult.Warnings.AddRange(report.Warnings);
                    }
                }

                // The Excel path extracts cells first, because both the tooltips and AddExcelLinks
                // read viewModel.Cells. A blank DefaultTemplateStyle setting passes a null filter
                // to FillMissingStyles.
                if (model.ForExcel)
                {
                    viewModel.ExtractCells();
                    ApplyCellTooltips(model.TableTemplateId, viewModel.Cells, reportTemplate.TemplateTableType,
                        model.CurrentCompanyPeriodId,
                        reportContent.TableId, model.ReferencePeriod, model.ComparativePeriods.ToComparativePeriod());

                    string styles = settingService.GetPeriodSettingValue(reportTemplate.PeriodId, PeriodSettingKey.DefaultTemplateStyle);
                    DefaultTemplateStyleModel filter =
                        !string.IsNullOrWhiteSpace(styles)
                            ? JsonConvert.DeserializeObject<DefaultTemplateStyleModel>(styles)
                            : null;
                    viewModel.FillMissingStyles(filter);

                    if (viewModel.Linked)
                    {
                        AddExcelLinks(viewModel, model.CurrentCompanyPeriodId);
                    }
                }

                ApplySpanAdjustments(viewModel, viewModel.HiddenRows, viewModel.HiddenCols);
                // JustDynamicValues and ForExcel come from the built options, while RemoveHiddens
                // comes straight from the request.
                ApplyHiddenRowsAndColumns(viewModel, viewModel.HiddenRows,
                    viewModel.HiddenCols, ops.JustDynamicValues, ops.ForExcel, model.RemoveHiddens);

                operationResult.Model = viewModel;
            }
            catch (Exception)
            {
                operationResult.Errors.Add(new ErrorMessage(ErrorCodes.ErrorInCalculatingReportTemplate,
                    new KeyValuePair { Key = "Repport", Value = reportTemplate.Title }
                ));
            }

            return operationResult;
        }
        #endregion

        #endregion
        #region Private Methods

        /// <summary>
        /// Fetches link sources once for the distinct tags of the linker cells. Each linker cell is
        /// then matched to the first source with the same tag. A cell whose tag has no source gets
        /// no Excel link, so tags [T1, T2] with only a T1 source give links for T1 cells only.
        /// </summary>
        private void AddExcelLinks(TableTemplateDataViewModel viewModel, int currentPeriodId)
        {
            List<TableTemplateCellViewModel> cellsRowInternalLinkType =
                    viewModel.Cells.Where(x => x.IsLinker()).ToList();
            List<string> tagsDistinct =
                    cellsRowInternalLinkType.Select(x => x.Value.GetLinkTag())
                        .Distinct()
                        .ToList();
            List<LinkSource> linkSources = GetCachedSourcesBasedOnTags(tagsDistinct, currentPeriodId);
            foreach (TableTemplateCellViewModel cell in cellsRowInternalLinkType)
            {
                string tagName = cell.Value.GetLinkTag();
                var source = linkSources.FirstOrDefault(l => l.Tag == tagName);
                if (source != null)
                {
                    viewModel.ExcelLinks.Add(new TableTemplateExcelLinkModel
                    {
                        DestinationCellAddress = cell.Address, SourceCellAddress = source.CellAddress, SourceTableTemplateId = source.ReportTemplateId
                    });
                }
            }
        }

        /// <summary>
        /// مقدار سلول های قالب: اول سلول های گره (از مقدار گره ها در دوره سلول)، سپس سلول های فرمول و تابع به ترتیب وابستگی
        /// </summary>
        private void CalculateCellValues(TableTemplateDataViewModel model, ReportTemplate reportTemplate, int periodId, int companyId, CompanyType companyType)
        {
            // ReferencePeriod falls back to periodId when GetPeriod returns nothing, and
            // SetDefaults fills the remaining options from the period and company defaults.
            var previewOptions = new TableTemplatePreviewOptions
            {
                TableTemplateId = reportTemplate.Id,
                CurrentCompanyPeriodId = periodId,
                ReferencePeriod = periodService.GetPeriod(periodId)?.ReferencePeriod ?? periodId,
                CurrentCompanyId = companyId,
                CurrentCompanyType = companyType
            };
            previewOptions.SetDefaults(GetDefaultTemplatePreviewOptions(periodId, companyId));

            var options = BuildInterpretingOptions(previewOptions);
            ApplyTemplate(options, reportTemplate);

            var cells = model.ReportRows.SelectMany(r => r.RowCells).ToList();
            // Node values are prepared once for all cells, then each node-parsable cell is
            // computed from them.
            var nodeValues = PrepareNodeLists(cells, periodId, previewOptions.ComparativePeriods.ToComparativePeriod());
            foreach (var cell in cells.Where(c => c.IsNodeParsableCell()).ToList())
            {
                CalculateCellValue(cell, options, cells, nodeValues, null);
            }

            // Numeric text cells get their original value set before any formula or function cell
            // is computed.
            cells.Where(c => c.GetValueType() == CellValueType.TextAsIs && c.Text.IsNumber()).ToList().ForEach(c => c.SetOriginalValue());

            var formulaCells = cells.Where(c => c.IsAddressParsableCell()).ToList();
            // Cells are visited in the order returned by OrderDependencyKeys over the dependency
            // map. For example, with A1 = B1+1 and B1 = SUM(C1:C2), B1 is computed before A1 so A1
            // sees its result.
            foreach (var address in OrderDependencyKeys(BuildCellDependencyMap(formulaCells)))
            {
                var cell = formulaCells.FirstOrDefault(c => c.Address == address);
                // A key with no matching formula or function cell is skipped.
                if (cell == null) continue;

                if (cell.GetValueType() == CellValueType.Formula)
                    CalculateFormulaCell(cell, cells, options, null);
                else
                    CalculateFunctionCell(cell, cells, options, null);
            }
        }

        /// <summary>
        /// سطرهای قالب جدول اصلی: سطری که ستون های جدول پویا دارد سرستون می شود و سطرهای داده جدول پس از آن می آیند؛ سطرهای بعدی پایین تر می روند
        /// </summary>
        private List<TableTemplateRowViewModel> GetExpandedReportRows(ReportInterpretingOptions opt, List<TableTemplateRow> reportRows, TotalCostProperties totalCostProperties)
        {
            // Rows are freshly mapped view models. allCells holds the same cell objects, so later
            // row shifts are visible through it.
            var rows = mapper.Map<List<TableTemplateRowViewModel>>(reportRows);
            var allCells = rows.SelectMany(r => r.RowCells).ToList();
            var result = new List<TableTemplateRowViewModel>();
            var offset = 0;

            // offset counts the data rows inserted so far. For example, if header row 2 produces 3
            // data rows, the row originally numbered 3 becomes 6 and its cell addresses are
            // rebuilt.
            foreach (var row in rows.OrderBy(r => r.RowNumber))
            {
                if (offset != 0)
                {
                    row.RowNumber += offset;
                    row.RowCells.ForEach(c =>
                    {
                        c.Row += offset;
                        c.Address = c.BuildCellAddress();
                    });
                }
                result.Add(row);

                // A row with table-column values is treated as a header. Each column cell gets its
                // ColumnId, and the generated data rows are placed directly after that row.
                var columnCells = row.RowCells.Where(c => c.Value.IsTableColumn()).ToList();
                if (!columnCells.Any()) continue;

                columnCells.ForEach(c => c.ColumnId = c.Value.GetColumnId());
                var dataRows = BuildTotalCostRows(allCells, columnCells, totalCostProperties, opt.Periods.CurrentPeriod.Id, row.RowNumber, opt.TableId, opt.ReferencePeriod);
                result.AddRange(dataRows);
                offset += dataRows.Count;
            }

            return result;
        }

        /// <summary>
        /// Combines the request options with the template's settings and the content's column and
        /// row counts.
        /// </summary>
        private ReportInterpretingOptions BuildInterpretingOptions(TableTemplatePreviewOptions model, ReportTemplate reportTemplate, TableTemplateData reportContent)
        {
            ReportInterpretingOptions options = BuildInterpretingOptions(model);
            ApplyTemplate(options, reportTemplate);
            SetGridSize(options, reportContent.Cols, reportContent.Rows);
            return options;
        }
        #endregion
    }
}
