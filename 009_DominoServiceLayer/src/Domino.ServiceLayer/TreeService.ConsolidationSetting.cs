/*
 * Maintains the Actual tree setting of each period, which holds the list of company ids that the
 * period consolidates. Setup either seeds that list from the companies listed for a reference
 * period or hands the work to the overload that takes the group period id; copying fills an empty
 * period from two existing settings. Reset validation, the building of a depth-numbered company
 * forest, checks for child periods that still consolidate companies, and adding or removing
 * consolidation nodes all read or change the same settings and company data.
 * SaveConsolidationSetting is the single point here that writes a setting, and it commits straight
 * away.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Requires, for a non-root group, that the period exists and has a group period, since the
        /// query dereferences GroupPeriod.Value directly.
        /// </summary>
        public void InitializeTreeSetting(int periodId, bool IsRootGroup, int referencePeriod)
        {
            if (IsRootGroup)
            {
                // Every company Value the company service lists for the reference period becomes a
                // consolidated id of the new setting.
                var companyIds = this.companyService.GetSelectList(false, referencePeriod).Select((Domino.ViewModels.SelectItem a) => a.Value).ToList<int>();
                this.SaveConsolidationSetting(periodId, companyIds);
                return;
            }
            else
            {
                int groupPeriodId = (from p in this.periodSet
                                     where p.Id == periodId
                                     select p).FirstOrDefault<Period>().GroupPeriod.Value;
                // Passes on to the three-argument overload with the group period id and false,
                // rather than seeding a company list here.
                this.InitializeTreeSetting(periodId, groupPeriodId, false);
            }

        }


        public void CopyTreeSettings(int destinationPeriodId, int sourcePeriodId)
        {
            // A destination that already has an Actual setting is left unchanged, so this method
            // never overwrites an existing setting.
            var pendingTreeSetting = this.GetTreeSetting(destinationPeriodId, TreeSettingType.Actual);
            if (pendingTreeSetting != null) return;
            int groupPeriodId = (from p in this.periodSet
                                 where p.Id == destinationPeriodId
                                 select p).FirstOrDefault<Period>().GroupPeriod.Value;

            var groupTreeSetting = this.GetTreeSetting(groupPeriodId, TreeSettingType.Actual).ConsolidatedSetting;
            var sourceTreeSetting = this.GetTreeSetting(sourcePeriodId, TreeSettingType.Actual).ConsolidatedSetting;
            // Intersect keeps distinct ids found in both lists, in the group's order; for example,
            // group {1,2,3} and source {3,2,5} give {2,3}.
            var destinationConsolidatedSetting = groupTreeSetting.Intersect(sourceTreeSetting).ToList();
            this.SaveConsolidationSetting(destinationPeriodId, destinationConsolidatedSetting);
        }

        #region [ Reset tree and settings]

        /// <summary>
        /// Returns null when the reset may proceed, otherwise an error code; when the tree id is
        /// zero and a node id is given, it also fills model.TreeId from the node's root.
        /// </summary>
        public ErrorMessage ValidateConsolidationBranchToReset(ConsolidationNodeResetModel model)
        {


            if (model.NodeId > 0)
            {
                var node = GetNode(model.NodeId, model.PeriodId);

                // With a node id, only nodes in a Root-type tree pass this check.
                if (((NodeAddModel)node).TreeType != TreeType.Root)
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToResetDueToNonMappingTreeType
                    };
                // The node must be a Group template with no positive ConsolidateCompany; otherwise
                // it is not treated as a consolidation branch.
                if (node.NodeTemplate != NodeTemplate.Group || node.ConsolidateCompany > 0)
                {
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToResetDueToNonConsolidationBranch
                    };
                }
                if (model.TreeId == 0)
                {
                    model.TreeId = node.RootId.Value;
                }

            }
            else
            {
                // Without a node id, only the tree's type is checked.
                var setting = GetTree(model.TreeId, model.PeriodId);
                if (setting.TreeType != TreeType.Root)
                    return new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToResetDueToNonMappingTreeType
                    };

            }

            return null;
        }

        #endregion

        /// <summary>
        /// Each call adds a new Actual setting row and commits at once, so callers must make sure
        /// the period has none yet, as CopyTreeSettings does.
        /// </summary>
        private void SaveConsolidationSetting(int periodId, List<int> companyIds)
        {
            var treeSetting = new TreeSetting
            {
                PeriodId = periodId,
                TreeSettingType = TreeSettingType.Actual
            };
            treeSetting.UpdateConsolidationSetting(companyIds);
            treeSettingSet.Add(treeSetting);
            unitOfWork.Commit();
        }

        /// <summary>
        /// Without a group setting, the candidates are the group descendants of companyId; with
        /// one, they are the companies in the group's consolidated list. Nodes in treeSetting's
        /// list are marked Selected, and the result is a forest of those candidates.
        /// </summary>
        private List<ConsolidatedNodeSetting> BuildConsolidatedNodes(TreeSetting treeSetting, TreeSetting groupTreeSetting, int companyId, int periodId)
        {
            List<int> parentIds = groupTreeSetting == null ? new List<int>() : groupTreeSetting.ConsolidatedSetting;
            List<ConsolidatedNodeSetting> nodes = groupTreeSetting == null
                ? companyService.GetGroupDescendants<ConsolidatedNodeSetting>(companyId, periodId)
                : companyService.GetByIdList<ConsolidatedNodeSetting>(parentIds, periodId);
            List<int> selectedIds = treeSetting.ConsolidatedSetting;
            nodes.ForEach(n => n.Selected = selectedIds.Contains(n.Id));
            // parentIds is reused here to hold the ids of the loaded nodes, so a root is any node
            // whose parent was not loaded; e.g. nodes 10 (parent 1) and 11 (parent 10) give root
            // 10 at depth 1 and child 11 at depth 2.
            parentIds = nodes.Select(n => n.Id).ToList();
            var rootNodes = nodes.Where(n => !parentIds.Any(id => id == n.ParentId)).ToList();
            var consolidationBranches = new List<ConsolidatedNodeSetting>();
            foreach (var rootNode in rootNodes)
            {
                rootNode.Depth = 1;
                consolidationBranches.Add(this.BuildChildNodes(nodes, rootNode));
            }
            return consolidationBranches;
        }

        /// <summary>
        /// Recursively attaches each node whose ParentId equals the parent's Id, setting Depth one
        /// above the parent, and returns the parent with its subtree.
        /// </summary>
        private ConsolidatedNodeSetting BuildChildNodes(List<ConsolidatedNodeSetting> nodes, ConsolidatedNodeSetting parent)
        {
            var children = nodes.Where(n => n.ParentId == parent.Id).ToList();
            if (!CollectionHelpers.HasItems(children))
            {
                return parent;
            }
            children.ForEach(n => n.Depth = parent.Depth + 1);
            foreach (var child in children)
            {
                var childNode = this.BuildChildNodes(nodes, child);
                if (childNode != null)
                {
                    parent.Children.Add(childNode);
                }
            }
            return parent;
        }

        /// <summary>
        /// Ids come from the period's Actual setting, while company details are read for the
        /// reference period.
        /// </summary>
        private List<ConsolidatedCompanyInfo> GetConsolidatedCompanies(int periodId, int referencePeriodId)
        {
            var treeSetting = this.GetTreeSetting(periodId, TreeSettingType.Actual);
            return companyService.GetByIdList<ConsolidatedCompanyInfo>(treeSetting.ConsolidatedSetting, referencePeriodId);
        }

        /// <summary>
        /// Returns one error for each child period (GroupPeriod equal to periodId) whose Actual
        /// setting still consolidates any of companyIds, and an empty list when there are no such
        /// periods.
        /// </summary>
        private List<ErrorMessage> FindDescendentPeriodUseErrors(int periodId, List<int> companyIds, int referencePeriodId)
        {
            var errors = new List<ErrorMessage>();
            var periods = periodSet.Where(p => p.GroupPeriod == periodId).ToList();
            if (!CollectionHelpers.HasItems(periods))
            {
                return errors;
            }
            var periodIds = periods.Select(p => p.Id).ToList();
            // The first ToList loads the settings, so the overlap test on ConsolidatedSetting runs
            // in memory.
            var treeSettings = treeSettingSet
                .Where(t => periodIds.Contains(t.PeriodId) && t.TreeSettingType == TreeSettingType.Actual)
                .ToList()
                .Where(t => t.ConsolidatedSetting.Any(id => companyIds.Contains(id)))
                .ToList();
            if (CollectionHelpers.HasItems(treeSettings))
            {
                // A single lookup fetches both the companies that created the child periods and
                // the companies being removed, so both kinds of name can be found in one list.
                var ids = periods.Select(p => p.CreatedByCategoryId).ToList();
                ids.AddRange(companyIds);
                var companies = companyService.GetByIdList<SelectItem>(ids, referencePeriodId);
                foreach (var treeSetting in treeSettings)
                {
                    var period = periods.FirstOrDefault(p => p.Id == treeSetting.PeriodId);
                    var company = companies.FirstOrDefault(c => c.Value == period.CreatedByCategoryId);
                    // Only the overlap between this period's list and companyIds is named in the
                    // message.
                    var consolidatedIds = treeSetting.ConsolidatedSetting.Intersect(companyIds).ToList();
                    string companyNames = string.Join(StringLookup.GetString(-737412626), companies.Where(c => consolidatedIds.Contains(c.Value)).Select(c => c.Text));
                    // The error carries three key-value pairs: the creating company's name, the
                    // period title and the joined names of the overlapping companies.
                    var error = new ErrorMessage
                    {
                        Code = ErrorCodes.UnableToDeleteCompanyDueToDescendentPeriodUse
                    };
                    error.KeyValues.Add(new KeyValuePair
                    {
                        Key = StringLookup.GetString(-737417408),
                        Value = company.Text
                    });
                    error.KeyValues.Add(new KeyValuePair
                    {
                        Key = StringLookup.GetString(-737412506),
                        Value = period.Title
                    });
                    error.KeyValues.Add(new KeyValuePair
                    {
                        Key = StringLookup.GetString(-737411896),
                        Value = companyNames
                    });
                    errors.Add(error);
                }
            }
            return errors;
        }

        /// <summary>
        /// Finds the nodes of the companies to delete in the period, removes them as group nodes
        /// and records them on the model for the caller.
        /// </summary>
        private void RemoveConsolidationNodes(TreeSettingPutModel model)
        {
            var deletedNodes = this.GetConsolidateCompanyNodes(model.PeriodId, model.ConsolidationCompaniesToDelete, null);
            var nodeIds = deletedNodes.Select(n => n.Id).ToList();
            RemoveGroupNodes(nodeIds, model.PeriodId);
            model.DeletedConsolidationNodes = deletedNodes;
        }

        /// <summary>
        /// A root group gets nodes under the root group only; a Consolidated company gets nodes
        /// both under the root group and under the period's parents; any other company gets them
        /// under the period's parents only. Errors are gathered, and added nodes are appended to
        /// the model.
        /// </summary>
        private List<ErrorMessage> AddConsolidationNodes(TreeSettingPutModel model)
        {
            var errors = new List<ErrorMessage>();
            if (model.IsRootGroup)
            {
                var rootGroupResult = AddConsolidationNodesUnderRootGroup(model.PeriodId, model.CompanyId, model.RootGroup, model.ConsolidationCompaniesToAdd, model.ReferencePeriod);
                errors.AddRange(rootGroupResult.Item1);
                model.AddedConsolidationNodes.AddRange(rootGroupResult.Item2);
            }
            else if (model.CompanyType == CompanyType.Consolidated)
            {
                var rootGroupResult = AddConsolidationNodesUnderRootGroup(model.PeriodId, model.CompanyId, model.RootGroup, model.ConsolidationCompaniesToAdd, model.ReferencePeriod);
                errors.AddRange(rootGroupResult.Item1);
                model.AddedConsolidationNodes.AddRange(rootGroupResult.Item2);
                var companyResult = AddConsolidationNodesUnderPeriodParents(model.PeriodId, model.ConsolidationCompaniesToAdd);
                errors.AddRange(companyResult.Item1);
                model.AddedConsolidationNodes.AddRange(companyResult.Item2);
            }
            else
            {
                var companyResult = AddConsolidationNodesUnderPeriodParents(model.PeriodId, model.ConsolidationCompaniesToAdd);
                errors.AddRange(companyResult.Item1);
                model.AddedConsolidationNodes.AddRange(companyResult.Item2);
            }
            return errors;
        }
    }



}
