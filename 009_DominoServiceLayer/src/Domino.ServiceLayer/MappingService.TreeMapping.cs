/*
 * Handles account-tree mappings for one period and tree: source nodes are linked to destination
 * nodes through NodeMapping rows and their NodeMappingSource children. Balance-sheet rows get
 * their mapped node data, are searched by node name, summed, sorted and paged. Manual mapping,
 * automatic mapping by matching node codes, and cancelling each read the existing mappings, change
 * them through the unit of work and commit. The full automatic flow runs in order:
 * GetNodeMappingSourceNodes and GetNodeMappingDestinationNodes build the node lists,
 * SetAutoNodeMapping records results on the model, BuildNodeMappingHistory turns those results
 * into history rows, and SetNodeMappingHistories stores them.
 */
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Cache;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels.Utility;
using Domino.Utility;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        public BalanceDataPageModel SetMappingInfoForBalanceSheet(BalanceDataFilterModel model, List<BalanceDataMappingModel> balanceDataList)
        {
            // check if filter contain period, tree, sheet Ids
            if (model.TreeId.HasValue && IsRequiredPropertySelected(model.PeriodId, model.TreeId.Value, model.SheetId))
            {
                // Mapping data is attached only when a tree is given and
                // IsRequiredPropertySelected accepts the period, tree and sheet; otherwise rows
                // pass through unmapped.
                AssignNodeIds(balanceDataList, model.TreeId.Value, model.PeriodId, model.SheetId);
                AttachTreeNodes(balanceDataList, model.PeriodId);

                // Mapping history is applied to the rows only for Excel export.
                if (model.ForExcel)
                    ApplyMappingHistory(balanceDataList, model.TreeId.Value, model.PeriodId, model.SheetId);
            }

            // search in mapped
            balanceDataList = SearchBalanceDataBasedOnMappedNodes(balanceDataList, model.BalanceDataFilterType, model.IsPatternSearch ? string.Empty : model.SimpleSearchKey);

            // Totals are taken after the search but before sorting and paging, so they cover every
            // matching row, not just the current page.
            var result = new BalanceDataPageModel
            {
                Total = balanceDataList.Count,
                TotalCreditor = balanceDataList.Sum(p => p.BaseCreditor).DecimalToShowFormat(2, true),
                TotalDebtor = balanceDataList.Sum(p => p.BaseDebtor).DecimalToShowFormat(2, true),
            };

            if (model.SortingWithDelay)
                balanceDataList = balanceDataList.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();

            // Excel export always gets the full list; only the screen view is paged.
            if (!model.ForExcel && model.PagingWithDelay)
                balanceDataList = balanceDataList.Paging(model.PageNumber, model.PageSize).ToList();

            result.List = balanceDataList;

            return result;
        }

        /// <summary>
        /// Returns the list unchanged for a blank key or for any filter type other than
        /// SourceNodeMappedBalanceData; otherwise it keeps only rows with a non-null NodeName
        /// containing the key, using a case-sensitive ordinal match.
        /// </summary>
        public List<BalanceDataMappingModel> SearchBalanceDataBasedOnMappedNodes(List<BalanceDataMappingModel> balanceDataList, BalanceDataFilterType filterType, string searchKey)
        {
            if (string.IsNullOrWhiteSpace(searchKey))
                return balanceDataList;

            switch (filterType)
            {
                case BalanceDataFilterType.SourceNodeMappedBalanceData:
                    return balanceDataList.Where(param => param.NodeName != null && param.NodeName.Contains(searchKey)).ToList();
                default:
                    return balanceDataList;
            }
        }

        /// <summary>
        /// Maps the selected nodes in model.IdList to model.NodeId, either under an existing
        /// mapping for that destination or under a new one, then commits.
        /// </summary>
        public void SetTreeMapping(MappingDataAddModel model)
        {
            var nodeMappings = GetNodeMappings(model.PeriodId, model.TreeId, null);

            // Holds every source already mapped to any destination in this period and tree; these
            // are dropped below, so a node is never added a second time.
            var sourceNodeIds = nodeMappings.SelectMany(param => param.NodeMappingSources).Select(param => param.SourceNodeId).ToList();

            var sourceNodes = treeService.GetNodesByIdList(model.IdList, model.PeriodId, false, false);

            // Each selected consolidate node brings in its whole branch, and duplicates are
            // removed so overlapping branches add each node once.
            foreach (var node in sourceNodes.Where(param => param.NodeType == NodeType.Consolidate).ToList())
            {
                var branch = treeService.GetConsolidateBranch<NodeViewModel>(node.Id, model.PeriodId, false, true, false);

                sourceNodes.AddRange(branch);
                sourceNodes = sourceNodes.DistinctBy(param => param.Id).ToList();
            }

            sourceNodes.RemoveAll(param => sourceNodeIds.Contains(param.Id));

            var destinationNode = nodeMappings.FirstOrDefault(param => param.DestinationNodeId == model.NodeId);
            
            if (destinationNode != null)
                _uow.AddThisRange(sourceNodes.Select(param => new NodeMappingSource
                {
                    SourceNodeId = param.Id,
                    NodeMappingId = destinationNode.Id
                }));
            else
            {
                // No mapping exists yet for this destination, so one is built from the model and
                // its sources are attached as children.
                destinationNode = _mapper.Map<NodeMapping>(model);
                
                destinationNode.NodeMappingSources = sourceNodes.Select(param => new NodeMappingSource
                {
                    SourceNodeId = param.Id
                }).ToList();
                
                nodeMappingSet.Add(destinationNode);
            }
            _uow.Commit();
        }
        
        /// <summary>
        /// When SourceNodeId is 0, every source id of the mapping is returned. Otherwise the result
        /// starts with that id and adds the ids returned by AttachTreeNodes and FillRuleNamesFor,
        /// both run over the mapping's current source nodes.
        /// </summary>
        public List<int> GetSourceNodesToCancelMapping(MappingDataDeleteModel model)
        {
            var resultIdList = FindNodeMapping(model.PeriodId, model.TreeId, model.NodeId).NodeMappingSources.Select(param => param.SourceNodeId).ToList();

            if (model.SourceNodeId == 0)
                return resultIdList;

            var sourceNodes = treeService.GetNodesByIdList(resultIdList, model.PeriodId, false, false);

            var result = new List<int> { model.SourceNodeId };

            result.AddRange(AttachTreeNodes(sourceNodes, model.SourceNodeId));

            result.AddRange(FillRuleNamesFor(sourceNodes, model.SourceNodeId));

            return result;
        }

        /// <summary>
        /// A SourceNodeId of 0 deletes the whole destination mapping. Otherwise only the sources in
        /// model.IdList are removed from it.
        /// </summary>
        public void CancelTreeMapping(MappingDataDeleteModel model)
        {
            var destinationNode = FindNodeMapping(model.PeriodId, model.TreeId, model.NodeId);

            if (model.SourceNodeId == 0)
                nodeMappingSet.Remove(destinationNode);
            else
                RemoveNodeMappingSources(destinationNode, model.IdList);

            _uow.Commit();
        }
        
        /// <summary>
        /// Returns null when at least one node is selected, and an error code when the list is
        /// empty.
        /// </summary>
        public ErrorMessage CheckToPostTreeMapping(MappingDataAddModel model)
        {
            if(!CollectionHelpers.HasItems(model.IdList))
                return new ErrorMessage
                {                
                    Code = ErrorCodes.NoNodeIsSelectedToMap,
                };
            return null;
        }

        /// <summary>
        /// Returns the selected nodes plus the non-consolidate descendants of any selected
        /// consolidate nodes. Nodes already used as a source anywhere in this tree and period are
        /// left out, and each returned node has CheckListIsDisabled set.
        /// </summary>
        public List<NodeViewModel> GetNodeMappingSourceNodes(MappingDataAddModel model)
        {
            var nodeMappings = GetNodeMappings(model.PeriodId, model.TreeId, (List<int>) null);

            var destinationNodeIds = nodeMappings.SelectMany(param => param.NodeMappingSources).Select(param => param.SourceNodeId).ToList();

            var result = treeService.GetNodesByIdList(model.IdList, model.PeriodId, false, false);

            var currentLeaveIds = result.Where(param => param.NodeType == NodeType.Consolidate).Select(param => param.Id).ToList();

            if (currentLeaveIds.Any())
            {
                var currentLeaves = treeService.GetNodesDescendents(currentLeaveIds, model.PeriodId, false, false);

                result.AddRange(currentLeaves.Where(param => param.NodeType != NodeType.Consolidate));
            }
            
            result.RemoveAll(param => destinationNodeIds.Contains(param.Id));

            result.ForEach(param => param.CheckListIsDisabled = true);

            return result;
        }

        /// <summary>
        /// Destination nodes are looked up in the group period that the source period points to.
        /// Consolidate selections are widened with their non-consolidate descendants.
        /// </summary>
        public List<NodeViewModel> GetNodeMappingDestinationNodes(MappingDataAddModel model, List<NodeViewModel> sourceLeaves)
        {
            var period = periodSet.FirstOrDefault(param => param.Id == model.PeriodId);

            var destinationPeriod = periodSet.FirstOrDefault(param => param.Id == period.GroupPeriod);

            var destinationNodes = treeService.GetNodesByIdList(model.IdList, destinationPeriod.Id, false, false);
            
            var destinationLeaveIds = destinationNodes.Where(param => param.NodeType == NodeType.Consolidate).Select(param => param.Id).ToList();
            
            if (destinationLeaveIds.Any())
            {
                var destinationLeaves = treeService.GetNodesDescendents(destinationLeaveIds, destinationPeriod.Id, false, false);
                destinationNodes.AddRange(destinationLeaves.Where(param => param.NodeType != NodeType.Consolidate));
            }

            return destinationNodes;
        }
        
        /// <summary>
        /// Fills model.SuccessfulMappedNodeList and model.FailedMappedNodeList, removes matched
        /// entries from the caller's sourceNodes and destinationNodes lists, and saves the new
        /// mappings. It returns an error carrying the failure count, or null when nothing failed.
        /// </summary>
        public ErrorMessage SetAutoNodeMapping(List<NodeViewModel> sourceNodes, List<NodeViewModel> destinationNodes, MappingDataAddModel model)
        {
            model.SuccessfulMappedNodeList = new Dictionary<int, List<int>>();
            model.FailedMappedNodeList = new Dictionary<NodeMappingErrorType, List<int>>
            {
                // doesn't match
                { NodeMappingErrorType.Error_MisMatch, new List<int>() },
                { NodeMappingErrorType.Error_ConsolidateParent, new List<int>() },
            };

            var mismatchCount = 0;

            var nodeMappings = GetNodeMappings(model.PeriodId, model.TreeId, (List<int>)null);

            var newNodeMappings = new List<NodeMapping>();

            var newNodeMappingSources = new List<NodeMappingSource>();

            var destinationSelectedLeaveNodes = destinationNodes.Where(param => param.NodeType != NodeType.Consolidate).ToList();

            foreach (var leaveNode in destinationSelectedLeaveNodes)
            {
                // Source and destination nodes are paired by equal Code; the first source with
                // that code wins.
                var sourceNode = sourceNodes.FirstOrDefault(param => param.Code == leaveNode.Code);

                if (sourceNode != null)
                {
                    var sourceNodeIds = new List<int> { sourceNode.Id };
                    // A consolidate source maps with all its descendants. For example, source 10
                    // with descendants 11 and 12 becomes [10, 11, 12] for the destination leaf.
                    if (sourceNode.NodeType == NodeType.Consolidate)
                        sourceNodeIds.AddRange(sourceNode.Descendants());

                    var nodeMapping = nodeMappings.FirstOrDefault(param => param.DestinationNodeId == leaveNode.Id);

                    if (nodeMapping != null)
                    {
                        newNodeMappingSources.AddRange(sourceNodeIds.Select(id => new NodeMappingSource
                        {
                            SourceNodeId = id,
                            NodeMappingId = nodeMapping.Id
                        }));
                    }
                    else
                    {
                        nodeMapping = _mapper.Map<NodeMapping>(model);
                        nodeMapping.DestinationNodeId = leaveNode.Id;
                        nodeMapping.NodeMappingSources = sourceNodeIds.Select(id => new NodeMappingSource
                        {
                            SourceNodeId = id
                        }).ToList();
                        newNodeMappings.Add(nodeMapping);
                    }

                    model.SuccessfulMappedNodeList.Add(leaveNode.Id, sourceNodeIds);
                    // Mapped sources are removed so a later leaf cannot take them again and the
                    // failure pass below cannot report them.
                    sourceNodes.RemoveAll(param => sourceNodeIds.Contains(param.Id));
                }
            }

            var destinationLeaveIds = destinationSelectedLeaveNodes.Select(param => param.Id).ToList();

            // After the leaves are removed, only consolidate destination nodes are left for the
            // code check below.
            destinationNodes.RemoveAll(param => destinationLeaveIds.Contains(param.Id));

            // Only unmatched consolidate sources are checked; unmatched non-consolidate sources
            // are not counted as failures.
            var balanceParents = sourceNodes.Where(param => param.NodeType == NodeType.Consolidate).ToList();

            if (balanceParents.Any())
            {
                foreach (var balanceParent in balanceParents)
                {
                    // No code match counts as a mismatch. Because only consolidate destinations
                    // remain, any match falls into the consolidate-parent error. For example, two
                    // unmatched parents give a count of 2.
                    var destinationNode = destinationNodes.FirstOrDefault(param => param.Code == balanceParent.Code);
                    if (destinationNode == null)
                    {
                        model.FailedMappedNodeList.FirstOrDefault(param => param.Key == NodeMappingErrorType.Error_MisMatch).Value.Add(balanceParent.Id);
                        mismatchCount++;
                    }
                    else if (destinationNode.NodeType == NodeType.Consolidate)
                    {
                        model.FailedMappedNodeList.FirstOrDefault(param => param.Key == NodeMappingErrorType.Error_ConsolidateParent).Value.Add(balanceParent.Id);
                        mismatchCount++;
                    }
                }
            }

            if (newNodeMappings.Any())
            {
                // Only newly created mappings get a created date; sources added to existing
                // mappings are saved as they are.
                ViewModelsExtension.SetCreatedDate(newNodeMappings);
                _uow.AddThisRange(newNodeMappings);
            }

            if (newNodeMappingSources.Any())
                _uow.AddThisRange(newNodeMappingSources);
            
            // New mappings and sources are saved together in one bulk commit, even when some nodes
            // failed.
            _uow.BulkCommit(0);

            if (mismatchCount > 0)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.MismatchFoundInAutoNodeMapping,
                    KeyValues = { new KeyValuePair { Key = "Count", Value = string.Format("N{0}", mismatchCount) } }
                };
            }

            return null;
        }

        /// <summary>
        /// A NodeId of 0 means full mapping. This path reads the success and failure dictionaries
        /// filled by SetAutoNodeMapping, so it must run after it. Any other NodeId builds histories
        /// for that one node and model.IdList.
        /// </summary>
        public List<NodeMappingHistory> BuildNodeMappingHistory(MappingDataAddModel model)
        {
            var histories = new List<NodeMappingHistory>();

            var mappingApproach = (model.NodeId == 0) ? MappingApproach.FullMapping : MappingApproach.ConditionalAutoMapping;

            // Every history row built below starts from this single history created for the
            // period, tree and approach.
            var history = CreateMappingHistory(model.PeriodId, model.TreeId, mappingApproach);

            switch (mappingApproach)
            {
                case MappingApproach.ConditionalAutoMapping:
                    histories = CreateHistoriesForNodes(history, model.NodeId, model.IdList);
                    break;
                case MappingApproach.FullMapping:
                    // Each successful destination gets histories for its mapped source ids; each
                    // failure type gets error histories for its node ids.
                    if (model.SuccessfulMappedNodeList != null && model.SuccessfulMappedNodeList.Any())
                    {
                        foreach (var mappedNodeNewItem in model.SuccessfulMappedNodeList)
                        {
                            histories.AddRange(CreateHistoriesForNodes(history, mappedNodeNewItem.Key, mappedNodeNewItem.Value));
                        }
                    }

                    if (model.FailedMappedNodeList != null && model.FailedMappedNodeList.Any())
                    {
                        foreach (var failedMappedNodeListItem in model.FailedMappedNodeList)
                        {
                            histories.AddRange(CreateErrorHistories(history, failedMappedNodeListItem.Key, failedMappedNodeListItem.Value));
                        }
                    }
                    break;
            }

            return histories;
        }

        /// <summary>
        /// Does nothing for an empty list. The period and tree are taken from the first history, so
        /// all histories are expected to share them.
        /// </summary>
        public void SetNodeMappingHistories(List<NodeMappingHistory> histories)
        {
            if (!CollectionHelpers.HasItems(histories))
                return;

            var periodId = histories.First().PeriodId;
            var treeId = histories.First().TreeId;
            var ids = histories.Select(param => param.Id).ToList();

            var deleteModel = new MappingDataDeleteModel
            {
                PeriodId = periodId,
                TreeId = treeId,
                IdList = ids
            };

            // Existing rows matching these ids are deleted before the new list is inserted.
            DeleteNodeMappingHistories(deleteModel);

            _uow.InsertRange(histories);
        }
    }
}
