/*
 * Maintains the links between report templates in a period: cells that publish a value under a
 * short tag (link sources) and formula cells elsewhere that read those tags (link destinations).
 * Private helpers stage source and destination changes on the unit of work without committing.
 * They also build table summaries and generate tags that are not yet used in the period. The
 * public methods refresh a template's account type and commit it, report which other templates
 * consume a template's tags, and bulk-delete content, sources or destinations by template.
 */
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

using AutoMapper;
using Newtonsoft.Json;

using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;

using Domino.ViewModels;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;

using Domino.DataLayer.Contracts;
using Domino.Utility;
using Domino.Utility.Helper;
using DocumentFormat.OpenXml.Drawing.Charts;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        #region Private Methods
        /// <summary>
        /// Brings the stored link sources in line with the given tagged cells. An existing source
        /// found in sources by tag is updated in place and marked changed. Otherwise a new source
        /// is created and added to the linkSources set. A cell whose tag is missing from sources
        /// but already used elsewhere in the period is given a fresh tag, and that tag is written
        /// back onto the cell itself.
        /// </summary>
        private void UpdateLinkSources(List<TableTemplateCellViewModel> dataCells, List<LinkSource> sources, TableTemplateDataViewModel rowsReportRows, int periodId)
        {
            var tags = dataCells.Select(x => x.Tag).ToList();

            var dbDataCells = sources.Where(x => tags.Contains(x.Tag)).ToList();

            // All cells of the template are flattened once, so ApplyFiscalValues can resolve the
            // content of each source cell against the whole table.
            var reportLinkList = rowsReportRows.ReportRows.SelectMany(p => p.RowCells).ToList();

            foreach (var dataCell in dataCells)
            {
                var dbDataCell =
                    dbDataCells.FirstOrDefault(x => x.Tag == dataCell.Tag);

                if (dbDataCell == null)
                {
                    // FindUsedTags checks every source in the period, not just sources, so this
                    // catches a tag that another template already owns.
                    var allTags = FindUsedTags(new List<string>() { dataCell.Tag }, periodId);
                    dataCell.Tag = CollectionHelpers.HasItems(allTags) ? CollectionHelpers.GetFirstItem(GenerateUniqueTags(periodId, 1)) : dataCell.Tag;
                    dbDataCell = new LinkSource()
                    {
                        PeriodId = periodId,
                        ReportTemplateId = rowsReportRows.Id,
                        CellAddress = dataCell.Address,
                        CellValueType = dataCell.GetValueType(),
                        Tag = dataCell.Tag,
                    };
                    dbDataCell.UpdateContent(ApplyFiscalValues(dataCell, reportLinkList));
                    linkSources.Add(dbDataCell);
                }
                else
                {
                    dbDataCell.CellAddress = dataCell.Address;
                    dbDataCell.CellValueType = dataCell.GetValueType();
                    dbDataCell.UpdateContent(ApplyFiscalValues(dataCell, reportLinkList));
                    unitOfWork.MarkAsChanged(dbDataCell);
                }
            }
        }
        /// <summary>
        /// Existing destinations for this template and period are deleted first. A template with no
        /// formula cells therefore ends with no destinations, not with stale ones.
        /// </summary>
        private void AddLinkDestinationsForTemplate(TableTemplateData rows, int periodId)
        {
            DeleteLinkDestinationsOfTemplate(periodId, rows.Id);
            var cells = rows.ReportRows.SelectMany(p => p.RowCells).Where(x => x.Value.IsFormula()).ToList();

            if (!cells.Any())
            {
                return;
            }

            var distinctLinkDestinations = GetLinkDestinationForTemplate(cells, periodId, rows.Id);

            unitOfWork.AddThisRange(distinctLinkDestinations);
        }
        /// <summary>
        /// The summary lists each column that holds at least one formula cell once. For example,
        /// formulas in cells C2, C5 and E3 give columns C and E.
        /// </summary>
        private ReportContentSummary BuildTableSummary(List<TableTemplateRow> reportRows, string templateId)
        {
            var allReportRows = reportRows.SelectMany(p => p.RowCells).ToList().Where(x => x.Value.IsFormula()).ToList();
            return new ReportContentSummary()
            {
                TableId = templateId,
                TableColumns = allReportRows.Select(x => x.Col).Distinct().ToList(),
            };
        }
        /// <summary>
        /// TreeList and NodeList come from links, while LinkedTags is read from the template's own
        /// cells.
        /// </summary>
        private ReportContentSummary BuildSummaryWithNodes(List<TableTemplateRow> reportRows, Dictionary<int, List<NodeViewModel>> links)
        {
            var reportContentSummary = new ReportContentSummary();
            var allReportRows = reportRows.SelectMany(p => p.RowCells).ToList();

            FillNodeLists(reportContentSummary, links);
            var linkedTags = GetSourcesFromLinkerTable(allReportRows);
            reportContentSummary.LinkedTags = linkedTags;
            return reportContentSummary;
        }

        /// <summary>
        /// Builds one entry per source period in links. TreeList holds the distinct RootIds of that
        /// period's nodes, skipping nodes without a root. NodeList holds the distinct node Ids.
        /// </summary>
        private void FillNodeLists(ReportContentSummary reportContentSummary, Dictionary<int, List<NodeViewModel>> links)
        {
            var sourceAndUsedTags = new List<NodesInCellModel>();
            var sourceAndUsedNodes = new List<NodesInCellModel>();
            foreach (var item in links)
            {
                var key = item.Key;
                var usedRelatedTags = item.Value.Where(r => r.RootId.HasValue).Select(r => r.RootId.Value).Distinct().ToList();
                var usedRelatedNodes = item.Value.Select(r => r.Id).Distinct().ToList();
                sourceAndUsedTags.Add(new NodesInCellModel() { SourcePeriod = key, Nodes = usedRelatedTags });
                sourceAndUsedNodes.Add(new NodesInCellModel() { SourcePeriod = key, Nodes = usedRelatedNodes });
            }

            reportContentSummary.TreeList = sourceAndUsedTags;
            reportContentSummary.NodeList = sourceAndUsedNodes;
        }

        /// <summary>
        /// Draws count random tags, then repeats while any collide. Each round drops the colliding
        /// tags and draws as many replacements as there were collisions. A replacement collides if
        /// it is already in the list or already used in the period. Non-colliding replacements are
        /// appended. The loop ends after the first round with no collision.
        /// </summary>
        private List<string> GenerateUniqueTags(int periodId, int count)
        {
            var tags = RandomGenerator.GenerateRandomStrings(count, 5, 0);
            var usedTags = FindUsedTags(tags, periodId);
            while (CollectionHelpers.HasItems(usedTags))
            {
                tags.RemoveAll(x => usedTags.Contains(x));
                count = usedTags.Count;
                var newTags = RandomGenerator.GenerateRandomStrings(count, 5, 0);
                usedTags.Clear();
                usedTags.AddRange(newTags.Intersect(tags));
                usedTags.AddRange(FindUsedTags(newTags, periodId));
                tags.AddRange(newTags.Except(tags));
            }
            return tags;
        }

        /// <summary>
        /// Returns the subset of tags already assigned to a link source in this period. Intersect
        /// also removes duplicates, so an empty result means none are taken.
        /// </summary>
        private List<string> FindUsedTags(List<string> tags, int periodId)
        {
            var periodSources = linkSources.Where(x => x.PeriodId == periodId);
            return periodSources.Select(x => x.Tag).ToList().Intersect(tags).ToList();
        }
        #endregion
        /// <summary>
        /// Silently does nothing if the template has no stored content. SingleOrDefault throws if
        /// more than one content row matches. Unlike the private helpers above, this commits the
        /// unit of work itself.
        /// </summary>
        public void RefreshCellsAccountType(int templateId, AccountType oldAccountType, AccountType newAccountType, CompanyType companyType)
        {
            var template = reportContents.SingleOrDefault(x => x.ReportTemplateId == templateId);
            if (template == null)
                return;

            // Rows are rebuilt using the new account type before RefreshAccountType rewrites the
            // cells from the old type to the new one.
            var rows = BuildTableTemplateData(template, newAccountType, companyType);

            rows = rows.RefreshAccountType(oldAccountType, newAccountType);

            template.UpdateRows(rows.ReportRows);
            unitOfWork.MarkAsChanged(template);
            unitOfWork.Commit();
        }

        /// <summary>
        /// Follows the template's links forward: its sources give the tags, destinations that read
        /// those tags give the consuming templates, and each consuming template becomes one select
        /// item with its title and id. Returns an empty list when the template publishes no tags or
        /// nothing reads them.
        /// </summary>
        public List<SelectItem> LinkedTemplatesReport(int id, int periodId)
        {
            var output = new List<SelectItem>();
            var linkSources = GetCachedSources(periodId, id);
            if (!CollectionHelpers.HasItems(linkSources))
                return output;
            var tags = linkSources.Select(x => x.Tag).ToList();
            var linkDestinations = GetCachedDestinationBasedOnTags(tags, periodId, 0);
            if (!CollectionHelpers.HasItems(linkDestinations))
                return output;
            var destinationTemplatesIds =
                linkDestinations.Select(x => x.ReportTemplateId).Distinct().ToList();
            output = GetReportTemplates(destinationTemplatesIds, periodId, false).Select(x => new SelectItem()
            {
                Text = x.Title,
                Value = x.Id
            }).ToList();
            return output;
        }
        /// <summary>
        /// Runs the same lookup as LinkedTemplatesReport. Returns null when no other template reads
        /// this template's tags. Otherwise returns a TemplateIsUsedAsReferenceOfLink error whose
        /// "title" value joins the consuming templates' titles.
        /// </summary>
        public ErrorMessage IsReportTemplateUsedForLink(int id, int periodId)
        {
            var linkSources = GetCachedSources(periodId, id);
            if (!CollectionHelpers.HasItems(linkSources))
                return null;
            var tags = linkSources.Select(x => x.Tag).ToList();
            var linkDestinations = GetCachedDestinationBasedOnTags(tags, periodId, 0);
            if (!CollectionHelpers.HasItems(linkDestinations))
                return null;
            var destinationTemplatesIds =
                linkDestinations.Select(x => x.ReportTemplateId).Distinct().ToList();
            var destinationTemplates = GetReportTemplates(destinationTemplatesIds, periodId, false);

            var templateTitleList = destinationTemplates.Select(x => x.Title).ToList();
            var error = new ErrorMessage()
            {
                Code = ErrorCodes.TemplateIsUsedAsReferenceOfLink,
                KeyValues = { new global::Domino.ViewModels.KeyValuePair() { Key = "title", Value = string.Join("،", templateTitleList) } }
            };
            return error;
        }
        /// <summary>
        /// Removes every content row of the template, whatever its period.
        /// </summary>
        public void DeleteReportContent(int reportTemplateId)
        {
            unitOfWork.DeleteFromQuery<ReportContent>(x => x.ReportTemplateId == reportTemplateId);
        }
        /// <summary>
        /// Scoped to one period, so the template's link sources in other periods are kept.
        /// </summary>
        public void DeleteLinkSourcesOfTemplate(int periodId, int reportTemplateId)
        {
            unitOfWork.DeleteFromQuery<LinkSource>(x => x.PeriodId == periodId && x.ReportTemplateId == reportTemplateId);
        }

        /// <summary>
        /// Also called by AddLinkDestinationsForTemplate to clear the old destinations before
        /// re-adding them.
        /// </summary>
        public void DeleteLinkDestinationsOfTemplate(int periodId, int reportTemplateId)
        {
            unitOfWork.DeleteFromQuery<LinkDestination>(x => x.PeriodId == periodId && x.ReportTemplateId == reportTemplateId);
        }
    }
}
