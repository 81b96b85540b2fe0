/*
 * Rebuilds a tree's consolidated nodes for a period and reports where consolidated companies are
 * used across a group period. ResetConsolidatedNodes picks a path from the period's group period
 * and the request's company type. It gathers DbNode changes from ResetConsolidateByPlan and/or
 * ResetConsolidatedNodesForPeriod and passes them to ExecuteNodeCrud only once no step returned an
 * error. BuildConsolidateNodeUsages turns ConsolidatedChanged tree settings of a group's member
 * periods into flat usage rows, and BuildCompanyUsageReports groups those rows per consolidated
 * company.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.Utility;
using Domino.ViewModels;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Returns null on success or when there is nothing to do, and an ErrorMessage from a
        /// sub-step otherwise; once an error is returned, ExecuteNodeCrud has not run for that
        /// call.
        /// </summary>
        private ErrorMessage ResetConsolidatedNodes(ConsolidationNodeResetModel resetModelComes,
            TreeSetting treeSetting)
        {
            // With no descendant nodes in the tree for this period, nothing is reset.
            var nodes = GetSingleNodeDescendants(resetModelComes.PeriodId, resetModelComes.TreeId);
            if (!CollectionHelpers.HasItems(nodes))
                return null;
            var selectedNodes = GetSingleNodeParents(resetModelComes.PeriodId, resetModelComes.TreeId);
            var consolidatedSettingIds = treeSetting.ConsolidatedSetting;
            // Ordering by ParentId then CompanyType fixes the order in which the plan-based reset
            // sees the companies.
            var consolidateCompanies = companyService.GetByIdList<ConsolidatedCompanyInfo>(consolidatedSettingIds, resetModelComes.ReferencePeriod).OrderBy(c => c.ParentId).ThenBy(c => c.CompanyType).ToList();
            var groupPeriod = periodSet.FirstOrDefault(q => q.Id == resetModelComes.PeriodId)?.GroupPeriod;
            // A period without a group period is reset only from the plan; otherwise the group
            // period's nodes are used as the source.
            if (groupPeriod == null)
            {
                var dbNodes = ResetConsolidateByPlan(resetModelComes, nodes, selectedNodes, consolidatedSettingIds, consolidateCompanies);
                if (dbNodes.Item1 != null) return dbNodes.Item1;
                ExecuteNodeCrud(dbNodes.Item2, resetModelComes.TreeId, resetModelComes.PeriodId);
            }
            else
            {
                // A consolidate company takes every node from the group period, while other
                // companies split their nodes by kind below.
                if (resetModelComes.CompanyType == CompanyType.Consolidate)
                {
                    var dbNodes = ResetConsolidatedNodesForPeriod(resetModelComes, nodes, selectedNodes, consolidatedSettingIds, groupPeriod.Value);
                    // Null means the group period holds no extra consolidate nodes to copy, so the
                    // reset ends without changes.
                    if (dbNodes == null)
                        return null;
                    if (dbNodes.Item1 != null)
                        return dbNodes.Item1;
                    ExecuteNodeCrud(dbNodes.Item2, resetModelComes.TreeId, resetModelComes.PeriodId);
                }
                else
                {
                    // Super nodes are top-level nodes with no consolidated company; nodes with a
                    // RootId but no ConsolidateCompany fall into neither list.
                    var superNodes = nodes.Where(n => n.RootId == null && n.ConsolidateCompany == null).ToList();
                    var consolidateNodes = nodes.Where(n => n.ConsolidateCompany != null).ToList();
                    // Changes from both branches are collected here so that one ExecuteNodeCrud
                    // call applies them together after both have succeeded.
                    var superDbNodes = new List<DbNode>();
                    if (CollectionHelpers.HasItems(superNodes))
                    {
                        var dbNodes = ResetConsolidateByPlan(resetModelComes, superNodes, selectedNodes,
                            consolidatedSettingIds, consolidateCompanies);
                        if (dbNodes.Item1 != null) return dbNodes.Item1;
                        superDbNodes.AddRange(dbNodes.Item2);
                    }

                    if (CollectionHelpers.HasItems(consolidateNodes))
                    {
                        var dbNodes = ResetConsolidatedNodesForPeriod(resetModelComes, consolidateNodes, selectedNodes,
                            consolidatedSettingIds, groupPeriod.Value);
                        if (dbNodes == null)
                            return null;
                        if (dbNodes.Item1 != null) return dbNodes.Item1;
                        superDbNodes.AddRange(dbNodes.Item2);
                    }
                    if (CollectionHelpers.HasItems(superDbNodes))
                    {
                        ExecuteNodeCrud(superDbNodes, resetModelComes.TreeId, resetModelComes.PeriodId);
                    }
                }
            }
           
            return null;
        }

        /// <summary>
        /// Reads the parent nodes of the group period's tree and builds copies for the request's
        /// own period, not for the group period.
        /// </summary>
        private Tuple<ErrorMessage, List<DbNode>> ResetConsolidatedNodesForPeriod(ConsolidationNodeResetModel resetModelComes, List<NodeViewModel> nodes, List<NodeViewModel> selectedNodes, List<int> consolidatedSettingIds, int periodId)
        {
            GetSingleNodeDescendants(periodId, resetModelComes.TreeId);
            var selectedNodeList = GetSingleNodeParents(periodId, resetModelComes.TreeId);
            var selectedNodeIds = selectedNodes.Select(n => n.Id).ToList();
            // Keeps group-period nodes whose ConsolidateCompany is in the tree setting and which
            // are not already among the current period's selected nodes.
            var selectedNodesWithConsolidateList =
                selectedNodeList.Where(n => n.ConsolidateCompany.HasValue && consolidatedSettingIds.Contains(n.ConsolidateCompany.Value) && !selectedNodeIds.Contains(n.Id)).ToList();
            if (!CollectionHelpers.HasItems(selectedNodesWithConsolidateList)) return null;
            // This is the same List instance the caller passed, so the AddRange below also adds
            // the super nodes to the caller's list.
            var allNodeForSelect = nodes;
            allNodeForSelect.AddRange(selectedNodes.Where(n => n.RootId == null && n.ConsolidateCompany == null));
            var allNodeForSelectIds = allNodeForSelect.Select(q => q.Id).ToList();
            // Example: consolidate nodes 10 and 11, where 11 already appears in allNodeForSelect,
            // leave only node 10 to copy at this step.
            var allRemainsSelectedNodes =
                selectedNodesWithConsolidateList.Where(n => !allNodeForSelectIds.Contains(n.Id)).ToList();
            var consolidateNodeIds = selectedNodesWithConsolidateList.Select(n => n.Id).ToList();
            // Child nodes whose root is one of the consolidate nodes are added as well, so their
            // subtrees are copied with them.
            allRemainsSelectedNodes.AddRange(selectedNodesWithConsolidateList.Where(n => n.RootId.HasValue && consolidateNodeIds.Contains(n.RootId.Value)));
            return BuildNodeCopies(resetModelComes.CompanyId, resetModelComes.PeriodId, allRemainsSelectedNodes, allNodeForSelect);
        }

        /// <summary>
        /// Passes the model to SetTreeChangeLog unchanged.
        /// </summary>
        private void LogTreeChange(TreeChangeLogModel comesModel)
        {
            SetTreeChangeLog(comesModel);
        }

        /// <summary>
        /// Returns an empty list when the group period has no member periods or none of them has a
        /// ConsolidatedChanged setting.
        /// </summary>
        private List<ConsolidateNodeUsage> BuildConsolidateNodeUsages(int periodId, List<int> consolidateCompanies, int referencePeriod)
        {
            var allUsages = new List<ConsolidateNodeUsage>();
            var periods = periodSet.Where(q => q.GroupPeriod == periodId).ToList();
            if (!CollectionHelpers.HasItems(periods))
                return allUsages;
            var periodIds = periods.Select(p => p.Id).ToList();
            var treeSettingList = treeSettingSet.Where(q => periodIds.Contains(q.PeriodId) &&
                q.TreeSettingType == TreeSettingType.ConsolidatedChanged).ToList();
            if (!CollectionHelpers.HasItems(treeSettingList))
                return allUsages;
            // One company lookup covers both the owners of the member periods and the consolidated
            // companies, so names for both come from the same result.
            var companyIds = periods.Select(p => p.CreatedByCategoryId).ToList();
            companyIds.AddRange(consolidateCompanies);
            var companies = companyService.GetByIdList<SelectItem>(companyIds, referencePeriod);
            foreach (var treeSetting in treeSettingList)
            {
                // Always finds a match, because the settings were filtered to these period ids.
                var period = periods.FirstOrDefault(p => p.Id == treeSetting.PeriodId);
                var company = companies.FirstOrDefault(c => c.Value == period?.CreatedByCategoryId);

                // Intersect yields each shared id once; for example, a setting of 3, 5, 7 against
                // requested 5, 7, 9 gives usages for 5 and 7.
                foreach (var consolidatedIndex in treeSetting.ConsolidatedSetting.Intersect(consolidateCompanies))
                {
                    var item = companies.FirstOrDefault(c => c.Value == consolidatedIndex);
                    var consolidateNodeUsage = new ConsolidateNodeUsage
                    {
                        PeriodId = period.Id,
                        PeriodName = period.Title,
                        CompanyId = company.Value,
                        CompanyName = company.Text,
                        ItemName = item.Text,
                        ConsolidateCompany = item.Value
                    };

                    allUsages.Add(consolidateNodeUsage);

                }
            }
            // Sorted by owning company, then by period.
            return allUsages.OrderBy(n => n.CompanyId).ThenBy(n => n.PeriodId).ToList();
        }

        /// <summary>
        /// Builds one report per distinct consolidated company, in the order each first appears in
        /// nodeUsages; an empty input gives an empty list.
        /// </summary>
        private List<ConsolidateCompanyUsageReport> BuildCompanyUsageReports(int referencePeriod, List<ConsolidateNodeUsage> nodeUsages)
        {
            var result = new List<ConsolidateCompanyUsageReport>();
            var consolidateCompanyIds = nodeUsages.Select(n => n.ConsolidateCompany).Distinct().ToList();
            var consolidateCompanies = companyService.GetByIdList<SelectItem>(consolidateCompanyIds, referencePeriod);
            foreach (var consolidatedCompanyId in consolidateCompanyIds)
            {
                // The second OrderBy replaces the first, so usages end up ordered by PeriodId, and
                // because LINQ ordering is stable, ties keep CompanyId order.
                var report = new ConsolidateCompanyUsageReport
                {
                    ConsolidateCompany = consolidatedCompanyId,
                    CompanyName = consolidateCompanies.FirstOrDefault(n => n.Value == consolidatedCompanyId).Text,
                    Usages = nodeUsages.Where(n => n.ConsolidateCompany == consolidatedCompanyId)
                    .OrderBy(q => q.CompanyId).OrderBy(q => q.PeriodId).ToList()
                };
                result.Add(report);
            }
            return result;
        }
    }
}
