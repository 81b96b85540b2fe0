/*
 * Builds and filters the link records that tie report template cells together. Link sources and
 * destinations are selected from the linkSources and linkDestinationSet collections by period id
 * (tagIndicatorId), and optionally by template, tag or template list. New LinkSource and
 * LinkDestination records are built from template cells. Each new LinkSource stores as its content
 * the cell plus every cell its formula reaches: GetCompleteCellAddresses walks the cell references
 * recursively, and ApplyFiscalValues converts those cells. Linker cells become destinations or
 * ReportLink entries, keyed by the tag read from their value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        private List<LinkSource> GetCachedSources(int tagIndicatorId, int? templateId)
        {
            // With no template id the filter is by period only, so sources from every template of
            // that period are returned.
            if (templateId == null)
                return linkSources.Where(p => p.PeriodId == tagIndicatorId).ToList();

            return linkSources.Where(p => p.PeriodId == tagIndicatorId && p.ReportTemplateId == templateId).ToList();
        }

        private List<LinkSource> GetCachedSourcesBasedOnTags(List<string> tags, int tagIndicatorId)
        {
            // A source matches when its Tag appears in the given list, so an empty list yields an
            // empty result.
            return linkSources.Where(p => p.PeriodId == tagIndicatorId && tags.Contains(p.Tag)).ToList();
        }

        private List<LinkDestination> GetCachedDestination(string tag, int tagIndicatorId, int templateId)
        {
            return linkDestinationSet
                .Where(p => p.PeriodId == tagIndicatorId && p.SourceTag == tag).ToList();
        }

        private List<LinkDestination> GetCachedDestinationBasedOnTags(List<string> tags, int tagIndicatorId, int templateId)
        {
            // Matching is on the period and the source tag only, so destinations from every
            // template of that period can be returned.
            return linkDestinationSet.Where(p => p.PeriodId == tagIndicatorId && (tags.Contains(p.SourceTag))).ToList();
        }

        private List<LinkDestination> GetCachedDestinationBasedOnPeriod(int tagIndicatorId, int templateId)
        {
            return linkDestinationSet
                .Where(p => p.PeriodId == tagIndicatorId && p.ReportTemplateId == templateId).ToList();
        }

        private List<LinkDestination> GetCachedDestinationBasedOnTemplateIds(List<int> templateIds, int tagIndicatorId)
        {
            return linkDestinationSet
                .Where(p => p.PeriodId == tagIndicatorId && (templateIds.Contains(p.ReportTemplateId))).ToList();
        }

        /// <summary>
        /// Produces one destination per given cell, with SourceTag read from the cell value through
        /// GetLinkTag; no cell is skipped.
        /// </summary>
        private List<LinkDestination> GetLinkDestinationsForTemplate(List<TableTemplateCellViewModel> templateDataCells, int tagIndicatorId, int templateId)
        {
            var result = new List<LinkDestination>();

            foreach (var templateDataCell in templateDataCells)
            {
                var linkedCellTag = templateDataCell.Value.GetLinkTag();

                result.Add(new LinkDestination()
                {
                    PeriodId = tagIndicatorId,
                    ReportTemplateId = templateId,
                    CellAddress = templateDataCell.Address,
                    SourceTag = linkedCellTag,
                    SourcePeriodType = 0
                });
            }

            return result;
        }

        private List<LinkSource> GetLinkSourceForTemplate(List<TableTemplateCellViewModel> templateCells, List<TableTemplateCellViewModel> completeCells, int tagIndicatorId, int reportTemplateId)
        {
            var result = new List<LinkSource>();

            foreach (var templateCell in templateCells)
            {
                // Tag and value type come from the template cell, while period and template come
                // from the arguments, so every source in one call shares them.
                var linkSource = new LinkSource()
                {
                    PeriodId = tagIndicatorId,
                    ReportTemplateId = reportTemplateId,
                    CellAddress = templateCell.Address,
                    CellValueType = templateCell.GetValueType(),
                    Tag = templateCell.Tag
                };
                // The content holds the cell itself first, followed by every cell it depends on
                // within completeCells.
                linkSource.UpdateContent(this.ApplyFiscalValues(templateCell, completeCells));
                result.Add(linkSource);
            }

            return result;
        }

        /// <summary>
        /// محتوای منبع لینک: خود سلول و همه سلول هایی که مقدار آن به آنها وابسته است
        /// </summary>
        private List<TableTemplateLinkSourceCell> ApplyFiscalValues(TableTemplateCellViewModel templateCell, List<TableTemplateCellViewModel> completeCells)
        {
            var addresses = GetCompleteCellAddresses(completeCells, templateCell);
            var cells = new List<TableTemplateCellViewModel> { templateCell };
            // The source cell is already first in the list, so it is excluded here to avoid a
            // second copy. Repeated addresses do not add duplicates, because each completeCell is
            // tested only once.
            cells.AddRange(completeCells.Where(c => c.Address != templateCell.Address && addresses.Contains(c.Address)));

            // The JSON round trip copies the properties whose names match from the view models
            // into TableTemplateLinkSourceCell objects.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TableTemplateLinkSourceCell>>(Newtonsoft.Json.JsonConvert.SerializeObject(cells));
            // Pairing by index relies on the deserialized list keeping the order and count of
            // cells, so result[0] is the source cell itself.
            for (int i = 0; i < cells.Count; i++)
            {
                result[i].Consolidated = cells[i].Consolidated;
                result[i].ColumnId = cells[i].ColumnId;
            }
            return result;
        }

        private List<string> GetCompleteCellAddresses(List<TableTemplateCellViewModel> templateCells, TableTemplateCellViewModel templateCell)
        {
            var additionalAddresses = new List<string>();
            var allAddresses = new List<string>();

            // Only the first CellInfo decides the type; with no CellInfos the type is null and the
            // value is parsed as written.
            var cellInfoType = templateCell.CellInfos.FirstOrDefault()?.Type;
            var calCulatedPattern = templateCell.Value;

            // For vertical totals, column or custom sum functions are expanded into a pattern with
            // explicit cell addresses, and column functions are built for the cell's own row.
            if (cellInfoType == CellInfoType.TotalPeriodVertical ||
                cellInfoType == CellInfoType.TotalSubjectVertical ||
                cellInfoType == CellInfoType.TotalSubjectPeriodVertical ||
                cellInfoType == CellInfoType.ColumnSummationVertical ||
                cellInfoType == CellInfoType.RETURN_COLUMN_VALUES)
            {
                if (templateCell.Value.IsColumnFunction())
                    calCulatedPattern = templateCell.Value.BuildColumnFunction(templateCell.Row);
                else if (templateCell.Value.IsCustomSumFunction())
                {
                    calCulatedPattern = templateCell.Value.BuildSumFunction();
                }
            }
            else if (cellInfoType == CellInfoType.TotalPeriodHorizontal)
            {
                if (calCulatedPattern.HasMiddleColumnFunction())
                {
                    calCulatedPattern = calCulatedPattern.BuildColumnFunction(templateCell.Row);
                }
            }

            // Example: A1 refers to B1 and C1, and B1 refers to D1. The result is B1 and C1 from
            // this pass, then D1 from the recursive pass on B1.
            var cells = calCulatedPattern.GetCellAddresses();
            // List.Remove drops only the first occurrence of the cell's own address.
            if (cells.Contains(templateCell.Address))
                cells.Remove(templateCell.Address);

            allAddresses.AddRange(cells);
            additionalAddresses.AddRange(cells);

            // The method recurses only for addresses that match a cell in templateCells; other
            // addresses are kept but not expanded, and the returned list may contain repeats.
            foreach (var cell in allAddresses)
            {
                var templateCellViewModel = templateCells.FirstOrDefault(p => p.Address == cell);

                if (templateCellViewModel != null)
                {
                    var additionalCells = this.GetCompleteCellAddresses(templateCells, templateCellViewModel);
                    additionalAddresses.AddRange(additionalCells);
                }
            }

            return additionalAddresses;
        }

        private bool HasLinkertable(List<TableTemplateRow> templateDataRows)
        {
            // Returns true when any cell in any row is a linker; an empty row list gives false.
            return templateDataRows.SelectMany(p => p.RowCells)
                .ToList()
                .Any(p => p.IsLinker());
        }

        private List<LinkDestination> GetLinkDestinationForTemplate(List<TableTemplateCell> cells, int tagIndicatorId, int templateId)
        {
            var result = new List<LinkDestination>();

            foreach (var templateDataCell in cells)
            {
                // The tag is read from the cell value, so the destination points to whichever
                // source carries that tag.
                var linkedCellTag = templateDataCell.Value.GetLinkTag();

                result.Add(new LinkDestination()
                {
                    PeriodId = tagIndicatorId,
                    ReportTemplateId = templateId,
                    CellAddress = templateDataCell.Address,
                    SourceTag = linkedCellTag,
                    SourcePeriodType = 0
                });
            }

            return result;
        }

        private void DeleteDestinationBasedOnTemplateAndPeriod(int templateId, int tagIndicatorId)
        {
            // Deletes through the unit of work every destination of this template and period,
            // whatever its tag.
            this.unitOfWork.DeleteFromQuery<LinkDestination>(p => p.PeriodId == tagIndicatorId && p.ReportTemplateId == templateId);
        }

        private List<ReportLink> GetSourcesFromLinkerTable(List<TableTemplateCell> templateDataCells)
        {
            var links = new List<ReportLink>();
            var linkerCells = templateDataCells.Where(p => p.IsLinker()).ToList();

            // With no linker cells, an empty list is returned at once.
            if (!linkerCells.Any())
                return links;

            foreach (var linkerCell in linkerCells)
            {
                var linkedCellTag = linkerCell.Value.GetLinkTag();
                links.Add(new ReportLink() { SourceTag = linkedCellTag, SourcePeriod = 0 });
            }

            // Distinct relies on ReportLink equality to drop repeated entries.
            return links.Distinct().ToList();
        }
    }
}
