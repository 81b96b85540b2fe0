/*
 * Builds hover titles for report template cells and writes each one into a cell's first CellInfo,
 * but only when none of that cell's CellInfos already has a title. For dynamic template areas,
 * titles are table field names looked up by column id. For other tables, titles are combined from
 * four sources: formula node paths, consolidated master-data texts, linked-template references and
 * constant-cell labels. Node paths are resolved in stages on shared CellTooltipModel objects.
 * BuildNodeTooltips creates the models, BuildNodePaths fills paths and records missing ids in
 * NotFoundNodes, and ResolveNotFoundNodes retries those ids in later periods before the final
 * titles are composed from the paths.
 */
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        #region Tooltips

        /// <summary>
        /// Collects tooltip models for the whole table, then matches them to cells by Address. Only
        /// the first model with a matching address is used, so when two sources produce the same
        /// address, the earlier source wins.
        /// </summary>
        private void ApplyCellTooltips(int periodId, List<TableTemplateCellViewModel> tableTemplateMapList, TemplateTableType tableType, int referencePeriodId, string callerIpAddress, int companyId, List<ComparativePeriod> comparativePeriods)
        {
            List<CellTooltipModel> tooltipModels = new List<CellTooltipModel>();

            if (tableType == TemplateTableType.DynamicTemplateArea)
            {
                tooltipModels = this.BuildFieldTooltips(tableTemplateMapList, callerIpAddress, referencePeriodId, companyId);
            }
            else
            {
                tooltipModels = this.BuildPeriodTooltips(tableTemplateMapList, referencePeriodId, comparativePeriods);
                // The order of these AddRange calls sets precedence for duplicate addresses:
                // node-path titles first, then consolidated, linked-template and constant titles.
                tooltipModels.AddRange(this.GetDynamicSheetCellTooltips(tableTemplateMapList, companyId));
                tooltipModels.AddRange(this.GetChartImageTooltips(referencePeriodId, periodId, tableTemplateMapList));
                tooltipModels.AddRange(this.GetConstantValueTooltips(tableTemplateMapList));
            }

            foreach (var item in tableTemplateMapList)
            {
                if (item.CellInfos != null && item.CellInfos.Any())
                {
                    // A cell keeps its titles if any CellInfo already has a non-blank Title, so
                    // titles set elsewhere are never overwritten here.
                    if (!item.CellInfos.Any(x => !string.IsNullOrWhiteSpace(x.Title)))
                    {
                        var currentCell = item.CellInfos.First();
                        var tooltipModel = tooltipModels.FirstOrDefault(x => x.Address == item.Address);
                        if (tooltipModel != null)
                        {
                            currentCell.Title = tooltipModel.Title;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles cells whose Value is a table column reference. Each one maps to a field by
        /// column id, using a single GetTableFields call for all cells. A cell whose column id has
        /// no matching field still gets a model, with a null Title.
        /// </summary>
        private List<CellTooltipModel> BuildFieldTooltips(List<TableTemplateCellViewModel> tableTemplateMapList, string callerIpAddress, int referencePeriodId, int companyId)
        {
            List<CellTooltipModel> availablePeriodTooltip = new List<CellTooltipModel>();
            var allIdentifierCells = tableTemplateMapList.Where(x => x.Value.IsTableColumn()).ToList();
            if (!allIdentifierCells.Any())
            {
                return availablePeriodTooltip;
            }
            Dictionary<string, int> addressTableColumnsSchemaId = new Dictionary<string, int>();
            foreach (var item in allIdentifierCells)
            {
                // Address is the dictionary key, so two identifier cells with the same address
                // make Add throw an ArgumentException.
                addressTableColumnsSchemaId.Add(item.Address, item.Value.GetColumnId());
            }

            var cellTitles = dynamicTableService.GetTableFields(callerIpAddress, referencePeriodId, companyId);
            foreach (var item in addressTableColumnsSchemaId)
            {
                // The key always comes from allIdentifierCells, so this lookup always finds a
                // cell.
                var currentCell = allIdentifierCells.FirstOrDefault(x => x.Address == item.Key);
                var currentCellTitle = cellTitles.FirstOrDefault(x => x.Id == item.Value);
                availablePeriodTooltip.Add(new CellTooltipModel
                {
                    Address = currentCell.Address,
                    Col = currentCell.Col,
                    Row = currentCell.Row,
                    Title = currentCellTitle?.Title
                });
            }
            return availablePeriodTooltip;
        }
        /// <summary>
        /// Builds titles for formula cells from the tree paths of the nodes their value refers to.
        /// Paths are first resolved in the reference period, then in each cell's own comparative
        /// period, and then missing nodes are retried period by period.
        /// </summary>
        private List<CellTooltipModel> BuildPeriodTooltips(List<TableTemplateCellViewModel> tableTemplateMapList, int referencePeriodId, List<ComparativePeriod> comparativePeriods)
        {
            List<CellTooltipModel> availablePeriodTooltip = new List<CellTooltipModel>();
            var allFormulaCells = tableTemplateMapList.Where(x => x.IsNodeParsableCell()).ToList();
            if (!allFormulaCells.Any())
            {
                return availablePeriodTooltip;
            }

            // Every formula cell gets a model, even when it refers to no nodes; such a cell ends
            // up with an empty title.
            availablePeriodTooltip = this.BuildNodeTooltips(allFormulaCells);
            var referencePeriod = periodService.GetPeriod(referencePeriodId);

            //Get non-empty CellTooltipModels
            var availablePeriodTooltipWithNode = availablePeriodTooltip.Where(x => x.NodesInReportCell.Any()).ToList();

            //Fill node paths
            this.BuildNodePaths(availablePeriodTooltipWithNode, referencePeriodId);
            // Cells tagged with a FinancialPeriod order are resolved again against the comparative
            // period with that Order. Paths found there overwrite the reference-period paths, and
            // ids missing there are added to NotFoundNodes.
            var cellTooltipByComparativePeriodDictionary = availablePeriodTooltip.Where(x => x.ComparativePeriod != 0)
                                                            .GroupBy(x => x.ComparativePeriod)
                                                            .ToList();

            foreach (var item in cellTooltipByComparativePeriodDictionary)
            {
                // When no comparative period has this Order, the group keeps whatever the
                // reference period gave it.
                var comparativePeriodId = comparativePeriods.FirstOrDefault(x => x.Order == item.Key)?.Id ?? 0;
                if (comparativePeriodId != 0)
                {
                    var cellsTooltips = item.ToList();
                    this.BuildNodePaths(cellsTooltips, comparativePeriodId);
                }
            }

            //Fill node path from default period for remain cells
            var counter = 0;
            // Each pass retries still-missing node ids at order counter, where order 0 means the
            // reference period. The loop stops after the pass for the largest comparative Order,
            // after one pass when there are no comparative periods, or earlier once every Title is
            // non-blank. For example, orders 1 and 2 give passes for the reference period, order 1
            // and order 2.
            while (availablePeriodTooltip.Any(x => string.IsNullOrWhiteSpace(x.Title)))
            {
                this.ResolveNotFoundNodes(availablePeriodTooltip, counter, referencePeriod.Id, comparativePeriods);
                if (!comparativePeriods.Any() || counter >= comparativePeriods.Max(x => x.Order))
                {
                    break;
                }
                counter++;
            }
            //Fill remaining by []
            availablePeriodTooltip.ForEach(x => x.Title = string.Concat(x.NodesInReportCell.OrderBy(n => n.Order).Select(n => $"[{n.Path}]")));

            // Titles were composed just above from every node's Path in Order, each wrapped in
            // brackets. For example, paths "A-1" and "B-2" give "[A-1][B-2]", and a node whose
            // path was never found adds "[]".
            return availablePeriodTooltip;
        }
        /// <summary>
        /// Creates one model per cell and numbers its node ids 1..n in the order GetNodesIdList
        /// returns them. ComparativePeriod is 0 when the cell has no ExtraParams.
        /// </summary>
        private List<CellTooltipModel> BuildNodeTooltips(List<TableTemplateCellViewModel> cells)
        {
            List<CellTooltipModel> tooltipModels = new List<CellTooltipModel>();
            foreach (var item in cells)
            {
                var nodesInReportCell = new CellTooltipModel
                {
                    Row = item.Row,
                    Col = item.Col,
                    Address = item.Address,
                    ComparativePeriod = item.ExtraParams?.FinancialPeriod ?? 0
                };
                var cellNodesIdList = item.Value.GetNodesIdList();
                for (int i = 0; i < cellNodesIdList.Count; i++)
                {
                    nodesInReportCell.NodesInReportCell.Add(new NodeInReportCell { Order = i + 1, Id = cellNodesIdList[i] });
                }
                tooltipModels.Add(nodesInReportCell);
            }
            return tooltipModels;
        }
        /// <summary>
        /// Resolves node paths for a batch of models in one period. An empty batch does nothing. A
        /// period id of 0 skips the lookup and only sets every Title to an empty string.
        /// </summary>
        private void BuildNodePaths(List<CellTooltipModel> cellsTooltips, int comparativePeriodId)
        {
            if (!cellsTooltips.Any())
            {
                return;
            }
            if (comparativePeriodId == 0)
            {
                cellsTooltips.ForEach(x => x.Title = string.Empty);
                return;
            }
            var comparativePeriodCellIds = new List<int>();

            // Node ids are flattened across all cells and made distinct, so an id shared by
            // several cells is requested only once.
            comparativePeriodCellIds = cellsTooltips.Select(x => x.NodesInReportCell.Select(y => y.Id)).SelectMany(x => x).Distinct().ToList();

            var nodesPath = treeService.GetPathOfNodes(comparativePeriodCellIds, true, comparativePeriodId);
            foreach (var item in cellsTooltips)
            {
                this.AssignNodePaths(item, nodesPath);
            }
        }
        /// <summary>
        /// Sets each node's Path as "{Path}-{Code}" from the lookup, for example Path "Assets" and
        /// Code "11" give "Assets-11". An id missing from the lookup is appended to NotFoundNodes,
        /// and that node's existing Path is left unchanged.
        /// </summary>
        private void AssignNodePaths(CellTooltipModel cellsTooltip, List<NodePathViewModel> nodesPath)
        {
            foreach (var node in cellsTooltip.NodesInReportCell)
            {
                var currentPath = nodesPath.FirstOrDefault(x => x.Id == node.Id);

                if (currentPath == null)
                {
                    cellsTooltip.NotFoundNodes.Add(node.Id);
                    continue;
                }

                node.Path = $"{currentPath.Path}-{currentPath.Code}";
            }
        }
        /// <summary>
        /// Retries only models that still have missing node ids and a blank Title. The period comes
        /// from comparativePeriodOrder; an order that matches no comparative period resolves to 0,
        /// and the method then returns without changes.
        /// </summary>
        private void ResolveNotFoundNodes(List<CellTooltipModel> tooltipModel, int comparativePeriodOrder, int referencePeriodId, List<ComparativePeriod> comparativePeriods)
        {
            var cellsTooltip = tooltipModel.Where(x => x.NotFoundNodes.Any() && string.IsNullOrWhiteSpace(x.Title)).ToList();
            if (!cellsTooltip.Any())
            {
                return;
            }

            // Ids are not deduplicated here, so an id missing in several cells appears several
            // times in the request.
            List<int> notFoundCellsIds = cellsTooltip.SelectMany(x => x.NotFoundNodes).ToList();
            var comparativePeriodId = this.ResolveComparativePeriodId(referencePeriodId, comparativePeriodOrder, comparativePeriods);
            if (comparativePeriodId == 0)
            {
                return;
            }

            var notFoundCellsInComparativePeriodIds = treeService.GetPathOfNodes(notFoundCellsIds, true, comparativePeriodId);
            var foundNodeCellIds = notFoundCellsInComparativePeriodIds.Select(x => x.Id).ToList();
            foreach (var item in cellsTooltip)
            {
                foreach (var item2 in item.NotFoundNodes)
                {
                    var newTooltip = notFoundCellsInComparativePeriodIds.FirstOrDefault(x => x.Id == item2);
                    if (newTooltip == null)
                    {
                        continue;
                    }
                    var node = item.NodesInReportCell.FirstOrDefault(x => x.Id == item2);
                    if (node != null)
                    {
                        node.Path = $"{newTooltip.Path}-{newTooltip.Code}";
                    }
                }
                // Except removes ids found in this period and also drops duplicates, so later
                // passes request only ids that are still unresolved.
                item.NotFoundNodes = item.NotFoundNodes.Except(foundNodeCellIds).ToList();
            }
        }
        /// <summary>
        /// Handles consolidated cells: all selected ids are looked up in one company-scoped call. A
        /// cell gets a model, with the matching item's Text as title, only when its id is found.
        /// </summary>
        private List<CellTooltipModel> GetDynamicSheetCellTooltips(List<TableTemplateCellViewModel> tableTemplateMapList, int companyId)
        {
            List<CellTooltipModel> availablePeriodTooltip = new List<CellTooltipModel>();
            var dynamicSheetCells = tableTemplateMapList.Where(x => x.GetValueType() == CellValueType.Consolidated).ToList();
            if (!dynamicSheetCells.Any())
            {
                return availablePeriodTooltip;
            }

            var dynamicSheetSelectedIds = dynamicSheetCells.Select(x => x.Value.GetConsolidatedValue()).ToList();

            var masterData = companyService.GetByIdList<SelectItem>(dynamicSheetSelectedIds, companyId);
            foreach (var item in dynamicSheetCells)
            {
                var templateCellId = item.Value.GetConsolidatedValue();
                var smallDataTable = masterData.FirstOrDefault(x => x.Value == templateCellId);
                if (smallDataTable != null)
                {
                    availablePeriodTooltip.Add(new CellTooltipModel
                    {
                        Row = item.Row,
                        Col = item.Col,
                        Title = smallDataTable.Text,
                        Address = item.Address
                    });
                }
            }
            return availablePeriodTooltip;
        }
        /// <summary>
        /// Loads the cached link destinations for the reference period and period, and groups them
        /// by SourcePeriodType. Each group is resolved to a period id before its link sources and
        /// templates are read. Returns an empty list when there are no destinations.
        /// </summary>
        private List<CellTooltipModel> GetChartImageTooltips(int referencePeriodId, int periodId, List<TableTemplateCellViewModel> tableTemplateMapList)
        {
            List<CellTooltipModel> availablePeriodTooltip = new List<CellTooltipModel>();
            var linkDestinations = this.GetCachedDestinationBasedOnPeriod(referencePeriodId, periodId);
            if (!linkDestinations.Any())
            {
                return availablePeriodTooltip;
            }

            var groupByLinkDestinationsByTemplateId = linkDestinations.GroupBy(x => x.SourcePeriodType).ToList();
            var referencePeriod = periodService.GetPeriod(referencePeriodId);

            foreach (var tmplt in groupByLinkDestinationsByTemplateId)
            {
                // A SourcePeriodType of 0 maps to the reference period. Any other value maps to
                // the comparative period with that Order, or to 0 when none matches.
                var comparativePeriodId = this.ResolvePeriodId(referencePeriod, tmplt.Key);
                availablePeriodTooltip.AddRange(this.BuildLinkedTemplateTooltips(comparativePeriodId, tmplt.ToList(), tableTemplateMapList));
            }
            return availablePeriodTooltip;
        }
        /// <summary>
        /// Labels each constant cell with the Messages.Text384 text followed by its constant type
        /// number written as a Persian ordinal.
        /// </summary>
        private List<CellTooltipModel> GetConstantValueTooltips(List<TableTemplateCellViewModel> tableTemplateMapList)
        {
            List<CellTooltipModel> availablePeriodTooltip = new List<CellTooltipModel>();
            var constantTableCells = tableTemplateMapList.Where(x => x.GetValueType() == CellValueType.Constant).ToList();
            if (!constantTableCells.Any())
            {
                return availablePeriodTooltip;
            }
            foreach (var item in constantTableCells)
            {
                var constantType = item.Value.GetConstantType();
                availablePeriodTooltip.Add(new CellTooltipModel
                {
                    Address = item.Address,
                    Row = item.Row,
                    Col = item.Col,
                    Title = Messages.Text384 + Convert.ToInt32(constantType.Value).NumberToText(Language.Persian, NumberSequenceType.Ordinal)
                });
            }
            return availablePeriodTooltip;
        }

        /// <summary>
        /// Follows each link destination's SourceTag to its link source and that source's report
        /// template, loading all templates in one call for the distinct template ids. A destination
        /// is skipped when its source or template is not found.
        /// </summary>
        private List<CellTooltipModel> BuildLinkedTemplateTooltips(int comparativePeriodId, List<LinkDestination> linkDestinations, List<TableTemplateCellViewModel> chartImageCells)
        {
            List<CellTooltipModel> availablePeriodTooltips = new List<CellTooltipModel>();
            var linksDestinationIds = linkDestinations.Select(x => x.SourceTag).ToList();

            var linkSources = GetCachedSourcesBasedOnTags(linksDestinationIds, comparativePeriodId);
            var linkedTemplateIds = linkSources.Select(x => x.ReportTemplateId).Distinct().ToList();

            var linkedReportTemplates = GetReportTemplates(linkedTemplateIds, comparativePeriodId, false);
            foreach (var linkDestination in linkDestinations)
            {
                var linkSource = linkSources.FirstOrDefault(x => x.Tag == linkDestination.SourceTag);
                if (linkSource == null)
                {
                    continue;
                }
                var linkedReportTemplate = linkedReportTemplates.FirstOrDefault(x => x.Id == linkSource.ReportTemplateId);
                if (linkedReportTemplate == null)
                {
                    continue;
                }
                var currentCell = chartImageCells.FirstOrDefault(x => x.Address == linkDestination.CellAddress);
                if (currentCell != null)
                {
                    // The matching input cell is modified here: it receives the linked template as
                    // a ReportTemplateSelectItem, in addition to the tooltip model returned.
                    currentCell.LinkedTemplate = mapper.Map<ReportTemplateSelectItem>(linkedReportTemplate);
                }
                // Column and row are taken from the destination address by regex, not from the
                // matched cell. The model is added even when no cell matched, and int.Parse throws
                // if the row text is not a number.
                var col = RegexHandler.FindMatch(linkDestination.CellAddress, RegexHandler.TABLE_CELL_ADDRESS_COLUMN, false);
                var row = RegexHandler.FindMatch(linkDestination.CellAddress, RegexHandler.TABLE_CELL_ADDRESS_ROW, false);
                // The title names the source template and the source cell, for example
                // "Balance-C5".
                string cellTitle = $"{linkedReportTemplate.Title}-{linkSource.CellAddress}";
                availablePeriodTooltips.Add(new CellTooltipModel()
                {
                    Address = linkDestination.CellAddress,
                    Col = col.BuildExcelCellColumn(),
                    Row = int.Parse(row),
                    Title = cellTitle
                });
            }
            return availablePeriodTooltips;
        }

        /// <summary>
        /// Order 0 selects the reference period itself. Any other order selects the reference
        /// period's comparative period with that Order, or 0 when none has it.
        /// </summary>
        private int ResolvePeriodId(Period referencePeriod, int order)
        {
            if (order != 0)
            {
                var comparativePeriodId = referencePeriod.ComparativePeriods.FirstOrDefault(x => x.Order == order)?.Id ?? 0;
                return comparativePeriodId;
            }
            else
            {
                return referencePeriod.Id;
            }
        }
        /// <summary>
        /// Same rule as ResolvePeriodId, but it searches the comparative periods passed in instead
        /// of a loaded Period.
        /// </summary>
        private int ResolveComparativePeriodId(int referencePeriodId, int order, List<ComparativePeriod> comparativePeriods)
        {
            if (order != 0)
            {
                var comparativePeriodId = comparativePeriods.FirstOrDefault(x => x.Order == order)?.Id ?? 0;
                return comparativePeriodId;
            }
            else
            {
                return referencePeriodId;
            }
        }

        #endregion

        /// <summary>
        /// Maps the incoming view model to TableTemplateData and returns ValidateTableTemplate's
        /// response unchanged, passing the period ids, used nodes and comparative periods straight
        /// through.
        /// </summary>
        public CommonResponse ValidateExcelData(TableTemplateDataViewModel model, int periodId, int referencePeriodId, int companyId, Dictionary<int, List<NodeViewModel>> usedNodes, List<ComparativePeriod> comparativePeriods)
        {
            var mappedModel = mapper.Map<TableTemplateData>(model);
            return ValidateTableTemplate(mappedModel, periodId, referencePeriodId, companyId, usedNodes, comparativePeriods);
        }
    }
}
