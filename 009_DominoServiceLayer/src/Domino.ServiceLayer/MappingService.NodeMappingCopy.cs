/*
 * Maintains node mappings within the partial MappingService. It deletes mapping history rows and
 * exports a history report to Excel. It marks tree nodes with their mapping state for the
 * requested side and lists the source nodes mapped under a destination. It copies a period's
 * mappings through a stored procedure and extends parent mappings to newly added child nodes.
 * Reads go through the shared sets and treeService, and writes go through _uow; the auto-mapping
 * path marks each changed mapping and then makes one bulk commit.
 */
#region Using

using Domino.DataLayer.Constants;

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.ActionLogger;
using Domino.Utility;
using Domino.ViewModels;

#endregion

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        public void DeleteNodeMappingHistories(MappingDataDeleteModel model)
        {
            // Deletes by query only the history rows of the given period and tree whose source
            // node is in IdList, so an empty IdList matches no row.
            _uow.DeleteFromQuery<NodeMappingHistory>(history => history.PeriodId == model.PeriodId && history.TreeId == model.TreeId && model.IdList.Contains(history.SourceNodeId));
        }

        public ReturnModel<string> GetNodeMappingReport(int periodId, int treeId, int companyId, CompanyType companyType)
        {
            SearchTreeViewModel node = new SearchTreeViewModel
            {
                Id = treeId,
                CompanyType = companyType,
                CompanyId = companyId,
                PeriodId = periodId,
                BranchSelectable = false,
                ToDisplay = true,
                WithFullConsolidation = true
            };

            // Histories are loaded before the tree check, so a tree without nodes still exports an
            // empty list with a blank tree name and period title.
            var mapABs = GetHistoriesByPeriodAndTree(periodId, treeId);

            var treeNodes = treeService.GeTFlatTreeNodes(node);
            var historyMappedNodes = new List<NodeMappingHistoryModel>();
            string activePeriod = string.Empty, treeName = string.Empty;
            if (treeNodes.IsAny())
            {
                // When the tree has nodes, the period must exist and have a GroupPeriod value,
                // because both are dereferenced below.
                var period = periodSet.FirstOrDefault(p => p.Id == periodId);
                activePeriod = period?.Title;
                historyMappedNodes = BuildHistoryModels(mapABs, periodId, period.GroupPeriod.Value, treeNodes);
                treeName = treeService.GetTree<TreeViewModel>(treeId, periodId).Name;
            }

            return ExportHistoryToExcel(historyMappedNodes, treeName, activePeriod);
        }

        public List<MappingTreeViewModel> DecorateConsolidationNodes(List<MappingTreeViewModel> nodes, SearchTreeViewModel model)
        {
            if (!nodes.IsAny())
            {
                return nodes;
            }

            // All nodes are taken to share the first node's RootId, and 0 is used only when the
            // first element is null.
            var rootId = nodes.FirstOrDefault()?.RootId ?? 0;
            switch (model.MappingSide)
            {
                case MappingSide.Destination:
                    {
                        // Only enabled nodes are passed as the filter, so mappings of disabled
                        // nodes are not looked up.
                        var existedNodes = nodes.Where(node => node.Disabled == false).Select(node => node.Id).ToList();
                        var nodeMappings = GetMappings(rootId, model.SheetId, model.PeriodId, existedNodes);
                        FindUnmappedBranchIds(nodes, nodeMappings, model.SheetId);
                    }
                    break;
                case MappingSide.Source:
                    {
                        var existedNodes = nodes.Where(node => node.Disabled == false).Select(node => node.Id).ToList();
                        var nodeMappings = GetNodeMappings(model.PeriodId, rootId, existedNodes);
                        // The source side flattens every mapping's sources into plain source node
                        // ids and passes the period id, where the destination side passes the
                        // sheet id.
                        FindUnmappedBranchIds(nodes, nodeMappings.SelectMany(mapping => mapping.NodeMappingSources).Select(source => source.SourceNodeId).ToList(), model.PeriodId);

                    }
                    break;
                case MappingSide.Both:
                    {
                        // A null node filter loads every mapping of the root for the period, and
                        // ShowMapped decides which nodes are selected.
                        var nodeMappings = GetNodeMappings(model.PeriodId, rootId, null);
                        ApplyMappingSelection(nodes, nodeMappings, model.PeriodId, rootId, model.ShowMapped);

                    }
                    break;
            }
            // Every side, and any unmatched side, ends by attaching the nodes to the tree
            // model.Id.
            return AttachTreeNodes(nodes, model.Id);
        }

        public List<int> GetMappedNodesUnderDestinationNode(int periodId, int treeId, int companyId, int destinationNode, List<int> leavesUnderNode = null)
        {
            // With no leaf list, only destinationNode is matched; otherwise destinationNode is
            // ignored and every listed leaf counts as a destination, and a source mapped under
            // several of them appears once per mapping.
            if (leavesUnderNode == null || !leavesUnderNode.IsAny())
            {
                return nodeMappingSet.Include(mapping => mapping.NodeMappingSources).Where(mapping => mapping.PeriodId == periodId && mapping.TreeId == treeId && mapping.DestinationNodeId == destinationNode).SelectMany(mapping => mapping.NodeMappingSources).Select(source => source.SourceNodeId).ToList();
            }

            return nodeMappingSet.Include(mapping => mapping.NodeMappingSources).Where(mapping => mapping.PeriodId == periodId && mapping.TreeId == treeId && leavesUnderNode.Contains(mapping.DestinationNodeId)).SelectMany(mapping => mapping.NodeMappingSources).Select(source => source.SourceNodeId).ToList();
        }

        public void CopyPeriodNodeMappings(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedNodes)
        {
            _uow.CallProcedure(SqlStoreProcedures.SpCopyPeriodNodeMappings, new SpPeriodCopyUserIdExcludeNodeIdInput(sourcePeriodId, destinationPeriodId, userId, excludedNodes));
        }

        /// <summary>
        /// Returns null when no new node has a parent, when the tree has no mappings for the
        /// period, or when no mapping has one of those parents as a source.
        /// </summary>
        public MappingDataAddModel AutoSetNodeMappingBasedOnParentMapping(int treeId, int periodId, List<int> newNodes)
        {
            var nodes = treeService.GetNodesByIdList(newNodes, periodId);
            var parents = nodes.Where(node => node.ParentId != null).Select(node => node.ParentId.Value).Distinct().ToList();
            if (!parents.IsAny())
            {
                return null;
            }

            var parentMappings = GetNodeMappings(periodId, treeId, null);
            if (!parentMappings.IsAny())
            {
                return null;
            }

            var destinationNodes = parentMappings.Where(mapping => mapping.NodeMappingSources.Any(source => parents.Contains(source.SourceNodeId))).Select(mapping => mapping.DestinationNodeId).ToList();
            if (!destinationNodes.IsAny())
            {
                return null;
            }

            var model = new MappingDataAddModel
            {
                PeriodId = periodId,
                TreeId = treeId
            };

            foreach (var mapping in parentMappings.Where(parentMapping => destinationNodes.Contains(parentMapping.DestinationNodeId)).ToList())
            {
                // Walks down from the mapped parents through new nodes only; for example, with
                // mapped parent 10, new non-leaf 11 under 10 and new leaf 12 under 11, the first
                // pass adds 11, the second adds 12, and the walk stops because 12 is a leaf,
                // giving [11, 12].
                var failiarSourceNodeIds = mapping.NodeMappingSources.Select(source => source.SourceNodeId).Intersect(parents).ToList();
                var ultimateSourceNodeIds = new List<int>();
                while (failiarSourceNodeIds.IsAny())
                {
                    var failiarNodes = nodes.Where(node => node.ParentId.HasValue && failiarSourceNodeIds.Contains(node.ParentId.Value)).ToList();

                    ultimateSourceNodeIds.AddRange(failiarNodes.Select(node => node.Id));

                    // The next level holds only non-leaf children found in this pass, so the walk
                    // ends when a level has no new non-leaf nodes.
                    failiarSourceNodeIds.Clear();
                    failiarSourceNodeIds = failiarNodes.Where(node => node.IsLeaf == false).Select(node => node.Id).ToList();
                }

                ultimateSourceNodeIds.ForEach(sourceNodeId => NodeMappingAdd(mapping, sourceNodeId));

                // Marking the mapping as changed is what lets the added sources be saved in the
                // single BulkCommit after the loop; nothing is saved per mapping.
                _uow.MarkAsChanged(mapping);
                model.SuccessfulMappedNodeList.Add(mapping.DestinationNodeId, ultimateSourceNodeIds);
            }
            _uow.BulkCommit();

            return model;
        }

        private void NodeMappingAdd(NodeMapping mapping, int sourceNodeId)
        {
            // NodeMappingId is copied from mapping.Id, so the mapping must already have its
            // database id.
            mapping.NodeMappingSources.Add(new NodeMappingSource { NodeMappingId = mapping.Id, SourceNodeId = sourceNodeId });
        }
    }
}
