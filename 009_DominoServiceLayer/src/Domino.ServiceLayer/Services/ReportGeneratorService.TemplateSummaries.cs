/*
 * Runs two maintenance jobs over report templates. CompleteSummaryForAllTemplates pages through
 * linked templates ten at a time, rebuilds each content summary, and sends each page to the
 * UpdateReportContentSummary procedure as a table-valued parameter built by ToDataTable.
 * ReformatReportContentJsonNew walks periods from the highest id down. For each period it first
 * re-saves each template's row JSON through ProcessPeriodOfReportTemplates, then rewrites link
 * source cell references to period tags through SyncLinkSourceCells. The last lines of the
 * progress and error logs decide where a later run resumes, or whether it stops at once.
 */
using Domino.ActionLogger;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.Cache;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.Utility.Extensions;
using System.Data.SqlClient;
using System.Data;
using Domino.CommonResource.Constants;
using Domino.Utility.Helper;
using System.Web.Hosting;
using System.IO;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Summaries reach the database through one stored procedure call per page, not through a
        /// commit in this method.
        /// </summary>
        public void CompleteSummaryForAllTemplates()
        {
            int recodsCount = reportTemplates.Include(x => x.ReportContent).Where(r => r.ReportContent.Linked).Count();
            // The page count is the ceiling of count over 10: 23 linked templates give 2 full
            // pages plus 1 for the remainder, so 3 iterations, while 20 give exactly 2.
            int iterations = recodsCount / 10;
            int take = 10;
            iterations = recodsCount % 10 == 0 ? iterations : iterations + 1;

            for (int i = 0; i < iterations; i++)
            {
                // Ordering by Id keeps the Skip/Take pages stable between queries, and the lambda
                // forms of Skip and Take let Entity Framework send the offsets as query
                // parameters.
                var reportTemplates = this.reportTemplates.Include(r => r.ReportContent)
                    .Where(r => r.ReportContent.Linked)
                    .OrderBy(r => r.Id).Skip(() => i * take).Take(() => take).ToList();

                List<SelectItem> templateSummaries = new List<SelectItem>();
                ReportContent reportContent;

                foreach (var item in reportTemplates)
                {
                    reportContent = item.ReportContent;
                    // Management templates and templates without content are left out, so a page
                    // holding only such templates sends an empty table to the procedure.
                    if (reportContent != null && item.TemplateTableType != TemplateTableType.Management)
                    {
                        var summary = reportContent.ContentSummary ?? new ReportContentSummary();
                        // Linked tags are rebuilt from every cell of every row, replacing the
                        // LinkedTags the summary held, and a missing summary starts from a new
                        // one.
                        summary.LinkedTags = GetSourcesFromLinkerTable(reportContent.ReportRows.SelectMany(r => r.RowCells).ToList());

                        reportContent.UpdateSummary(summary);

                        templateSummaries.Add(new SelectItem()
                        {
                            Text = reportContent.Summary,
                            Value = reportContent.ReportTemplateId
                        });
                    }
                }

                // TypeName must name the table type the procedure declares, and the rows come from
                // ToDataTable.
                SqlParameter[] parameter = new SqlParameter[1];
                parameter[0] = new SqlParameter
                {
                    ParameterName = "@tableVariable",
                    SqlDbType = SqlDbType.Structured,
                    TypeName = "[dbo].[ReportTemplateRowSummary]",
                    Value = ToDataTable(templateSummaries)
                };

                unitOfWork.CallVoidProcedure("UpdateReportContentSummary", parameter);
            }
        }

        /// <summary>
        /// جدول پارامتر جدولی ReportTemplateRowSummary: خلاصه (Text) و شناسه قالب (Value)
        /// </summary>
        private static DataTable ToDataTable(List<SelectItem> items)
        {
            var table = new DataTable(nameof(SelectItem));
            // Columns are added Text then Value, and a table-valued parameter is matched by column
            // position, so this order has to follow the column order of ReportTemplateRowSummary.
            table.Columns.Add(nameof(SelectItem.Text), typeof(string));
            table.Columns.Add(nameof(SelectItem.Value), typeof(int));
            foreach (var item in items)
                table.Rows.Add((object)item.Text ?? DBNull.Value, item.Value);
            return table;
        }

        /// <summary>
        /// محتوای json قالب های گزارش دوره را دوباره (در قالب فعلی) ذخیره می کند؛ در دوره ای که از میانه آن ادامه داده می شود از قالب reportTemplateId آغاز می کند
        /// </summary>
        /// <returns>false اگر دوره محتوایی برای پردازش نداشته باشد</returns>
        private bool ProcessPeriodOfReportTemplates(Period period, int periodId, int reportTemplateId, int cellId)
        {
            // Only the period being resumed starts at the stored template id, and every other
            // period starts at 0, meaning all its templates. Because the filter is >=, the
            // template named in the last progress line is processed again.
            var startTemplateId = period.Id == periodId ? reportTemplateId : 0;
            var contents = reportTemplates.Include(r => r.ReportContent)
                .Where(r => r.PeriodId == period.Id && r.ReportContent != null && r.Id >= startTemplateId)
                .OrderBy(r => r.Id)
                .Select(r => r.ReportContent)
                .ToList();
            // False makes the caller skip this period entirely, including its tag sync.
            if (!contents.Any())
                return false;

            // The format Period:{id}-Starting for Period is what ReformatReportContentJsonNew
            // parses to restart a whole period.
            Logger.WriteEntry("ReformatJsonLog", $"Period:{period.Id}-Starting for Period");
            foreach (var content in contents)
            {
                var rows = content.ReportRows;
                content.UpdateRows(rows);
                // Each content is committed on its own before its progress line is logged, so a
                // progress line only follows a finished commit.
                unitOfWork.MarkAsChanged(content);
                unitOfWork.Commit();
                // Written as Period:12-ReportTemplate:57-Cell:340, three dash-separated name:value
                // pairs that the resume parser reads by position. The Cell value is the total cell
                // count across the rows.
                Logger.WriteEntry("ReformatJsonLog", $"Period:{period.Id}-ReportTemplate:{content.ReportTemplateId}-Cell:{rows.Sum(r => r.RowCells.Count)}");
            }

            return true;
        }

        /// <summary>
        /// Updates reportconetnt json context
        /// </summary>
        public void ReformatReportContentJsonNew()
        {
            var logpath = HostingEnvironment.MapPath("~/ApplicationLogs/ReformatJsonLog.txt");
            var errorpath = HostingEnvironment.MapPath("~/ApplicationLogs/ReformatJsonErrors.txt");
            var errorLog = HostingEnvironment.MapPath("~/ApplicationLogs/ReformatError.txt");

            // A periodId of 0 means there is no resume point, so every period is processed.
            int periodId = 0, reportTemplateId = 0, cellId = 0;
            bool isStarted = false;
            int continueRTid = 0;
            bool recordProcessed = false;

            if (File.Exists(logpath))
            {
                var lastLine = File.ReadAllLines(logpath).LastOrDefault(f => !string.IsNullOrEmpty(f));
                // A last line holding the success keyword means a run already finished, so the
                // method returns without doing any work.
                if (lastLine.Contains(ApplicationConstants.CustomLoggerSuccessKeyWord))
                    return;

                // Restarts the whole period: Period:12-Starting for Period yields periodId 12 with
                // no template offset.
                if (lastLine.Contains("Starting for Period"))
                {
                    isStarted = false;
                    periodId = int.Parse(lastLine.Split('-')[0].Split(':')[1]);
                    reportTemplateId = 0;
                    cellId = 0;
                }
                else if (lastLine.Contains("procssed for Period"))
                {
                    // The JSON step of this period already finished, so isStarted skips straight
                    // to its tag sync. The period id is the last space-separated word, for example
                    // 12 from ...for Period 12.
                    isStarted = true;
                    periodId = int.Parse(lastLine.Split(' ').Last());
                }
                else
                {
                    // Otherwise the line is a per-template progress line:
                    // Period:12-ReportTemplate:57-Cell:340 gives 12, 57 and 340.
                    var fragment = lastLine.Split('-');
                    periodId = int.Parse(fragment[0].Split(':')[1]);
                    reportTemplateId = int.Parse(fragment[1].Split(':')[1]);
                    cellId = int.Parse(fragment[2].Split(':')[1]);
                }
            }

            // Periods run from the highest id down, which is what lets a stored periodId act as a
            // resume point.
            var perdios = periodService.GetPeriodList().OrderByDescending(p => p.Id).ToList();

            foreach (var period in perdios)
            {
                // With periodId 12 and periods 15, 13, 12 and 11, the first two are skipped while
                // 12 and 11 are processed, and every lower period after the resume point runs.
                if (periodId == 0 || periodId >= period.Id)
                {
                    if (!isStarted)
                    {
                        if (!ProcessPeriodOfReportTemplates(period, periodId, reportTemplateId, cellId))
                            continue;

                        // Offsets are cleared after the resume period so later periods start at
                        // their first template.
                        reportTemplateId = 0; cellId = 0;
                        Logger.WriteEntry("ReformatJsonLog", $"Report Template procssed for Period {period.Id}");
                    }
                    // isStarted skips the JSON step only for the first period reached, and later
                    // periods do both steps.
                    isStarted = false;

                    // The error log is reread for each period to decide where that period's tag
                    // sync starts.
                    if (File.Exists(errorLog))
                    {
                        var lastLine = File.ReadAllLines(errorLog).LastOrDefault(f => !string.IsNullOrEmpty(f));
                        // A line without Starting for continueRTid gives the template id to resume
                        // after, taken from the value after ':' in its second dash-separated
                        // fragment.
                        if (!lastLine.Contains("Starting for continueRTid"))
                            continueRTid = int.Parse(lastLine.Split('-')[1].Split(':')[1]);
                        else if (int.Parse(lastLine.Split('-')[0].Split(':')[1]) == period.Id)
                        {
                            // A Starting for continueRTid line for this same period marks its tag
                            // sync as handled, so it is skipped.
                            recordProcessed = true;
                            continueRTid = 0;
                        }
                        else
                            continueRTid = 0;
                    }
                    if (!recordProcessed)
                    {
                        // Templates with ids up to continueRTid are skipped, and the offset then
                        // returns to 0 so lower periods sync in full.
                        SyncLinkSourceCells(period, continueRTid);
                        continueRTid = 0;

                        Logger.WriteEntry("errorLog", $"Report Template tag procssed for Period {period.Id}");
                    }
                    // The skip flag lasts for one period only.
                    recordProcessed = false;
                }
            }

            // Writing the success keyword makes the next run return at once.
            Logger.WriteEntry("ReformatJsonLog", ApplicationConstants.CustomLoggerSuccessKeyWord);
        }

        private void SyncLinkSourceCells(Period period, int reportTemplateId)
        {
            // The copy summary is used only when it has template pairs. Otherwise a new empty
            // summary is used and no id mapping happens.
            bool isPeriodCopySummaryInitialized = period.PeriodCopySummary != null && period.PeriodCopySummary.ReportTemplates.HasItems();
            var periodCopySummary = isPeriodCopySummaryInitialized ? period.PeriodCopySummary : new PeriodCopySummary();

            // load link source tags for provided period
            List<LinkSource> linksources = linkSources.Where(l => l.PeriodId == period.Id)
                .OrderBy(r => r.ReportTemplateId).ToList();
            // Groups are keyed by report template id and come in ascending order from the sort
            // above, which is what lets the resume check skip a prefix.
            var reportTemplateIds = linksources.GroupBy(m => m.ReportTemplateId).ToList();

            // get all report template for period
            var reportTemplates = (this.reportTemplates.Where(l => l.PeriodId == period.Id)
                .OrderBy(r => r.Id)).Select(l => l.Id).ToList();

            foreach (var items in reportTemplateIds)
            {
                var reportTemplate = new
                {
                    templateId = items.Key
                };

                // When resuming, every template with an id at or below reportTemplateId is
                // skipped: 57 skips 12 and 57 but runs 60.
                if (reportTemplateId != 0 && reportTemplateId >= reportTemplate.templateId)
                    continue;

                var itemList = items.ToList();

                bool periodIdUpdated = false;
                foreach (var item in itemList)
                {
                    var templateCells = item.Cells;
                    // Only plain references are rewritten. Values containing @ (already tagged) or
                    // empty values (cleared) are left alone, so rerunning over the same cells
                    // changes nothing further.
                    List<TableTemplateLinkSourceCell> templateLinkCell = templateCells.Where(m => !string.IsNullOrEmpty(m.Value)
                                                                                              && !m.Value.Contains("@")).ToList();
                    if (templateLinkCell.HasItems())
                    {
                        foreach (var linkItem in templateLinkCell)
                        {
                            var cellValue = linkItem.Value;
                            var periodLinkId = string.Empty;
                            if (cellValue.Contains("@"))
                            {
                                cellValue = cellValue.Replace("@", string.Empty);
                            }

                            // A plain value is templateId:row:column: 57:3:2 gives template 57,
                            // row 3 and column 2, and the address is the column text from
                            // BuildExcelCellColumn followed by 3.
                            var contents = cellValue.Split(':');
                            int linkTemplateId = int.Parse(contents[0]);
                            int rowNumber = int.Parse(contents[1]);
                            int columnNumber = int.Parse(contents[2]);
                            string cellAddress = $"{StringExtensions.BuildExcelCellColumn(columnNumber)}{rowNumber}";

                            // If period contains copy summary and if the reporttemplate id not a new template that the make us of
                            // the copy summary to find the old link source template id.
                            if (!reportTemplates.Contains(linkTemplateId) & isPeriodCopySummaryInitialized)
                            {
                                var newReportTemplateId = periodCopySummary.ReportTemplates.FirstOrDefault(rt => rt[0] == linkTemplateId)?[1] ?? 0;
                                if (newReportTemplateId != 0)
                                    linkTemplateId = newReportTemplateId;
                            }

                            var existingLinkSource = linksources.FirstOrDefault(l => l.ReportTemplateId == linkTemplateId
                            && l.CellAddress == cellAddress);

                            if (existingLinkSource != null)
                            {
                                // A match turns the cell into @ plus the tag and adds one
                                // PeriodSpecificTag info if none exists.
                                periodLinkId = $"@{existingLinkSource.Tag}";
                                linkItem.Value = periodLinkId;

                                if (linkItem.CellInfos.All(c => c.Type != CellInfoType.PeriodSpecificTag))
                                    linkItem.CellInfos.Add(new CellInfo
                                    {
                                        Type = CellInfoType.PeriodSpecificTag
                                    });
                            }
                            else
                            {
                                // No match clears the value to an empty string and drops any
                                // PeriodSpecificTag info.
                                linkItem.Value = periodLinkId;
                                if (linkItem.CellInfos.HasItems())
                                    linkItem.CellInfos.RemoveAll(ci => ci.Type == CellInfoType.PeriodSpecificTag);
                            }
                        }

                        // The edited cells are written back into the link source before it is
                        // marked changed.
                        item.UpdateContent(templateCells);
                        unitOfWork.MarkAsChanged(item);
                        periodIdUpdated = true;
                    }
                }
                // Commits once per template group, and only if some item in it changed.
                if (periodIdUpdated)
                    unitOfWork.BulkCommit();

                // Logged after each group, whether or not anything was committed.
                Logger.WriteEntry("errorLog", $"Report Template tag procssed for period: {period.Id} reportTemplate: {reportTemplate.templateId}");
            }
        }
    }
}
