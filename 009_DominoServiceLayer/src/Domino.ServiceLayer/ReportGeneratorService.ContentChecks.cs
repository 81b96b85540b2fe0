/*
 * Checks a report template's content and returns an ErrorMessage (or a list of them for node
 * availability), with null or an empty list meaning the check passed. The linked-cell loop check
 * builds one directed graph per call, keyed by cell tags. It walks link sources for the node
 * period depth-first through CheckRedundantTable and VerifyNode, which add nodes and edges to that
 * shared graph as they go. The other checks read the template's cells directly: sort region
 * layout, textual cells used in cell binds, tree nodes missing in base or comparative periods,
 * mapping tree types, and a single-tree rule.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Context;
using Domino.DomainClasses.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using ErrorCodes = Domino.CommonResource.Constants.ErrorCodes;

#endregion

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Stops at the first related cell whose link source closes a loop and reports that cell's
        /// address; returns null when every tagged cell is walked without one.
        /// </summary>
        private ErrorMessage CheckLinkedCellsForLooping(TableTemplateData reportTemplate, int nodePeriodId)
        {
            var reportRows = reportTemplate.ReportRows.SelectMany(r => r.RowCells).ToList();
            var linkedCells = reportRows.Where(r => !string.IsNullOrWhiteSpace(r.Tag)).ToList();
            // The view-model copy of the cells is used to resolve fiscal values for each new graph
            // node's Cells, while reportRows keeps the domain cells used for addresses and tags.
            var mappedReportRows = mapper.Map<TableTemplateDataViewModel>(reportTemplate).ReportRows
                .SelectMany(r => r.RowCells).ToList();
            var graph = new Domino.ViewModels.Graph<ReportTemplateLinkModel>();
            foreach (var item in linkedCells)
            {
                GraphNode<ReportTemplateLinkModel> node = null;
                if (!string.IsNullOrWhiteSpace(item.Tag))
                {
                    var addresses = GetReferencedAddresses(item);
                    // Only cells that sit at an address referenced by this cell take part; a
                    // tagged cell with no matching addresses adds nothing to the graph.
                    var relatedCells = reportRows.Where(r => addresses.Contains(r.Address)).ToList();
                    if (relatedCells.Any())
                    {
                        var linkedTags = relatedCells.Select(r => r.Tag).ToList();
                        var linksInfo = GetCachedSourcesBasedOnTags(linkedTags, nodePeriodId);
                        // Nodes are keyed by tag, so two cells with the same tag share one graph
                        // node and the first cell's data is kept.
                        node = graph.GraphNodes.FirstOrDefault(r => r.Key == item.Tag);
                        if (node == null)
                        {
                            var tableTemplateCellViewModel = mappedReportRows.FirstOrDefault(r => r.Address == item.Address);
                            var reportTemplateLinkModel = new ReportTemplateLinkModel
                            {
                                TableTemplateId = reportTemplate.Id,
                                CellAddress = item.Address,
                                CellValueType = item.GetValueType(),
                                Cells = ApplyFiscalValues(tableTemplateCellViewModel, mappedReportRows)
                            };
                            node = new GraphNode<ReportTemplateLinkModel>(item.Tag, reportTemplateLinkModel);
                            graph.AddNode(node);
                        }
                        foreach (var cell in relatedCells)
                        {
                            var linkedTag = TableTemplateExtractorExtensions.GetLinkTag(cell.Value);
                            var linkSource = linksInfo.FirstOrDefault(r => r.Tag == linkedTag);
                            // Each related cell's link tag is matched to its cached source; the
                            // walk from that source starts at this cell's node.
                            if (CheckRedundantTable(linkSource, graph, node, nodePeriodId))
                            {
                                return new ErrorMessage
                                {
                                    Code = ErrorCodes.LoopInLinkedCells,
                                    KeyValues = { new KeyValuePair { Key = Constants.CellAddress, Value = cell.Address } }
                                };
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true as soon as VerifyNode refuses an edge at any depth. Otherwise it recurses
        /// into each inner link of the child node's data, with the child as the new parent, and
        /// returns false once every branch is exhausted.
        /// </summary>
        private bool CheckRedundantTable(LinkSource source, Domino.ViewModels.Graph<ReportTemplateLinkModel> graph, GraphNode<ReportTemplateLinkModel> node, int nodePeriodId)
        {
            var childNode = VerifyNode(source, graph, node);
            // A null child means the edge was not added because of a reverse path, which is
            // reported up as a loop.
            if (childNode == null) return true;
            var linkedTags = childNode.GetData().GetInnerLinks();
            if (linkedTags.Any())
            {
                foreach (var childSource in GetCachedSourcesBasedOnTags(linkedTags, nodePeriodId))
                {
                    if (CheckRedundantTable(childSource, graph, childNode, nodePeriodId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no sort column is set or its Id is 0. Otherwise it reports the first
        /// problem found, scanning the regions in order of their start row.
        /// </summary>
        private ErrorMessage CheckSortRegions(TableTemplateData reportTemplate)
        {
            if (reportTemplate.FinancialProperties == null || reportTemplate.FinancialProperties.SortColumn == null || reportTemplate.FinancialProperties.SortColumn.Id == 0)
            {
                return null;
            }
            var reportRows = reportTemplate.ReportRows.SelectMany(r => r.RowCells).ToList();
            // Ordering by Start means each region only needs comparing with the next one to detect
            // overlaps.
            var sortRegions = reportTemplate.FinancialProperties.SortColumn.Regions.OrderBy(r => r.Start).ToList();
            for (var rg = 0; rg < sortRegions.Count; rg++)
            {
                var region = sortRegions[rg];
                if (region.End < region.Start)
                {
                    return new ErrorMessage(ErrorCodes.UnacceptableSortRegion,
                        new KeyValuePair { Key = Constants.TableRegion, Value = region.RegionDisplayName });
                }
                // Expected cell count is rows times columns. For example, RowsInRegion 3 with 4
                // columns expects 12 cells between Start and End inclusive.
                var rowCount = region.RowsInRegion * reportTemplate.Cols;
                var regionCells = reportRows.Count(r => r.Row >= region.Start && r.Row <= region.End);
                // If fewer cells are stored, the region ending inside the table is reported as
                // containing merged cells, and one ending past the last row is reported as too
                // large.
                if (regionCells < rowCount)
                {
                    if (region.End <= reportTemplate.Rows)
                    {
                        return new ErrorMessage(ErrorCodes.MergedCellsFoundInSortRegion,
                             new KeyValuePair { Key = Constants.TableRegion, Value = region.RegionDisplayName });
                    }
                    else
                    {
                        return new ErrorMessage(ErrorCodes.GreaterSortRegionFound,
                            new KeyValuePair { Key = Constants.TableRegion, Value = region.RegionDisplayName });
                    }
                }
                // Inclusive bounds make shared edge rows count as conflicts. For example, regions
                // 2–5 and 5–8 conflict on row 5.
                if (rg + 1 != sortRegions.Count && region.End >= sortRegions[rg + 1].Start)
                {
                    return new ErrorMessage(ErrorCodes.ConflictedSortRegions,
                        new List<KeyValuePair>
                        {
                            new KeyValuePair {Key = Constants.CurrentTableRegion, Value = region.RegionDisplayName?? string.Empty},
                            new KeyValuePair {Key = Constants.TableRegion, Value = sortRegions[rg + 1].RegionDisplayName?? string.Empty}
                        });
                }
            }
            return null;
        }

        /// <summary>
        /// For checking circular reference.
        /// </summary>
        private GraphNode<ReportTemplateLinkModel> VerifyNode(LinkSource source,
            Domino.ViewModels.Graph<ReportTemplateLinkModel> graph, GraphNode<ReportTemplateLinkModel> node)
        {
            var childNode = graph.GraphNodes.FirstOrDefault(r => r.Key == source.Tag);
            var data = new ReportTemplateLinkModel
            {
                TableTemplateId = source.ReportTemplateId,
                CellAddress = source.CellAddress,
                CellValueType = source.CellValueType,
                Cells = source.Cells
            };
            if (childNode == null)
            {
                childNode = new GraphNode<ReportTemplateLinkModel>(source.Tag, data);
                graph.AddNode(childNode);
            }
            else if (childNode.GetData() == null)
            {
                childNode.UpdateData(data);
            }
            if (graph.HasReversePath(childNode, node))
            {
                return null;
            }
            graph.AddDirectedEdge(childNode, node);
            return childNode;

        }

        /// <summary>
        /// Null entries are removed from the template's own CellBinds list, so the caller's object
        /// is changed even when no error is returned.
        /// </summary>
        private ErrorMessage CheckTextualCellInLinkedCell(TableTemplateData reportTemplate)
        {
            if (reportTemplate.CellBinds == null || !reportTemplate.CellBinds.Any())
            {
                return null;
            }
            reportTemplate.CellBinds.RemoveAll(r => r == null);
            // Union yields each bound address once, whether it appears as the first or the second
            // cell of a bind.
            var linkedCellAddresses = reportTemplate.CellBinds.Select(r => r.FirstCell)
                .Union(reportTemplate.CellBinds.Select(r => r.SecondCell)).ToList();
            var textualCells = reportTemplate.ReportRows.SelectMany(r => r.RowCells)
                .Where(r => r.GetValueType() == CellValueType.Text && linkedCellAddresses.Contains(r.Address)).Select(r => r.Address).ToList();
            if (!textualCells.Any())
            {
                return null;
            }
            return new ErrorMessage
            {
                Code = ErrorCodes.UnableToCompareTextualCells,
                KeyValues = { new KeyValuePair {Key = Constants.ReportCells, Value = string.Join(", ", textualCells.Distinct())} }
            };
        }

        /// <summary>
        /// The base period is checked first, and its errors are returned without looking at
        /// comparative periods. After that, checking stops at the first comparative period that
        /// yields errors.
        /// </summary>
        private List<ErrorMessage> CheckNotExistedNodesInPeriods(TableTemplateData reportTemplate, int nodePeriodId,
            List<ComparativePeriod> comparativePeriods)
        {
            List<ErrorMessage> errors = new List<ErrorMessage>();
            var reportCells = reportTemplate.ReportRows.SelectMany(r => r.RowCells)
                .Where(r => !string.IsNullOrWhiteSpace(r.Tag) && r.GetValueType() == CellValueType.Text).ToList();
            if (!reportCells.Any())
            {
                return errors;
            }
            // Cells referring to the base period are checked with nodePeriodId as both the period
            // and the node period.
            var basePeriodTextualCells = reportCells.Where(r => r.Tag.Contains(Constants.Period)).ToList();
            if (basePeriodTextualCells.Any())
            {
                errors = CheckNotExistedNodesInPeriod(basePeriodTextualCells, nodePeriodId, nodePeriodId);
                if (errors.Any())
                {
                    return errors;
                }
            }
            if (!comparativePeriods.Any()) return errors;

            foreach (var period in comparativePeriods)
            {
                // A comparative period is recognised by the text p{Id}; in the tag. For example,
                // period 7 matches tags containing "p7;".
                var comparativePeriodTextualCells = reportCells.Where(r => r.Tag.Contains(string.Format("p{0};", period.Id))).ToList();
                if (comparativePeriodTextualCells.Any())
                {
                    errors = CheckNotExistedNodesInPeriod(comparativePeriodTextualCells, period.Id, nodePeriodId);
                    if (errors.Any())
                    {
                        break;
                    }
                }

            }
            return errors;
        }
        /// <summary>
        /// Gathers every node name from the given cells' tags, duplicates included. It asks
        /// treeService which of them are absent in the period, and builds one error per missing
        /// node for at most the first 10.
        /// </summary>
        private List<ErrorMessage> CheckNotExistedNodesInPeriod(List<TableTemplateCell> tableTemplateCells, int periodId,
            int nodePeriodId)
        {
            List<ErrorMessage> errors = new List<ErrorMessage>();
            var nodesNames = new List<string>();
            tableTemplateCells.ForEach(r =>
            {
                var linkedTags = GetLinkMetadatas(r.Tag);
                nodesNames.AddRange(linkedTags);
            });
            var nodes = treeService.GetNotExistedNodesInPeriod(periodId, nodePeriodId, nodesNames);
            if (nodes.Any())
            {
                var top10Nodes = nodes.Take(10);
                foreach (var item in top10Nodes)
                {
                    // The cell reported is the first one whose tag contains the returned node's
                    // Value, paired with the node's Text for display.
                    var cell = tableTemplateCells.FirstOrDefault(r => r.Tag.Contains(item.Value));
                    var error = new ErrorMessage { Code = ErrorCodes.UnavailableNodeInPeriod };
                    error.KeyValues.Add(new KeyValuePair { Key = Constants.CellAddress, Value = cell.Address });
                    error.KeyValues.Add(new KeyValuePair { Key = Constants.Node, Value = item.Text });
                    errors.Add(error);
                }

            }
            return errors;
        }
        /// <summary>
        /// نام گره هایی که در برچسب سلول آمده اند ([node:'name'])
        /// </summary>
        private static List<string> GetLinkMetadatas(string tag)
        {
            var names = new List<string>();
            // Searches are ordinal. Each name runs from just after a prefix to the next closing
            // marker, and the following search resumes at that marker.
            var start = tag.IndexOf(Constants.ReportKeys.TreeNodePrefix, StringComparison.Ordinal);
            while (start >= 0)
            {
                start += Constants.ReportKeys.TreeNodePrefix.Length;
                var end = tag.IndexOf(Constants.ReportKeys.CloseSignedTag, start, StringComparison.Ordinal);
                // A prefix with no closing marker after it ends the scan, so that trailing
                // fragment is not returned.
                if (end < 0) break;
                names.Add(tag.Substring(start, end - start));
                start = tag.IndexOf(Constants.ReportKeys.TreeNodePrefix, end, StringComparison.Ordinal);
            }
            return names;
        }

        /// <summary>
        /// Returns null when there are no node parameters or all of them are HasMapping trees.
        /// Otherwise it reports the first node-linked cell whose tag contains the name of the first
        /// NotTreeHasMapping node.
        /// </summary>
        private ErrorMessage ClearUnlinkedCells(TableTemplateData reportTemplate, List<NodeViewModel> nodeParameters)
        {
            if (!nodeParameters.Any())
            {
                return null;
            }
            var treeHasMapping = nodeParameters.Select(r => r.TreeType).Distinct().ToList();
            // A single distinct tree type that is HasMapping is the only mix accepted; any other
            // combination falls through to the error.
            if (treeHasMapping.Count == 1)
            {
                if (treeHasMapping.Any(r => r == TreeType.HasMapping))
                {
                    return null;
                }
            }
            var notTreeHasMapping = nodeParameters.FirstOrDefault(r => r.TreeType == TreeType.NotTreeHasMapping);
            var mappedCells = reportTemplate.ReportRows.SelectMany(r => r.RowCells).ToList().Where(r => !string.IsNullOrWhiteSpace(r.Tag)).Where(r => r.Tag.Contains(Constants.Nodes)).FirstOrDefault(r => r.Tag.Contains(notTreeHasMapping.Name));
            return new ErrorMessage
            {
                Code = ErrorCodes.NodesInReportContentMustBeMappingNodes,
                KeyValues = { new KeyValuePair { Key = Constants.CellAddress, Value = mappedCells.Address } }
            };


        }

        /// <summary>
        /// Returns an error when the node parameters span more than one tree. It names one tagged
        /// cell from the first tree and one from another, joined by " &amp; ".
        /// </summary>
        private ErrorMessage CheckTreesInReportContent(TableTemplateData reportTemplate, List<NodeViewModel> nodeParameters)
        {
            if (!nodeParameters.Any())
            {
                return null;
            }
            // A node's tree is its RootId, or its own Id when RootId is null. For example, nodes
            // {Id 5, no root}, {RootId 5} and {RootId 9} give trees 5 and 9, so the check fails.
            var trees = nodeParameters.Select(r => r.RootId.GetValueOrDefault(r.Id)).Distinct().ToList();
            if (trees.Count == 1)
            {
                return null;
            }

            // One representative node is taken from the first tree and one from any other tree to
            // locate the cells that use them.
            var tree = nodeParameters.FirstOrDefault(r => r.RootId.GetValueOrDefault(r.Id) == trees.First());
            var treeChild = nodeParameters.FirstOrDefault(r => r.RootId.GetValueOrDefault(r.Id) != trees.First());
            var cells = reportTemplate.ReportRows.SelectMany(r => r.RowCells).ToList();
            var mappedCells = cells.Where(r => !string.IsNullOrWhiteSpace(r.Tag)).Where(r => r.Tag.Contains(Constants.Nodes)).ToList();
            // Without node-linked cells there is nothing to point at, so no error is returned even
            // when several trees were found.
            if (!mappedCells.Any())
            {
                return null;
            }
            var treeCell = mappedCells.FirstOrDefault(r => r.Tag.Contains(tree.Name));
            var treeChildCell = mappedCells.FirstOrDefault(r => r.Tag.Contains(treeChild.Name));
            return new ErrorMessage
            {
                Code = ErrorCodes.TreeInReportContentMustBeOne,
                KeyValues ={ new KeyValuePair { Key = Constants.CellAddress, Value = treeCell.Address + " & " + treeChildCell.Address } }
            };

        }
    }
}
