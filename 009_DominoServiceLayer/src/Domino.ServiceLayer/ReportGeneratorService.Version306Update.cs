/*
 * Converts stored report data to a new meaning of financial period values, one period and one
 * report template at a time, and can resume after an interruption. Each public entry point reads
 * the last non-empty line of its own progress log to find where to restart. It then walks periods
 * from highest id to lowest and templates in ascending id order. Each template is committed on its
 * own and then logged, so the log always points at the last template that was saved. The private
 * helpers change cell financial periods, rebuild summary node lists and reset link sources; they
 * mark entities as changed and leave committing to the callers.
 */
namespace Domino.ServiceLayer
{
    using Domino.DataLayer;
    using Domino.DataLayer.Contracts;
    using Domino.DomainClasses;
    using Domino.DomainClasses.DomainClasses;
    using System;
    using AutoMapper;
    using Domino.ViewModels;
    using Domino.ViewModels.Utility;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Linq;
    using System.Data.Entity;
    using Domino.CommonResource.Enums;
    using MongoDB.Bson.IO;
    using System.Web;
    using System.Web.Hosting;
    using System.IO;

    /// <summary>
    /// Service class for ReportDataGenerator
    /// </summary>
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        #region Members


        public void UpdateReportTemplatesForVersion306()
        {
            // The progress log holds one entry per finished template; its last entry is the resume
            // point.
            var filePath = HostingEnvironment.MapPath("~/ApplicationLogs/Keystone log - Processing.txt");
            var periodId = 0;
            var reportId = 0;
            if (File.Exists(filePath))
            {
                //checking if any log exists
                var strLogs = File.ReadAllLines(filePath).LastOrDefault(l => !string.IsNullOrEmpty(l));
                if (strLogs != null)
                {
                    // A line such as Period:12-ReportTemplate:45 splits into periodId 12 and
                    // reportId 45. This is the same form the loop writes below under the matching
                    // log name.
                    var splittedLogs = strLogs.Split('-');
                    periodId = int.Parse(splittedLogs[0].Split(':')[1]);
                    reportId = int.Parse(splittedLogs[1].Split(':')[1]);
                }
            }


            var periodIds = periodService.GetPeriodList().OrderByDescending(p => p.Id).Select(p => p.Id).ToList();
            foreach (var periodId1 in periodIds)
            {
                // With the values above, periods 13 and higher are skipped. Period 12 itself is
                // entered again, so a period that was only partly done is finished.
                if (periodId == 0 || periodId >= periodId1)
                {
                    // Include loads each template's ReportContent so the content can be filtered
                    // and changed in this pass.
                    var templates = reportTemplates.Include(f => f.ReportContent)
                        .Where(rt => rt.PeriodId == periodId1 && rt.ReportContent != null);
                    // The ordering happens in memory and matches the ascending-id rule the resume
                    // check relies on.
                    var reportContentIds = templates.Select(s => s.ReportContent).ToList().OrderBy(r => r.ReportTemplateId).ToList();
                    if (reportContentIds.Any())
                    {
                        foreach (var reportContent in reportContentIds)
                        {
                            if (reportContent != null)
                            {
                                // This skips templates already handled in the resumed period; in
                                // period 12 above, only ids above 45 are processed.
                                if (reportId == 0 || reportId < reportContent.ReportTemplateId)
                                {
                                    // The periods must be shifted before BuildNodeList, because
                                    // that step groups nodes by the shifted values.
                                    UpdateRowFinancialPeriods(reportContent);
                                    BuildNodeList(reportContent);
                                    UpdateContentSummary(reportContent);
                                    //saving reportContent
                                    unitOfWork.MarkAsChanged(reportContent);
                                    // The template's link sources are marked changed here, so the
                                    // commit below saves them together with the content.
                                    ResetLinkSourcePeriods(periodId1, reportContent.ReportTemplateId);
                                    unitOfWork.BulkCommit();
                                    // The log is written only after the commit. If the run stops
                                    // before committing, that template is redone on the next run
                                    // rather than skipped.
                                    Domino.Utility.Helper.Logger.WriteEntry("Keystone log - Processing", $"Period:{periodId1}-ReportTemplate:{reportContent.ReportTemplateId}", null);
                                    reportId = reportContent.ReportTemplateId;
                                }

                            }
                        }

                        // The resume threshold applies only to the first period processed; every
                        // later period starts from its first template.
                        reportId = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the source period on every linked tag by setting it to 0, then stores the summary
        /// again. Nothing is done when there is no summary.
        /// </summary>
        private void UpdateContentSummary(ReportContent reportContent)
        {
            var summary = reportContent.ContentSummary;
            if (summary == null)
            {
                return;
            }
            if (summary.LinkedTags != null && summary.LinkedTags.Any())
            {
                foreach (var item in summary.LinkedTags)
                {
                    item.SourcePeriod = 0;
                }
            }
            reportContent.UpdateSummary(summary);
        }

        /// <summary>
        /// Moves each cell's financial period one step toward Actual: Budget becomes Projection,
        /// Projection becomes ActualLastYear, ActualLastYear becomes ActualBeforLastYear, and
        /// ActualBeforLastYear becomes Actual. Actual and any other value become Actual. Running
        /// this twice shifts values twice, which is why the callers track progress.
        /// </summary>
        private void UpdateRowFinancialPeriods(ReportContent reportContent)
        {
            var rows = reportContent.ReportRows;
            // Rows whose RowCells is null are left out, so they contribute no cells.
            var cells = rows.Where(r => r.RowCells != null).SelectMany(r => r.RowCells).ToList();
            foreach (var cell in cells)
            {
                if (cell.ExtraParams != null)
                {
                    try
                    {
                        switch ((FinancialPeriods)cell.ExtraParams.FinancialPeriod)
                        {
                            case FinancialPeriods.ActualBeforLastYear:
                                {
                                    cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Actual;
                                    break;
                                }
                            case FinancialPeriods.ActualLastYear:
                                {
                                    cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.ActualBeforLastYear;
                                    break;
                                }
                            case FinancialPeriods.Projection:
                                {
                                    cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.ActualLastYear;
                                    break;
                                }
                            case FinancialPeriods.Budget:
                                {
                                    cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Projection;
                                    break;
                                }
                            default:
                                {
                                    cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Actual;
                                    break;
                                }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // The rows are written back as a whole because the cells were changed in place.
            reportContent.UpdateRows(rows);
        }

        /// <summary>
        /// Rebuilds the summary's NodeList as one entry per financial period, each holding the
        /// distinct node ids from the node-parsable cells of that period. The caller ignores the
        /// returned value.
        /// </summary>
        private bool BuildNodeList(ReportContent reportContent)
        {
            var reportSummary = reportContent.ContentSummary;
            if (reportSummary == null)
            {
                return false;
            }

            var hyperLinkedCells = reportContent.ReportRows.Where(p => p.RowCells != null).SelectMany(p => p.RowCells).Where(c => c.IsNodeParsableCell()).ToList();

            // With no parsable cells, Nodes and Trees are emptied and NodeList is left as it was.
            if (!hyperLinkedCells.Any())
            {
                reportSummary.Nodes = new List<int>();
                reportSummary.Trees = new List<int>();
                reportContent.UpdateSummary(reportSummary);
                return true;
            }
            var nodesList = new List<NodesInCellModel>();

            // Example: Actual cells with nodes 1 and 2 and Budget cells with nodes 2 and 3 give
            // two entries, Actual [1,2] and Budget [2,3].
            foreach (var group in hyperLinkedCells.Where(c => c.ExtraParams != null).GroupBy(c => c.ExtraParams.FinancialPeriod).ToDictionary(entry => entry.Key, entry => entry.ToList()))
            {
                var financialPeriod = group.Key;
                var nodes = group.Value.SelectMany(u => u.Value.GetNodesIdList()).Distinct().ToList();
                nodesList.Add(new NodesInCellModel
                {
                    SourcePeriod = financialPeriod,
                    Nodes = nodes
                });
            }

            // Cells without ExtraParams have no period, so they are counted under Actual.
            // Continuing the example, such a cell with nodes 2 and 4 turns the Actual entry into
            // [1,2,4].
            var remainingCells = hyperLinkedCells.Where(c => c.ExtraParams == null).ToList();
            if (remainingCells.Any())
            {
                var nodes = remainingCells.SelectMany(n => n.Value.GetNodesIdList()).Distinct().ToList();
                var summaryCell = nodesList.FirstOrDefault(c => c.SourcePeriod == (int)FinancialPeriods.Actual);
                if (summaryCell != null)
                {
                    summaryCell.Nodes.AddRange(nodes);
                    summaryCell.Nodes = summaryCell.Nodes.Distinct().ToList();
                }
                else
                {
                    nodesList.Add(new NodesInCellModel
                    {
                        SourcePeriod = (int)FinancialPeriods.Actual,
                        Nodes = nodes
                    });
                }
            }

            reportSummary.NodeList = nodesList;
            // Nodes is cleared whenever NodeList is rebuilt, and Trees is not changed on this
            // path.
            reportSummary.Nodes = new List<int>();

            reportContent.UpdateSummary(reportSummary);

            return true;
        }


        /// <summary>
        /// Applies only the link-source shift, for every template in every period. It uses its own
        /// progress log and the same resume rules as UpdateReportTemplatesForVersion306.
        /// </summary>
        public void ResetFinancialPeriodForLinkSourcesForVersion306()
        {
            var filePath = HostingEnvironment.MapPath("~/ApplicationLogs/Table Processing - Processing.txt");
            var periodId = 0;
            var reportId = 0;
            if (File.Exists(filePath))
            {
                //checking if any log exists
                var strLogs = File.ReadAllLines(filePath).LastOrDefault(l => !string.IsNullOrEmpty(l));
                if (strLogs != null)
                {
                    var splittedLogs = strLogs.Split('-');
                    periodId = int.Parse(splittedLogs[0].Split(':')[1]);
                    reportId = int.Parse(splittedLogs[1].Split(':')[1]);
                }
            }


            var periodIds = periodService.GetPeriodList().OrderByDescending(p => p.Id).Select(p => p.Id).ToList();
            foreach (var periodId1 in periodIds)
            {
                if (periodId == 0 || periodId >= periodId1)
                {
                    // Only template ids are loaded here, since link sources are looked up by
                    // period and template id.
                    var reportTemplateIds = reportTemplates
                        .Where(rt => rt.PeriodId == periodId1).Select(r => r.Id).ToList().OrderBy(id => id).ToList();
                    if (reportTemplateIds.Any())
                    {
                        foreach (var reportId1 in reportTemplateIds)
                        {
                            // Templates at or below the logged id were already committed in the
                            // resumed period and are skipped.
                            if (reportId == 0 || reportId < reportId1)
                            {
                                ResetLinkSourcePeriods(periodId1, reportId1);
                                unitOfWork.BulkCommit();
                                Domino.Utility.Helper.Logger.WriteEntry("Table Processing - Processing", $"Period:{periodId1}-ReportTemplate:{reportId1}", null);
                                reportId = reportId1;
                            }
                        }
                        // After the first period, every later period starts from its first
                        // template.
                        reportId = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the link sources for one period and template and shifts their cell financial
        /// periods with the same mapping used for report rows. The changes are marked but not
        /// committed; the caller commits them.
        /// </summary>
        private void ResetLinkSourcePeriods(int periodId, int reportTemplateId)
        {
            var periodLinkSources = linkSources
                .Where(l => l.PeriodId == periodId && l.ReportTemplateId == reportTemplateId).ToList();
            if (!periodLinkSources.Any())
            {
                return;
            }
            foreach (var linkSource in periodLinkSources)
            {
                var cells = linkSource.Cells;
                foreach (var cell in cells)
                {
                    if (cell.ExtraParams != null)
                    {
                        try
                        {
                            switch ((FinancialPeriods)cell.ExtraParams.FinancialPeriod)
                            {
                                case FinancialPeriods.ActualBeforLastYear:
                                    {
                                        cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Actual;
                                        break;
                                    }
                                case FinancialPeriods.ActualLastYear:
                                    {
                                        cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.ActualBeforLastYear;
                                        break;
                                    }
                                case FinancialPeriods.Projection:
                                    {
                                        cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.ActualLastYear;
                                        break;
                                    }
                                case FinancialPeriods.Budget:
                                    {
                                        cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Projection;
                                        break;
                                    }
                                default:
                                    {
                                        cell.ExtraParams.FinancialPeriod = (int)FinancialPeriods.Actual;
                                        break;
                                    }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                // The cells were changed in place and are written back through UpdateContent
                // before the link source is marked as changed.
                linkSource.UpdateContent(cells);
                unitOfWork.MarkAsChanged(linkSource);
            }
        }
        #endregion

    }
}
