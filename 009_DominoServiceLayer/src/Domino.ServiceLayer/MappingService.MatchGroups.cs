/*
 * Turns mapping rules into placements of balance data on tree nodes and records them as mappings.
 * FindMatchedBalanceDatas runs each rule's condition over the balance data and groups the hits by
 * code or code substring. ApplyMatchGroupsToNodes then checks each group against the tree, setting
 * CanSetMapping, NodeId or RuleErrorType on it. FindUnmappedBranchIds asks treeService to create
 * leaves for auto-placed groups that are mappable but still have no node, and SaveMappings reads
 * CanSetMapping and NodeId to add new Mapping and MappingCode entities to the unit of work. The
 * history helpers query mappingHistories filtered by rule ids.
 */
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Constants = Domino.CommonResource.Constants;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Returns the mapping rules whose Id appears in innerPeriodIds and whose PeriodId and
        /// TreeId match the arguments; the list is joined against rule Ids, so a duplicated id
        /// yields the same rule twice.
        /// </summary>
        private List<MappingRule> CheckAccountTypeMismatch(int treeId, int periodId, List<int> innerPeriodIds)
        {
            return mappingRules
                .Join(innerPeriodIds, mappingRule => mappingRule.Id, id => id, (mappingRule, id) => new { mappingRule, id })
                .Where(mappingRuleWithInnerMappingId => mappingRuleWithInnerMappingId.mappingRule.PeriodId == periodId && mappingRuleWithInnerMappingId.mappingRule.TreeId == treeId)
                .Select(mappingRuleWithInnerMappingId => mappingRuleWithInnerMappingId.mappingRule)
                .ToList();
        }

        #region ApplyMapping

        private Tuple<List<RuleMatchGroup>, List<ErrorMessage>> FindMatchedBalanceDatas(List<MappingRule> mappingRules, List<BalanceData> allBalanceDatas)
        {
            List<RuleMatchGroup> matchGroups = new List<RuleMatchGroup>();
            RuleMatchGroup matchGroup;

            List<ErrorMessage> ruleErrorMessages = new List<ErrorMessage>();

            // Balance data already claimed by an earlier rule; each item can land in at most one
            // rule's group, and the earlier rule in input order wins, not the one with the better
            // Priority.
            List<BalanceData> seenBalanceDatas = new List<BalanceData>();
            foreach (MappingRule mappingRule in mappingRules)
            {
                bool flag = false;
                // The normalized text is written back onto the rule object itself before it is
                // translated.
                mappingRule.Rule = mappingRule.Rule.NormalizeConditionPhrases();
                // The translator turns the rule text into a predicate that is run in memory over
                // every balance item.
                var balanceDatas = allBalanceDatas.Where(ruleTranslator.TurnRuleToWhereClause(mappingRule.Rule)).ToList();
                balanceDatas = balanceDatas.Except(seenBalanceDatas).ToList();
                // A rule that matches nothing new, either because nothing matches or because
                // earlier rules claimed everything, yields an error carrying the rule's code and
                // produces no match group.
                if (balanceDatas.IsNullOrEmpty())
                {
                    var ruleErrorMessage = new ErrorMessage
                    {
                        Code = Constants.ErrorCodes.NoMatchedBalanceDataForRule
                    };
                    ruleErrorMessage.KeyValues.Add(new KeyValuePair { Key = "کد", Value = $@"{ mappingRule.Code }" });
                    ruleErrorMessages.Add(ruleErrorMessage);
                    continue;
                }

                // Items are claimed here, before the substring check below, so a rule later
                // dropped for a substring error still keeps them away from the rules after it.
                seenBalanceDatas.AddRange(balanceDatas);

                // DestinationNodeId 0 marks auto placement; ApplyMatchGroupsToNodes and
                // FindUnmappedBranchIds branch on that value.
                matchGroup = new RuleMatchGroup()
                {
                    Id = mappingRule.Id,
                    Priority = mappingRule.Priority,
                    DestinationNodeId = mappingRule.AutoPlacement ? 0 : mappingRule.NodeId
                };
                // A positive SubLength means items are grouped by a slice of their code instead of
                // the whole code.
                bool hasSub = mappingRule.SubLength > 0;
                foreach (BalanceData balanceData in balanceDatas)
                {
                    string subCode;
                    if (hasSub)
                    {
                        // SubStart is 1-based, so the slice ends at SubStart - 1 + SubLength. With
                        // SubStart 3 and SubLength 4, code "1234567" gives 6 <= 7 and slice
                        // "3456", while "12345" gives 6 > 5 and fails.
                        if (mappingRule.SubStart - 1 + mappingRule.SubLength > balanceData.Code.Length)
                        {
                            var ruleErrorMessage = new ErrorMessage
                            {
                                Code = Constants.ErrorCodes.MismatchSubstring
                            };
                            ruleErrorMessage.KeyValues.Add(new KeyValuePair { Key = "کد", Value = $@"{ balanceData.Code }" });
                            ruleErrorMessages.Add(ruleErrorMessage);
                            // One short code stops the loop and, through flag, discards the whole
                            // rule's group, not just that item.
                            flag = true;
                            break;

                        }
                        subCode = balanceData.Code.Substring(mappingRule.SubStart - 1, mappingRule.SubLength);  // SubStart is 1-based index
                    }
                    else
                    {
                        subCode = balanceData.Code;
                    }
                    // Items sharing a subCode share one data group; e.g. with SubStart 1 and
                    // SubLength 2, codes "1101" and "1102" both fall into group "11".
                    var dataGroup = matchGroup.DataGroups.FirstOrDefault(x => x.GroupCode == subCode);
                    if (dataGroup == null)
                    {
                        dataGroup = new RuleBalanceDataGroup() { GroupCode = subCode };
                        dataGroup.BalanceDataList.Add(_mapper.Map<RuleFilteredBalanceData>(balanceData));
                        matchGroup.DataGroups.Add(dataGroup);
                    }
                    else
                    {
                        dataGroup.BalanceDataList.Add(_mapper.Map<RuleFilteredBalanceData>(balanceData));
                    }
                }

                if (!flag)
                {
                    matchGroup.DataGroups.ForEach(dataGroup => dataGroup.BalanceDataList.Count.ToString());
                    matchGroups.Add(matchGroup);
                }

            }
            // OrderBy is stable, so rules with equal Priority keep their input order.
            matchGroups = matchGroups.OrderBy(group => group.Priority).ToList();

            return new Tuple<List<RuleMatchGroup>, List<ErrorMessage>>(matchGroups, ruleErrorMessages);
        }

        /// <summary>
        /// Resolves a target node for every data group, splitting on whether the rule auto-places
        /// or names a destination node.
        /// </summary>
        private void ApplyMatchGroupsToNodes(List<NodeViewModel> treeAsNodeViewModels, List<RuleMatchGroup> ruleMatchGroups)
        {
            foreach (RuleMatchGroup matchGroup in ruleMatchGroups)
            {
                if (matchGroup.DestinationNodeId == 0)
                {
                    ApplyGroupsToSingleNode(treeAsNodeViewModels, matchGroup);
                }
                else
                {
                    ApplyGroupsToDescendantNodes(treeAsNodeViewModels, matchGroup);
                }
            }
        }

        /// <summary>
        /// Validates data placement with being sure that they would be placed to a leaf node.
        /// </summary>
        private static void ApplyGroupsToSingleNode(List<NodeViewModel> treeAsNodeViewModels, RuleMatchGroup matchGroup)
        {
            foreach (RuleBalanceDataGroup dataGroup in matchGroup.DataGroups)
            {
                // Picks the first node, in list order, whose DescendentCodes contains the group
                // code; the result depends on the order of treeAsNodeViewModels.
                NodeViewModel foundNode = treeAsNodeViewModels.FirstOrDefault(nodeViewModel => nodeViewModel.DescendentCodes().Contains(dataGroup.GroupCode));

                // In above linq query there is an implicit validation against having an imcompatible item with rule matching.
                if (foundNode == null)
                {
                    dataGroup.CanSetMapping = false;
                    dataGroup.RuleErrorType = RuleErrorType.PlacementToLeafIsNotPossible;
                    continue;
                }

                // Leaf nodes and branches that already have children are rejected; any other node,
                // including a branch with no children, is accepted below.
                switch (foundNode.NodeType)
                {
                    case NodeType.Leaf:
                        dataGroup.CanSetMapping = false;
                        dataGroup.RuleErrorType = RuleErrorType.CantMatchWithLeafNodes;
                        continue;

                    case NodeType.Branch when foundNode.Children.Any():
                        dataGroup.CanSetMapping = false;
                        dataGroup.RuleErrorType = RuleErrorType.CantMatchWithBranchNodesNotEmpty;
                        continue;
                }

                dataGroup.CanSetMapping = true;
                dataGroup.NodeId = foundNode.Id;
            }
        }

        /// <summary>
        /// Validates data placement with being sure that they would be placed to the node that user has determined as DestinationNode.
        /// </summary>
        private static void ApplyGroupsToDescendantNodes(List<NodeViewModel> treeAsNodeViewModels, RuleMatchGroup matchGroup)
        {
            // The destination is looked up by Id; the branch in ApplyMatchGroupsToNodes sends only
            // non-zero DestinationNodeId values here.
            var destinationNode = treeAsNodeViewModels.FirstOrDefault(nodeViewModel => nodeViewModel.Id == matchGroup.DestinationNodeId);

            // In this branch of if condition, null check is unnecessary since this is a branching mode and user MUST specify the destination node.
            if (destinationNode.NodeType == NodeType.Branch && !destinationNode.Children.Any())
            {
                // Every data group of the rule is rejected with the same error and the per-group
                // checks are skipped.
                matchGroup.DataGroups.ForEach(dataGroup => { dataGroup.CanSetMapping = false; dataGroup.RuleErrorType = RuleErrorType.CantMapDataToExpandedNode; });
                return;
            }

            foreach (RuleBalanceDataGroup dataGroup in matchGroup.DataGroups)
            {
                NodeViewModel foundNode = treeAsNodeViewModels.FirstOrDefault(nodeViewModel => nodeViewModel.DescendentCodes().Contains(dataGroup.GroupCode));

                if (foundNode == null)
                {
                    // A code no node holds yet can only be placed on the destination itself, and
                    // that is refused once its template is Full.
                    if (destinationNode.NodeTemplate == NodeTemplate.Full)
                        // Then there is no room left for a new leaf, but still the MappingRule started this mapping process, so this is a problem.
                        // Otherwise, it's the first mapping for this template, which is OK.
                    {
                        dataGroup.CanSetMapping = false;
                        dataGroup.RuleErrorType = RuleErrorType.NoAvailableRoomToPlaceDataOnTheDestinationNode;
                        continue;
                    }
                    dataGroup.CanSetMapping = true;
                    dataGroup.NodeId = destinationNode.Id;
                    continue;
                }

                // The code is held by some node, but not within the destination's descendants, so
                // it would map outside the chosen subtree.
                if (!destinationNode.DescendentCodes().Contains(dataGroup.GroupCode))
                {
                    // This is a minor case because all GroupCodes are supposed to have at least one ancestor.
                    dataGroup.CanSetMapping = false;
                    dataGroup.RuleErrorType = RuleErrorType.DataIsNotUnderTheDestinationNode;
                    continue;
                }

                // Same node-type rules as in ApplyGroupsToSingleNode, applied after the
                // destination checks.
                switch (foundNode.NodeType)
                {
                    case NodeType.Leaf:
                        dataGroup.CanSetMapping = false;
                        dataGroup.RuleErrorType = RuleErrorType.CantMatchWithLeafNodes;
                        continue;

                    case NodeType.Branch when foundNode.Children.Any():
                        dataGroup.CanSetMapping = false;
                        dataGroup.RuleErrorType = RuleErrorType.CantMatchWithBranchNodesNotEmpty;
                        continue;
                }

                dataGroup.CanSetMapping = true;
                dataGroup.NodeId = foundNode.Id;
            }
        }

        /// <summary>
        /// Gathers data groups from auto-placement rules that passed validation but still carry
        /// NodeId 0 and hands them, each paired with a parent node, to
        /// treeService.CreateLeavesForAutoMapping for the tree.
        /// </summary>
        private void FindUnmappedBranchIds(List<NodeViewModel> treeViewModels, List<RuleMatchGroup> matchedGroups, int treeId)
        {
            List<RuleMatchGroup> autoPlaceOnLeavesGroups =
                matchedGroups.Where(ruleMatchGroup => ruleMatchGroup.DestinationNodeId == 0).ToList();
            // Named-destination rules never take part here, so with none of the auto-placement
            // kind there is nothing to do.
            if (!autoPlaceOnLeavesGroups.Any())
                return;
            List<Tuple<RuleBalanceDataGroup, NodeViewModel>> groupDataToExpandWithParentNodePair =
                new List<Tuple<RuleBalanceDataGroup, NodeViewModel>>();
            foreach (RuleMatchGroup ruleMatchGroup in autoPlaceOnLeavesGroups)
            {
                // The parent is resolved once per rule from its first data group's code and shared
                // by all its groups; each match group from FindMatchedBalanceDatas holds at least
                // one data group, so ElementAt(0) has an element.
                NodeViewModel potentialParentNode = treeViewModels.FirstOrDefault(nodeViewModel =>
                    nodeViewModel.DescendentCodes().Contains(ruleMatchGroup.DataGroups.ElementAt(0).GroupCode));
                foreach (RuleBalanceDataGroup ruleBalanceDataGroup in ruleMatchGroup.DataGroups)
                {
                    if (ruleBalanceDataGroup.CanSetMapping && ruleBalanceDataGroup.NodeId == 0)
                    {
                        groupDataToExpandWithParentNodePair.Add(
                            new Tuple<RuleBalanceDataGroup, NodeViewModel>(ruleBalanceDataGroup,
                                potentialParentNode));
                    }
                }
            }

            // The tree service is only called when at least one group needs a leaf.
            if (groupDataToExpandWithParentNodePair.Any())
                treeService.CreateLeavesForAutoMapping(groupDataToExpandWithParentNodePair, treeId);
        }

        /// <summary>
        /// Adds mapping rows for every group with CanSetMapping set and returns whether anything
        /// was queued; it only adds to _uow and nothing in this method commits.
        /// </summary>
        private bool SaveMappings(List<RuleMatchGroup> ruleMatchGroups, RuleApplyModel ruleApplyModel)
        {
            // Existing mappings for the same tree, balance sheet and period decide whether codes
            // join an old mapping or a new one.
            List<Mapping> oldSavedMappings = GetMappings(ruleApplyModel.TreeId, ruleApplyModel.BalanceSheetId, ruleApplyModel.PeriodId, null);
            bool hasSomethingChanged = false;
            List<Mapping> newMappings = new List<Mapping>();
            List<MappingCode> newMappingCodes = new List<MappingCode>();
            foreach (RuleMatchGroup ruleMatchGroup in ruleMatchGroups)
            {
                foreach (var dataGroup in ruleMatchGroup.DataGroups)
                {
                    if (!dataGroup.CanSetMapping) continue;

                    // It is necessary to seprate two below cases of mapping. Otherwise the next conditionals might find mapping more than once!

                    var mapping = oldSavedMappings.FirstOrDefault(x => x.NodeId == dataGroup.NodeId);
                    // A node that already has a saved mapping gets new MappingCode rows linked by
                    // MappingId; these are not checked against codes already stored on it.
                    if (mapping != null)
                    {
                        newMappingCodes.AddRange(dataGroup.BalanceDataList.Select(balanceDataCode => new MappingCode()
                        {
                            BalanceDataId = balanceDataCode.Id,
                            BalanceDataCode = balanceDataCode.Code,
                            MappingId = mapping.Id
                        }));
                    }
                    else
                    {
                        // Another group or rule in this same call may already have created a
                        // mapping for this node, so codes are merged into it, skipping
                        // BalanceDataIds it already holds.
                        var newMapping = newMappings.FirstOrDefault(x => x.NodeId == dataGroup.NodeId);

                        if (newMapping != null)
                        {
                            foreach (var balanceDataCode in dataGroup.BalanceDataList)
                            {
                                if (newMapping.MappingCodes.All(x => x.BalanceDataId != balanceDataCode.Id))
                                {
                                    newMapping.MappingCodes.Add(new MappingCode()
                                    {
                                        BalanceDataId = balanceDataCode.Id,
                                        BalanceDataCode = balanceDataCode.Code
                                    });
                                }
                            }
                        }
                        else
                        {
                            // First group for a node with no mapping yet: a new Mapping is built
                            // carrying all the group's balance items as codes.
                            Mapping nodeMapping = new Mapping
                            {
                                BalanceSheetId = ruleApplyModel.BalanceSheetId,
                                PeriodId = ruleApplyModel.PeriodId,
                                CreatedByCategoryId = ruleApplyModel.CreatedByCategoryId,
                                CreatedByUserId = ruleApplyModel.CreatedByUserId,
                                TimeCreated = DateTime.Now,
                                TreeId = ruleApplyModel.TreeId,
                                NodeId = dataGroup.NodeId,
                                MappingCodes = dataGroup.BalanceDataList
                                    .Select(balanceDataCode => new MappingCode()
                                    {
                                        BalanceDataId = balanceDataCode.Id,
                                        BalanceDataCode = balanceDataCode.Code
                                    })
                                    .ToList()
                            };
                            newMappings.Add(nodeMapping);
                        }

                    }
                }
            }

            // New mappings get SetCreatedDate and are queued together with their nested
            // MappingCodes; stand-alone codes for old mappings are queued separately below.
            if (newMappings.Any())
            {
                newMappings.SetCreatedDate();
                _uow.AddThisRange(newMappings);
                hasSomethingChanged = true;
            }

            if (newMappingCodes.Any())
            {
                _uow.AddThisRange(newMappingCodes);
                hasSomethingChanged = true;
            }
            return hasSomethingChanged;
        }
        #endregion

        #region Mapping History
        /// <summary>
        /// True when any history row for the period, tree and balance sheet has ErrorType 0 and a
        /// MappingRuleId in the given list.
        /// </summary>
        private bool MappingHistoryExists(int periodId, int treeId, int balanceSheetId, List<int> innerPeriodIds)
        {
            return mappingHistories.Any(history =>
                        history.PeriodId == periodId &&
                        history.TreeId == treeId &&
                        history.BalanceSheetId == balanceSheetId &&
                        history.ErrorType == 0 && innerPeriodIds.Contains(history.MappingRuleId));
        }

        /// <summary>
        /// Returns history rows for the given rule ids, period, tree and balance sheet regardless
        /// of ErrorType; a duplicated id in the list repeats its rows.
        /// </summary>
        private List<MappingHistory> FindMappingHistories(int periodId, int treeId, int balanceSheetId, List<int> innerPeriodIds)
        {
            return innerPeriodIds.Join(mappingHistories, id => id, history =>
                                                    history.MappingRuleId, (id, history) => new { id, history })
                                                    .Where(historyWithId => historyWithId.history.PeriodId == periodId &&
                                                                             historyWithId.history.TreeId == treeId &&
                                                                             historyWithId.history.BalanceSheetId == balanceSheetId)
                                                    .Select(historyWithId => historyWithId.history)
                                                    .ToList();
        }
        #endregion
    }
}
