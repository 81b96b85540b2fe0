/*
 * Manages the stored content of report templates: loading templates, building preview grids,
 * creating blank content, copying content between templates, rewriting link tags after a bulk
 * copy, importing exported content, and reading chart sizes. A ReportContent row holds a
 * template's grid, with cells, summary and charts kept as JSON text, and TableTemplateData is the
 * in-memory grid built from or written back into it through the Update methods. Copying and tag
 * rewriting stage their changes through unitOfWork and then call BulkCommit(0) once, while import
 * only returns unsaved entities.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Newtonsoft.Json;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Both branches filter by period and by id list, so an empty idList gives an empty list;
        /// withContent eagerly loads ReportContent, and ResetLinkTagsAfterCopy relies on it to read
        /// template.ReportContent.
        /// </summary>
        public List<ReportTemplate> GetReportTemplates(List<int> idList, int periodId, bool withContent = false)
        {
            if (!withContent)
                return reportTemplates.Where(p => p.PeriodId == periodId && idList.Contains(p.Id)).ToList();

            return reportTemplates.Include(b => b.ReportContent).Where(p => p.PeriodId == periodId && idList.Contains(p.Id)).ToList();
        }

        private ReportTemplate FindReportTemplate(int tableTemplateId)
        {
            return reportTemplates.FirstOrDefault(p => p.Id == tableTemplateId);
        }

        private ReportContent FindReportContent(int tableTemplateId)
        {
            // SingleOrDefault throws if a template has more than one content row, so at most one
            // content per template is expected; it returns null when there is none.
            return reportContents.SingleOrDefault(p => p.ReportTemplateId == tableTemplateId);
        }

        /// <summary>
        /// Grid data sent by the client takes precedence over stored content; when neither exists
        /// the result is null.
        /// </summary>
        private TableTemplateData BuildPreviewData(TableTemplatePreviewOptions options, ReportTemplate template)
        {
            TableTemplateData result;

            if (options.Data != null)
            {
                result = mapper.Map<TableTemplateData>(options.Data);
            }
            else
            {
                var templateContent = FindReportContent(options.TableTemplateId);

                if (templateContent == null)
                {
                    return null;
                }

                result = BuildTableTemplateData(templateContent, template.AccountType, options.CurrentCompanyType);
                // The table id comes from the stored summary and stays null when the content has
                // no summary.
                result.TableId = templateContent.ContentSummary?.TableId;
            }

            return result;
        }

        /// <summary>
        /// The template built here is never saved, so its Id and PeriodId keep their defaults; the
        /// content's ReportTemplateId and the style lookup use those defaults.
        /// </summary>
        public ReportContent CreateEmptyContent(int rows, int cols, string userId, int companyId, AccountType? accountType, bool minusRedText = false, bool minusParenthese = false)
        {
            var template = new ReportTemplate
            {
                AccountType = accountType,
                DefaultColumnNumber = cols,
                DefaultRowNumber = rows
            };
            return BuildEmptyContent(template, userId, companyId, minusRedText, minusParenthese);
        }

        private ReportContent BuildEmptyContent(ReportTemplate template, string userId, int userCategoryId, bool minusRedText, bool minusParentheses)
        {
            // The period's default style setting is JSON text; a blank or whitespace value gives a
            // null style, which the grid constructor receives as is.
            var periodSettings = settingService.GetPeriodSettingValue(template.PeriodId, PeriodSettingKey.DefaultTemplateStyle);
            var dataStyle = string.IsNullOrWhiteSpace(periodSettings) ? null : JsonConvert.DeserializeObject<DefaultTemplateStyleModel>(periodSettings);
            // A template without an account type builds its grid with the enum's default value.
            var data = new TableTemplateData(template.DefaultRowNumber, template.DefaultColumnNumber, template.AccountType ?? default(AccountType), minusRedText, minusParentheses, dataStyle);

            var content = new ReportContent
            {
                ReportTemplateId = template.Id,
                Rows = template.DefaultRowNumber,
                Cols = template.DefaultColumnNumber,
                CreatedByCategoryId = userCategoryId,
                CreatedByUserId = userId,
            };

            // Widths and rows come from the generated grid, while hidden rows, hidden columns and
            // binds start as empty lists.
            content.UpdateWidthes(data.ColsWidth);
            content.UpdateHiddenRows(new List<int>());
            content.UpdateHiddenCols(new List<int>());
            content.UpdateRows(data.ReportRows);
            content.UpdateBinds(new List<CellBind>());

            return content;
        }

        /// <summary>
        /// Returns null when the template has no content, the content has no charts, or no chart
        /// carries chartId.
        /// </summary>
        public ChartRenderViewModel GetChartInfo(int reportTemplateId, string chartId, bool withTitle = true)
        {
            // When the template is missing, templateTitle is null and the interpolated title
            // starts with a space before the chart title.
            var templateTitle = !withTitle
                ? string.Empty
                : reportTemplates.FirstOrDefault(t => t.Id == reportTemplateId)?.Title;

            var charts = reportContents.FirstOrDefault(c => c.ReportTemplateId == reportTemplateId)?.Charts;

            if (charts == null) return null;

            // IgnoreAndPopulate fills members that are absent from the stored JSON with their
            // default values.
            var settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
            };
            var objects = charts.ListFromJson<Chart>(settings);
            var selectedChart = objects.FirstOrDefault(c => c.Id == chartId);
            if (selectedChart == null) return null;

            // With titles, template "Sales" and chart "Q1" give "Sales Q1"; without them the title
            // is empty.
            return new ChartRenderViewModel
            {
                Title = withTitle ? $"{templateTitle} {selectedChart?.Options.Title.Text}" : string.Empty,
                Height = Convert.ToInt32(selectedChart.Height),
                Width = Convert.ToInt32(selectedChart.Width)
            };
        }

        /// <summary>
        /// Does nothing when the source template has no content; otherwise it stores one new
        /// content row for the copied template and commits it.
        /// </summary>
        public void CopyReportTemplateContent(TableTemplateViewModel copiedTemplate, int sourceTemplateId, CompanyType companyType)
        {
            var sourceContent = FindReportContent(sourceTemplateId);

            if (sourceContent == null)
                return;

            var template = mapper.Map<ReportTemplate>(copiedTemplate);
            var data = mapper.Map<TableTemplateData>(sourceContent);
            // The grid takes the new template's id before link sources are built from it, so they
            // attach to the copy and not to the source.
            data.Id = template.Id;
            // Cell addresses are rebuilt from each cell's row and column before links are
            // registered, so links use the copy's addresses.
            ResetCellsForCopy(data);
            AddLinkSources(mapper.Map<TableTemplateDataViewModel>(data), template, template.PeriodId, template.CreatedByCategoryId, companyType);
            AddLinkDestinationsForTemplate(data, template.PeriodId);

            // The blank content supplies ownership fields and the new template id, and its layout
            // is then replaced field by field with the source's.
            var templateContent = BuildEmptyContent(template, copiedTemplate.CreatedByUserId, copiedTemplate.CreatedByCategoryId, false, false);
            templateContent.Rows = data.Rows;
            templateContent.Cols = data.Cols;
            templateContent.Linked = sourceContent.Linked;
            templateContent.Summary = sourceContent.Summary;
            templateContent.ColumnsWidth = sourceContent.ColumnsWidth;
            templateContent.HiddenRowList = sourceContent.HiddenRowList;
            templateContent.HiddenColList = sourceContent.HiddenColList;
            templateContent.MergedCells = sourceContent.MergedCells;
            templateContent.TotalCostProperty = sourceContent.TotalCostProperty;
            templateContent.FinancialProperty = sourceContent.FinancialProperty;
            templateContent.Charts = sourceContent.Charts;
            templateContent.TimeCreated = DateTime.Now;
            // Rows and binds come from the adjusted grid, not the source text, so the rebuilt
            // addresses are what gets stored.
            templateContent.UpdateRows(data.ReportRows);
            templateContent.UpdateBinds(data.CellBinds);
            reportContents.Add(templateContent);
            unitOfWork.BulkCommit(0);
        }

        private void ResetCellsForCopy(TableTemplateData data)
        {
            // ToList is needed because ForEach is defined on List, not on the flattened sequence.
            data.ReportRows.SelectMany(a => a.RowCells).ToList().ForEach(FixCellCoordinate);
        }

        /// <summary>
        /// آدرس سلول کپی شده از روی سطر و ستون آن ساخته می شود
        /// </summary>
        private void FixCellCoordinate(TableTemplateCell cell)
        {
            cell.Address = cell.BuildCellAddress();
        }

        /// <summary>
        /// Each connection pairs an old tag id with a new one; the cells JSON, summary and link
        /// source content of affected templates are rewritten by plain text replacement.
        /// </summary>
        public void ResetLinkTagsAfterCopy(List<CopyRecordsConnection<string>> tagConnections, int periodId)
        {
            try
            {
                // Pairs missing either id are dropped, and with none left the method returns
                // before any query.
                var tagConnectionList = tagConnections.Where(p => !string.IsNullOrWhiteSpace(p.OldRecordId) && !string.IsNullOrWhiteSpace(p.NewRecordId)).ToList();
                if (!CollectionHelpers.HasItems(tagConnectionList)) return;

                var oldTags = tagConnectionList.Select(p => p.OldRecordId).ToList();

                var linkSources = GetCachedSourcesBasedOnTags(oldTags, periodId);
                var linkDestinations = GetCachedDestinationBasedOnTags(oldTags, periodId, 0);
                // Templates touched by either a source or a destination are each loaded once, with
                // their content.
                var reportTemplateIds = linkSources.Select(a => a.ReportTemplateId).ToList();
                reportTemplateIds.AddRange(linkDestinations.Select(a => a.ReportTemplateId));
                reportTemplateIds = reportTemplateIds.Distinct().ToList();
                var templateList = GetReportTemplates(reportTemplateIds, periodId, true);
                foreach (var template in templateList)
                {
                    try
                    {
                        var templateContent = template.ReportContent;
                        var templateLinkSources = linkSources.Where(p => p.ReportTemplateId == template.Id).ToList();
                        foreach (var templateLinkSource in templateLinkSources)
                        {
                            // For connection old "A" and new "B", and a source tagged "B", the
                            // text "linktag":"A" becomes "linktag":"B" in both the cells and the
                            // source content.
                            var oldTag = tagConnectionList.FirstOrDefault(a => a.NewRecordId == templateLinkSource.Tag)?.OldRecordId;
                            if (string.IsNullOrWhiteSpace(oldTag)) continue;
                            // The match is exact text with no spaces around the colon, so JSON
                            // written in another spacing would be left unchanged.
                            templateContent.CellsContent = templateContent.CellsContent.Replace($"\"linktag\":\"{oldTag}\"", $"\"linktag\":\"{templateLinkSource.Tag}\"");
                            templateLinkSource.Content = templateLinkSource.Content.Replace($"\"linktag\":\"{oldTag}\"", $"\"linktag\":\"{templateLinkSource.Tag}\"");
                        }

                        var templateLinkDestinations = linkDestinations.Where(p => p.ReportTemplateId == template.Id).ToList();
                        foreach (var templateLinkDestination in templateLinkDestinations)
                        {
                            var oldTag = tagConnectionList.FirstOrDefault(a => a.NewRecordId == templateLinkDestination.SourceTag)?.OldRecordId;
                            if (string.IsNullOrWhiteSpace(oldTag)) continue;
                            templateContent.CellsContent = templateContent.CellsContent.Replace($"\"linksource\":\"{oldTag}\"", $"\"linksource\":\"{templateLinkDestination.SourceTag}\"");
                            // In the summary the pattern must open an object, so only a linktag
                            // written as the first key after a brace is replaced.
                            templateContent.Summary = templateContent.Summary.Replace($"{{\"linktag\":\"{oldTag}\"", $"{{\"linktag\":\"{templateLinkDestination.SourceTag}\"");
                            // Link sources in the same template may refer to the old source tag
                            // too, so their content is rewritten as well.
                            foreach (var linkSource in templateLinkSources)
                            {
                                linkSource.Content =
                                    linkSource.Content.Replace($"\"linksource\":\"{oldTag}\"", $"\"linksource\":\"{templateLinkDestination.SourceTag}\"");
                            }
                        }

                        // Changes are only marked here, and the single commit after the loop saves
                        // every template together.
                        unitOfWork.MarkAsChanged(templateContent);
                        templateLinkSources.ForEach(MarkLinkSourceChanged);
                    }
                    catch (Exception e)
                    {
                        // The template id and title are logged before rethrowing, so a failure in
                        // one template stops the loop and nothing is committed.
                        Logger.WriteEntry("TemplateCopy", new[] { "خطا", string.Format("Template:{0}|{1}", template.Id, template.Title), "MSG:" + e.Message, "StackTrace:" + e.StackTrace });
                        throw;
                    }
                }
                unitOfWork.BulkCommit(0);
            }
            catch (Exception e)
            {
                Logger.WriteEntry("TemplateCopy", new[] { "خطا", "MSG:" + e.Message, "StackTrace:" + e.StackTrace });
                throw;
            }
        }

        /// <summary>
        /// Returns unsaved content for each exported item that has content and whose
        /// ReportTemplateId matches the Id of a given template; other items are skipped without
        /// error.
        /// </summary>
        private List<ReportContent> ImportReportContents(List<ExportedReportTemplate> exportedData, List<TableTemplateViewModel> templates, CompanyType companyType)
        {
            var contentList = new List<ReportContent>();
            foreach (var exportedTemplatesData in exportedData)
            {
                if (exportedTemplatesData.ReportContent == null)
                {
                    continue;
                }

                var template = templates.FirstOrDefault(p => p.Id.Equals(exportedTemplatesData.ReportContent.ReportTemplateId));
                if (template == null)
                {
                    continue;
                }

                var content = mapper.Map<ReportContent>(exportedTemplatesData.ReportContent);
                var contentData = BuildTableTemplateData(content, exportedTemplatesData.AccountType, companyType);

                // Subsidiary companies have unrelated values cleared from every cell before the
                // rows are stored.
                if (companyType == CompanyType.Subsidiary)
                {
                    ApplyCompanyCellRules(contentData);
                }

                // Ownership comes from the matched template, replacing the mapped values.
                content.ReportTemplateId = template.Id;
                content.CreatedByCategoryId = template.CreatedByCategoryId;
                content.CreatedByUserId = template.CreatedByUserId;
                content.TimeCreated = DateTime.Now;

                // Only the rows are rewritten from the rebuilt grid; other fields keep what was
                // mapped from the export.
                content.UpdateRows(contentData.ReportRows);
                contentList.Add(content);
            }

            return contentList;
        }

        private void ApplyCompanyCellRules(TableTemplateData data)
        {
            data.ReportRows.SelectMany(a => a.RowCells).ToList().ForEach(p => p.CleanUnrelatedValue(CompanyType.Subsidiary));
        }
    }
}
