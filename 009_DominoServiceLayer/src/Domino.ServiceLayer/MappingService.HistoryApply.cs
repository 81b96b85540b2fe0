using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.CommonResource.Enums;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.ViewModels;
using System;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Get list of mapping history for the given balance data ids
        /// </summary>
        private List<MappingHistory> GetMappingHistories(int masterMappingId, int periodId, int snapshotId, List<int> GUIds)
        {
            // Each id in GUIds yields every history row for it in this period, snapshot and tree.
            // An id listed twice yields its rows twice, and an empty id list yields an empty
            // result.
            return (from map in GUIds
                    join his in mappingHistories
                    on map equals his.BalanceDataId
                    where his.PeriodId == periodId &&
                            his.BalanceSheetId == snapshotId &&
                            his.TreeId == masterMappingId
                    select new { grid = map, his }).Select(s => s.his).ToList();
        }

        /// <summary>
        /// Assign node ids to balance data from the existing mappings
        /// </summary>
        private void AssignNodeIds(List<BalanceDataMappingModel> _balanceDataMappingModels, int masterMappingId, int periodId, int snapshotId)
        {
            // Flattens each mapping to its balance data ids, so the loop below can find the node
            // for each balance row.
            var mappings = GetMappings(masterMappingId, snapshotId, periodId, null).Select(s => new { GUIds = s.MappingCodes.Select(c => c.BalanceDataId).ToList(), s.NodeId }).ToList();

            foreach (var item in _balanceDataMappingModels)
            {
                // The first mapping that holds the id wins. No mapping gives 0, which later steps
                // read as still unmapped. Any NodeId set earlier is overwritten.
                item.NodeId = mappings.FirstOrDefault(f => f.GUIds.Contains(item.Id))?.NodeId ?? 0;
            }
        }

        /// <summary>
        /// Fetch nodes for balance data that already has a node
        /// </summary>
        private void AttachTreeNodes(List<BalanceDataMappingModel> _balanceDataMappingModels, int playComponentId)
        {
            // Rows with NodeId 0 have no node to fetch. Distinct keeps one lookup id per node.
            List<int> nodeIds = _balanceDataMappingModels.Where(w => w.NodeId != 0).Select(s => s.NodeId).Distinct().ToList();
            var nodes = treeService.GetNodesByIdList(nodeIds, playComponentId, false, true);
            // A node id that the tree service does not return leaves NodeCode and NodeName null.
            _balanceDataMappingModels.Where(w => w.NodeId != 0).ToList().ForEach(s => { var node = nodes.FirstOrDefault(f => f.Id == s.NodeId); s.NodeCode = node?.Code; s.NodeName = node?.Name; });
        }

        /// <summary>
        /// Resolve nodes by mapping history and mapping rules
        /// </summary>
        private void ApplyMappingHistory(List<BalanceDataMappingModel> _balanceDataMappingModels, int treeId, int periodId, int snapshotId)
        {
            // Only rows still on NodeId 0 are resolved from history, so nodes already set by
            // AssignNodeIds are kept.
            List<int> GUIDs = _balanceDataMappingModels.Where(w => w.NodeId == 0).Select(s => s.Id).ToList();

            var mappingHistories = GetMappingHistories(treeId, periodId, snapshotId, GUIDs);

            if (mappingHistories.HasItems())
            {
                List<int> ruleIds = mappingHistories.Select(s => s.MappingRuleId).Distinct().ToList();

                // Histories whose rule is not in this result drop out of the join below.
                var mappingRules = CheckAccountTypeMismatch(treeId, periodId, ruleIds);

                // Histories from built nodes are tagged RangeofNewDesc and all others ActualDesc.
                // The inner join keeps only histories that have a returned rule.
                var query = mappingHistories.Join(mappingRules, h => h.MappingRuleId, r => r.Id, (h, r) => new { TreeNodeId = h.NodeId, GUId = h.BalanceDataId, MasterRuleTypeId = (int)(h.BuiltNode ? MappingRuleTypeEnum.RangeofNewDesc : MappingRuleTypeEnum.ActualDesc), r.Code, r.Rule }).ToList();

                _balanceDataMappingModels.Where(w => w.NodeId == 0).ToList().ForEach(item =>
                {
                    // Built-node histories never resolve a row. The first other history for the id
                    // wins.
                    var rule = query.FirstOrDefault(s => s.GUId == item.Id && (MappingRuleTypeEnum)s.MasterRuleTypeId != MappingRuleTypeEnum.RangeofNewDesc);

                    // With no match, the approach, rule code, rule and node are all reset, so
                    // values from earlier passes do not survive.
                    item.MappingApproach = rule != null ? MappingApproach.Automatic : (MappingApproach?)null;
                    item.MappingRuleCode = rule?.Code;
                    item.Rule = rule?.Rule;
                    item.NodeId = rule != null ? rule.TreeNodeId : 0;
                }
                );
            }
            else
            {
                // With no history at all, only MappingApproach is cleared, and on every row,
                // including rows that already have a node. Codes, rules and NodeId stay as they
                // were.
                _balanceDataMappingModels.ForEach(target =>
                    target.MappingApproach = null
                );
            }
        }

        /// <summary>
        /// Filter tree and get tree models
        /// </summary>
        private List<MappingTreeViewModel> FilterMappingTree(List<MappingTreeViewModel> mappingTreeView, MappingTreeFilterModel mappingTreeFilterModel)
        {
            // For search key we need entire tree
            // For name search we need entire tree
            // We fetch only name search here as searchKey contains name as well as code
            bool isSearching = !string.IsNullOrWhiteSpace(mappingTreeFilterModel.SearchKey) &&
                (mappingTreeFilterModel.FilterType == MappingTreeFilterType.Searching ||
                mappingTreeFilterModel.FilterType == MappingTreeFilterType.Code);

            // Outside a search the key is blanked on the caller's model. The model stays changed
            // after return, as does ShouldCheckNodeMappings below.
            if (!isSearching)
            {
                mappingTreeFilterModel.SearchKey = string.Empty;
            }

            // Need to filter based on updated nodes and data refresh node counts
            mappingTreeFilterModel.ShouldCheckNodeMappings = true;

            List<MappingTreeViewModel> filteredTreeModels = CollectMatchingNodes(mappingTreeView, mappingTreeFilterModel);

            if (!filteredTreeModels.HasItems())
            {
                // With no matches, a search returns an empty tree and any other filter returns the
                // full tree unchanged.
                return isSearching ? new List<MappingTreeViewModel>() : mappingTreeView;
            }

            MarkCheckedNodes(filteredTreeModels);

            List<int> filteredTreeModelIds = filteredTreeModels.Select(s => s.Id).ToList();

            // Matched nodes are the full-tree instances, so giving them children below changes
            // mappingTreeView itself.
            List<MappingTreeViewModel> matchedTreeModels = mappingTreeView.Where(w => filteredTreeModelIds.Contains(w.Id)).ToList();
            ApplyMatchGroupsToNodes(matchedTreeModels, filteredTreeModels);

            if (!isSearching)
            {
                // Without a search, the full tree is returned with the matched nodes' Children
                // already replaced.
                return mappingTreeView;
            }

            /// When user is searching for a node we need to refresh tree parents to root level
            /// And all child nodes under the searched ndoes
            /// Else, we would show the same old tree

            var filteredTreeModelsToReturn = new List<MappingTreeViewModel>();

            /// Add searched nodes to return list
            /// This will contain matched and expanded node only
            filteredTreeModelsToReturn.AddRange(matchedTreeModels);

            /// Get childs of searched node from all model and add to return list
            /// This will updated nodes as this comes from all model
            filteredTreeModelsToReturn.AddRange(CollectAncestors(mappingTreeView, matchedTreeModels));

            // Matched nodes come first. CollectAncestors skips them, so none of them appears
            // twice.
            return filteredTreeModelsToReturn;
        }

        /// <summary>
        /// Get filtered tree nodes connected with node mappings
        /// </summary>
        private List<MappingTreeViewModel> CollectMatchingNodes(List<MappingTreeViewModel> mappingTreeView, MappingTreeFilterModel mappingTreeFilterModel)
        {
            var filteredTreeView = new List<MappingTreeViewModel>();
            var filteredTreeModel = new List<MappingTreeViewModel>();

            List<NodeMapping> nodeMappings = GetNodeMappings(mappingTreeFilterModel.PeriodId, mappingTreeFilterModel.TreeId, null);

            if (!nodeMappings.HasItems())
            {
                return filteredTreeModel;
            }

            List<MappingTreeViewModel> updatedOrRefreshedTrees = GetTreeMappingInitialData(mappingTreeFilterModel).Where(w => w.IsMapped).ToList();

            if (!updatedOrRefreshedTrees.HasItems())
            {
                return filteredTreeModel;
            }

            var nodeIds = mappingTreeView.Where(w => w.IsMapped).Select(s => s.Id).ToList();

            var mappingForCurrentTreeAndPeriod = nodeMappings.Where(w => nodeIds.Contains(w.DestinationNodeId)).ToList();

            List<int> sourceMappingIds = mappingForCurrentTreeAndPeriod.SelectMany(s => s.NodeMappingSources).Select(s => s.SourceNodeId).ToList();

            filteredTreeModel.AddRange(updatedOrRefreshedTrees.Where(w => sourceMappingIds.Contains(w.Id)));

            filteredTreeView.AddRange(ApplyMatchGroupsToNodes(mappingForCurrentTreeAndPeriod, filteredTreeModel));

            return filteredTreeView;
        }

        /// <summary>
        /// Fetch the tree models connected with updated or mapped tree nodes and place them under their destination node
        /// </summary>
        private List<MappingTreeViewModel> ApplyMatchGroupsToNodes(List<NodeMapping> nodeMappings, List<MappingTreeViewModel> sourceNodes)
        {
            var treeModels = new List<MappingTreeViewModel>();

            foreach (var nodeMapping in nodeMappings)
            {
                // Source nodes named by this mapping. A node named by several mappings is added
                // once per mapping, and its ParentId ends as the last destination.
                List<MappingTreeViewModel> filteredSourceNodes = sourceNodes.Where(w => nodeMapping.NodeMappingSources.Any(a => a.SourceNodeId == w.Id)).ToList();

                if (!filteredSourceNodes.HasItems())
                {
                    continue;
                }

                // Nodes with children are nested before any ParentId is rewritten. Childless nodes
                // are rewritten only afterwards, so NestChildren still finds them under their
                // original parent.
                if (filteredSourceNodes.Any(w => w.Children.HasItems()))
                {
                    foreach (var item in filteredSourceNodes.Where(w => w.Children.HasItems()).ToList())
                    {
                        NestChildren(item, filteredSourceNodes);
                        item.ParentId = nodeMapping.DestinationNodeId;
                        treeModels.Add(item);
                    }
                }
                // Childless nodes are also returned flat under the destination, even when the step
                // above nested them.
                var sourceNodesWithoutChilds = filteredSourceNodes.Where(w => !w.Children.HasItems()).ToList();
                sourceNodesWithoutChilds.ForEach(item => item.ParentId = nodeMapping.DestinationNodeId);
                treeModels.AddRange(sourceNodesWithoutChilds);
            }

            return treeModels;
        }

        /// <summary>
        /// update the tress with node count if child nodes are avilable
        /// </summary>
        private void MarkCheckedNodes(List<MappingTreeViewModel> treeList)
        {
            treeList.ForEach(s => MarkAsData(s));
        }

        /// <summary>
        /// Fetch node mappings based peroid, tree and destination node
        /// </summary>
        private List<NodeMapping> GetNodeMappings(int periodId, int treeId, List<int> destinationNodeId)
        {
            // A null or empty id list means no destination filter: every mapping of the period and
            // tree is returned with its sources loaded.
            if (destinationNodeId != null && destinationNodeId.Any())
            {
                return nodeMappingSet
                    .Include(s => s.NodeMappingSources)
                    .Where(s => s.PeriodId == periodId && s.TreeId == treeId && destinationNodeId.Contains(s.DestinationNodeId))
                    .ToList();
            }

            return nodeMappingSet
                    .Include(s => s.NodeMappingSources)
                    .Where(s => s.PeriodId == periodId && s.TreeId == treeId)
                    .ToList();
        }

        /// <summary>
        /// Fetch single node mapping based peroid, tree and destination node
        /// </summary>
        private NodeMapping FindNodeMapping(int periodId, int treeId, int destinationNodeId)
        {
            // Null when no mapping matches. With several matches, which one is returned is not
            // ordered.
            return nodeMappingSet
                    .Include(s => s.NodeMappingSources)
                    .FirstOrDefault(s => s.PeriodId == periodId && s.TreeId == treeId && s.DestinationNodeId == destinationNodeId);
        }

        /// <summary>
        /// Refresh and update tree nodes
        /// </summary>
        private void SyncMappings(int periodId, int treeId, bool isRefreshAll, List<MappingTreeViewModel> mappingTreeModelCollection, bool isBalanced)
        {
            List<int> nodesToRefresh = CheckAccountTypeMismatch(periodId, treeId, mappingTreeModelCollection);

            List<int> nodes = ApplyMatchGroupsToNodes(mappingTreeModelCollection, nodesToRefresh);

            DisableNodes(mappingTreeModelCollection, nodes);

            // A full refresh marks the refreshed nodes as mapped. Otherwise the selection is
            // applied using isBalanced.
            if (isRefreshAll)
            {
                MarkAsMapped(mappingTreeModelCollection, nodesToRefresh);
            }
            else
            {
                ApplyMappingSelection(mappingTreeModelCollection, nodesToRefresh, periodId, treeId, isBalanced);
            }
        }
    }
}
