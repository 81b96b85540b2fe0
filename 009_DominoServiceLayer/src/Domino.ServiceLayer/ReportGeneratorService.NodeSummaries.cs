/*
 * Reworks the saved content of every report template, newest period first, and can resume partway
 * through a run. A checkpoint file gives the period and report id to start from, and each report's
 * content is rebuilt by BuildNodeList. A report is saved only when that method returns true.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Domino.DataLayer.Contracts;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Web.UI.WebControls;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileIO;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Helper;
using Newtonsoft.Json.Linq;
using LinkSource = Domino.DomainClasses.DomainClasses.LinkSource;
using MongoDB.Bson.Serialization.Serializers;
using System.Web.Hosting;
using Domino.ServiceLayer;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        public void ReformatNodeSummariesOfReportTemplateCells()
        {
            var mapPath = HostingEnvironment.MapPath(@"~\Temp\SetTableTemplateAfterPeriodId.txt");
            var lastPeriod = 0;
            var lastReport = 0;
            if (File.Exists(mapPath))
            {
                // The last non-blank line is split into "Period:x" and "ReportId:y" parts, which
                // is the same shape the progress log entry below writes.
                var split = File.ReadAllLines(mapPath).LastOrDefault(x=>!string.IsNullOrWhiteSpace(x)).Split('-');
                lastPeriod = int.Parse(split[0].Split(':')[1]);
                lastReport = int.Parse(split[1].Split(':')[1]);
            }

            foreach (var period in periodService.GetPeriodList().OrderByDescending(p => p.Id).Select(x => x.Id).ToList())
            {
                // A stored period of 0 means no checkpoint. Otherwise periods newer than the
                // checkpoint are skipped, so with lastPeriod 5, periods 5, 4, 3 and so on are
                // processed.
                if (lastPeriod == 0 || lastPeriod >= period)
                {
                    var reports = reportTemplates.Include(x => x.ReportContent)
                        .Where(x => x.PeriodId == period && x.ReportContent != null)
                        .Select(x => x.ReportContent).ToList().OrderBy(x => x.ReportTemplateId).ToList();
                    if (reports.Any())
                    {
                        foreach (var reportContent in reports)
                        {
                            if (reportContent != null)
                            {

                                // The checkpointed report is processed again because the test uses
                                // <=. With lastReport 12, ids 12 and higher are handled in the
                                // first resumed period.
                                if (lastReport == 0 || lastReport <= reportContent.ReportTemplateId)
                                {
                                    var newContent = BuildNodeList(reportContent);
                                    if (newContent)
                                    {
                                        unitOfWork.MarkAsChanged(reportContent);
                                        // Committing once per report means each rebuilt report is
                                        // saved on its own.
                                        unitOfWork.Commit();

                                    }
                                    Domino.Utility.Helper.Logger.WriteEntry("SetTableTemplateAfterPeriodId",
                                        $"Period:{period}-ReportId:{reportContent.ReportTemplateId}");
                                    lastReport = reportContent.ReportTemplateId;
                                }
                            }
                        }
                        // This resets the start point, so later periods are processed from their
                        // first report.
                        lastReport = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Only flags the entity as changed and does not commit, so a later Commit call is needed
        /// to save it.
        /// </summary>
        private void MarkLinkSourceChanged(LinkSource item)
        {
            unitOfWork.MarkAsChanged(item);
        }
    }
}
