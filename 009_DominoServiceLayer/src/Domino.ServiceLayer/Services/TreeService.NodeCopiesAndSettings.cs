/*
 * Builds and saves consolidation nodes that place consolidated companies under the consolidation
 * parent nodes of a period's trees, and reads tree settings. Each entry point works out which
 * companies lack a child node under a parent. It then creates view-model nodes for them, with
 * codes from the parent's pattern, or copies matching nodes from the group period. BuildNodeCopies
 * turns those nodes into DbNode rows with depths and aliases and checks their codes against the
 * company's existing codes. Rows reach ExecuteNodeCrud only when no duplicate code is reported,
 * and CalculateNodeCount with CountCopiedNodes estimates how many rows such a copy yields.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Converts view-model nodes into DbNode rows and reports any code clash with the company's
        /// existing nodes. A source is kept only if its parent is in destinationNodes or is a
        /// source converted earlier in the list, so parents must come before children; any other
        /// source is dropped without notice. The rows are returned even when the error is set, so
        /// callers must check Item1 before saving.
        /// </summary>
        private Tuple<ErrorMessage, List<DbNode>> BuildNodeCopies(int companyId, int periodId, List<NodeViewModel> sourceNodes, List<NodeViewModel> destinationNodes)
        {
            var items = new List<DbNode>();
            foreach (var source in sourceNodes)
            {
                var destination = destinationNodes.FirstOrDefault(node => node.Id == source.ParentId);
                // Depth comes from the destination parent first, otherwise from an already built
                // item. For example, a destination at depth 2 gives 3, and a later child of that
                // item gets 4.
                var depth = destination?.Depth ?? items.FirstOrDefault(node => node.Id == source.ParentId)?.Depth;

                if (depth != null)
                {
                    var item = mapper.Map<DbNode>(source);
                    item.Depth = depth.Value + 1;
                    // An alias is stored only when the display value differs from the real one, so
                    // an unchanged display code or name leaves the alias null.
                    item.AliasCode = source.Code == source.DisplayCode ? null : source.DisplayCode;
                    item.AliasName = source.Name == source.DisplayName ? null : source.DisplayName;

                    item.Name = null;
                    items.Add(item);
                }
            }

            // Every item contributes its Code, and items with an alias also contribute the alias,
            // both keyed by the item Id, so aliases are checked for clashes too.
            var selectItemList = items.Select(x => new SelectItem { Text = x.Code, Value = x.Id }).ToList();
            selectItemList.AddRange(items.Where(x => x.AliasCode != null).Select(x => new SelectItem { Text = x.AliasCode, Value = x.Id }));

            var duplicateCodes = BuildCompanyNodeValues(selectItemList, companyId);
            // Only the first duplicate is named in the message, together with the company name
            // read for the given period.
            if (CollectionHelpers.HasItems(duplicateCodes))
            {
                var name = companyService.Get(companyId, periodId).Name;

                return new Tuple<ErrorMessage, List<DbNode>>(
                        new ErrorMessage
                        {
                            Code = ErrorCodes.UnableToCopyNodesDueToRepeatedCodes,
                            KeyValues = { new KeyValuePair { Key = "CompanyName", Value = name }, new KeyValuePair { Key = "DuplicateCodes", Value = CollectionHelpers.GetFirstItem(duplicateCodes).Text } }
                        },
                        items);
            }

            return new Tuple<ErrorMessage, List<DbNode>>(null, items);
        }

        /// <summary>
        /// Estimates how many node rows a copy produces. Companies whose ParentId equals categoryId
        /// form one group, and ids under other parents that are not in adjustmentIds form another.
        /// copyingNodes keeps repeated ids, while Intersect makes missingNodes distinct. Each id in
        /// either group adds nodeCount once, and again for every occurrence in
        /// consolidatedCompanies. Example with nodeCount 1, company A under the category, B
        /// elsewhere and no adjustments: 1 + 1 + 1 + 1 = 4.
        /// </summary>
        private int CountCopiedNodes(
            int categoryId,
            int treeId,
            int nodeCount,
            List<ConsolidatedCompanyInfo> consolidatedCompanies,
            List<int> adjustmentIds,
            List<NodeViewModel> includedNodes)
        {
            var copyingNodes = consolidatedCompanies.Where(info => info.ParentId == categoryId)
                .Select(info => info.Id).ToList();

            var missingNodes = consolidatedCompanies.Where(info => info.ParentId != categoryId)
                .Select(info => info.Id).Intersect(consolidatedCompanies.Select(info => info.Id))
                .Except(adjustmentIds).ToList();

            var itemCount = (copyingNodes.Count * nodeCount);
            itemCount += (missingNodes.Count * nodeCount);

            foreach (var copyingNode in copyingNodes)
            {
                var companyNodeCount = consolidatedCompanies.Count(d => d.Id == copyingNode);
                itemCount += companyNodeCount * nodeCount;
            }

            foreach (var missingNode in missingNodes)
            {
                var companyNodeCount = consolidatedCompanies.Count(d => d.Id == missingNode);
                itemCount += companyNodeCount * nodeCount;
            }

            // Each adjustment id adds the number of included nodes with that Id times the number
            // of company entries with that id, so an id without a matching included node adds
            // nothing.
            foreach (var adjustmentId in adjustmentIds)
            {
                var companyNodeCount = includedNodes.Count(d => d.Id == adjustmentId);
                var companyCount = consolidatedCompanies.Count(d => d.Id == adjustmentId);
                itemCount += companyNodeCount * companyCount;
            }

            return itemCount;
        }

        /// <summary>
        /// Sums, for each root group, the estimated rows for adjustment companies that no node
        /// below that group references yet. FillChildren runs on root and custom groups together
        /// before descendants are read. A root group whose descendants already carry every
        /// adjustment id adds 0, and empty rootGroups give 0.
        /// </summary>
        private int CalculateNodeCount(
            int periodId,
            int treeId,
            List<NodeViewModel> rootGroups,
            List<NodeViewModel> customGroups,
            List<int> adjustmentIds,
            List<ConsolidatedCompanyInfo> consolidatedCompanies)
        {
            var itemCount = 0;
            var fullNodes = new List<NodeViewModel>();
            fullNodes.AddRange(rootGroups);
            fullNodes.AddRange(customGroups);

            fullNodes.FillChildren(true);

            foreach (var rootGroup in rootGroups)
            {
                var includedNodes = rootGroup.GetDescendents();
                var nodeCount = includedNodes
                        .Where(d => d.ConsolidateCompany != null).Select(d => d.ConsolidateCompany.Value)
                        .ToList();

                // Keeps only the adjustment ids that no descendant already holds as
                // ConsolidateCompany.
                var distinctAdjustments = adjustmentIds.Except(nodeCount).ToList();

                if (CollectionHelpers.HasItems(distinctAdjustments))
                {
                    var companies =
                        consolidatedCompanies.Where(d => distinctAdjustments.Contains(d.Id))
                            .OrderBy(d => d.Id).ThenBy(d => d.CompanyType)
                            .ToList();

                    // Companies whose parent is the tree itself go in as adjustmentIds. They still
                    // fall in the copying group there, and they add one more per matching safe
                    // node for each of their entries.
                    var categoriesIds = companies.Where(d => d.ParentId == treeId).Select(d => d.Id).ToList();

                    // Only descendants created by this tree, plus the root group itself, are
                    // matched against the adjustment ids.
                    var safeNodes = new List<NodeViewModel>(includedNodes
                        .Where(d => d.CreatedByCategoryId == treeId));
                    safeNodes.Add(rootGroup);

                    itemCount += CountCopiedNodes(treeId, treeId, 1, companies, categoriesIds, safeNodes);
                }
            }

            return itemCount;
        }

        /// <summary>
        /// Makes a new child view model of node for one company by cloning node through the mapper
        /// and then overriding its identity fields. Id and Code come from the generated selection
        /// item.
        /// </summary>
        private NodeViewModel CreateNodeFromSelection(SelectItem selectItem,
            ConsolidatedCompanyInfo companyInfo,
            NodeViewModel node)
        {
            var item = mapper.Map<NodeViewModel>(node);
            item.Id = selectItem.Value;
            item.Code = selectItem.Text;
            // A Category company becomes a root group under the parent, and any other company type
            // becomes a plain node.
            item.NodeType = companyInfo.CompanyType == CompanyType.Category ? NodeType.RootGroup : NodeType.Node;
            item.ParentId = node.Id;
            item.Depth = node.Depth + 1;
            item.ConsolidateCompany = companyInfo.Id;
            // With display values cleared, the alias worked out later in BuildNodeCopies is null,
            // and the copy carries no name from the parent.
            item.DisplayCode = null;
            item.DisplayName = null;
            item.Description = null;
            item.Name = null;

            return item;
        }

        #region Consolidation nodes

        /// <summary>
        /// گره تلفیقی شرکت هایی که هنوز زیر گره والد تلفیق گره ندارند ساخته می شود (با کد تازه از الگوی درخت)
        /// </summary>
        private Tuple<ErrorMessage, List<DbNode>> BuildMissingConsolidationNodes(int periodId, int companyId,
            List<NodeViewModel> parents, List<ConsolidatedCompanyInfo> companies, List<NodeViewModel> treeNodes,
            List<NodeViewModel> createdNodes)
        {
            // Created nodes are appended to the caller's createdNodes list, which callers may read
            // afterwards. Companies keep their given order, so the first missing company gets the
            // first generated code.
            foreach (var parent in parents)
            {
                // Only direct children of this parent that carry a ConsolidateCompany count as
                // present.
                var existingCompanies = treeNodes
                    .Where(n => n.ParentId == parent.Id && n.ConsolidateCompany.HasValue)
                    .Select(n => n.ConsolidateCompany.Value).ToList();
                var missingCompanies = companies.Where(c => !existingCompanies.Contains(c.Id)).ToList();
                if (!CollectionHelpers.HasItems(missingCompanies)) continue;

                var codes = GenerateNodeCodes(missingCompanies.Count, parent.Pattern);
                // If fewer codes come back than there are missing companies, the remaining
                // companies get no node.
                for (var i = 0; i < missingCompanies.Count && i < codes.Count; i++)
                {
                    createdNodes.Add(CreateNodeFromSelection(codes[i], missingCompanies[i], parent));
                }
            }

            // Every created node has one of the parents as ParentId, so its depth is found there.
            // The duplicate check covers the nodes of all parents together.
            return BuildNodeCopies(companyId, periodId, createdNodes, parents);
        }

        /// <summary>
        /// Rebuilds missing nodes under every consolidation parent in nodes, limited to companies
        /// listed in consolidatedSettingIds. selectedNodes join nodes only so that their companies
        /// also count as already present.
        /// </summary>
        private Tuple<ErrorMessage, List<DbNode>> ResetConsolidateByPlan(ConsolidationNodeResetModel model,
            List<NodeViewModel> nodes, List<NodeViewModel> selectedNodes, List<int> consolidatedSettingIds,
            List<ConsolidatedCompanyInfo> consolidateCompanies)
        {
            var parents = nodes.Where(n => n.NodeType == NodeType.ConsolidateParentNode).ToList();
            var treeNodes = nodes.Concat(selectedNodes).ToList();
            var companies = consolidateCompanies.Where(c => consolidatedSettingIds.Contains(c.Id)).ToList();

            return BuildMissingConsolidationNodes(model.PeriodId, model.CompanyId, parents, companies, treeNodes, new List<NodeViewModel>());
        }

        /// <summary>
        /// Companies are reordered before codes are handed out, and OrderByDescending is stable, so
        /// the incoming order holds within each group. A fresh list is passed, so the created view
        /// models are not returned.
        /// </summary>
        private Tuple<ErrorMessage, List<DbNode>> CopyDbNodes(int periodId, int companyId, int treeId, int rootGroup,
            List<NodeViewModel> parents, List<ConsolidatedCompanyInfo> companies, List<int> categoryCompanyIds,
            List<NodeViewModel> treeNodes)
        {
            // شرکت های دسته ای که زیرمجموعه همین درخت هستند پیش از شرکت های دیگر می آیند
            var orderedCompanies = companies.OrderByDescending(c => categoryCompanyIds.Contains(c.Id)).ToList();

            return BuildMissingConsolidationNodes(periodId, companyId, parents, orderedCompanies, treeNodes, new List<NodeViewModel>());
        }

        /// <summary>
        /// افزودن گره های تلفیقی شرکت ها زیر گره های والد تلفیق و ذخیره آن ها
        /// </summary>
        private Tuple<List<ErrorMessage>, List<NodeViewModel>> AddConsolidationNodesUnder(int periodId, int companyId,
            List<NodeViewModel> parents, List<int> companyIds, int? referencePeriod)
        {
            var errors = new List<ErrorMessage>();
            var addedNodes = new List<NodeViewModel>();
            // Companies are read for the reference period and sorted by Id, then CompanyType,
            // which fixes which company receives which generated code.
            var companies = companyService.GetByIdList<ConsolidatedCompanyInfo>(companyIds, referencePeriod)
                .OrderBy(i => i.Id).ThenBy(i => i.CompanyType).ToList();

            // Parents are grouped by tree, using RootId, or the parent's own Id when RootId is
            // null. The key is the tree id passed to ExecuteNodeCrud.
            foreach (var treeParents in parents.GroupBy(p => p.RootId ?? p.Id))
            {
                var treeNodes = GetNodesDescendents(treeParents.Select(p => p.Id).ToList(), periodId, false, false);
                // A new list for each tree means that tree's view models are reported only if its
                // rows are saved.
                var createdNodes = new List<NodeViewModel>();
                var result = BuildMissingConsolidationNodes(periodId, companyId, treeParents.ToList(), companies, treeNodes, createdNodes);
                // A duplicate-code error skips saving this tree only. Other trees are still
                // processed, and all errors are returned together.
                if (result.Item1 != null)
                {
                    errors.Add(result.Item1);
                    continue;
                }

                ExecuteNodeCrud(result.Item2, treeParents.Key, periodId);
                addedNodes.AddRange(createdNodes);
            }

            return new Tuple<List<ErrorMessage>, List<NodeViewModel>>(errors, addedNodes);
        }

        /// <summary>
        /// گره های تلفیقی شرکت ها زیر گره گروه ریشه
        /// </summary>
        private Tuple<List<ErrorMessage>, List<NodeViewModel>> AddConsolidationNodesUnderRootGroup(int periodId, int companyId, int rootGroup, List<int> companyIds, int? referencePeriod)
        {
            // Only consolidation parents created by the rootGroup category are used.
            var rootGroupNodes = GetConsolidationParentNodes(periodId).Where(n => n.CreatedByCategoryId == rootGroup).ToList();
            return AddConsolidationNodesUnder(periodId, companyId, rootGroupNodes, companyIds, referencePeriod);
        }

        /// <summary>
        /// گره های تلفیقی شرکت ها زیر همه گره های والد تلفیق دوره
        /// </summary>
        private Tuple<List<ErrorMessage>, List<NodeViewModel>> AddConsolidationNodesUnderPeriodParents(int periodId, List<int> companyIds)
        {
            var parents = GetConsolidationParentNodes(periodId);
            // If the period is not found, 0 is used as the company id for the duplicate check. The
            // period itself serves as the reference period for loading companies.
            var period = periodSet.FirstOrDefault(p => p.Id == periodId);

            return AddConsolidationNodesUnder(periodId, period?.CreatedByCategoryId ?? 0, parents, companyIds, periodId);
        }

        /// <summary>
        /// Loads the period's consolidation branches through the SpGetNodes stored procedure and
        /// keeps only consolidation parent nodes.
        /// </summary>
        private List<NodeViewModel> GetConsolidationParentNodes(int periodId)
        {
            return unitOfWork.CallProcedure<NodeViewModel>(Domino.DataLayer.Constants.SqlStoreProcedures.SpGetNodes, new Domino.DataLayer.ProcedureInputs.SpGetNodesInput
            {
                QueryType = QueryType.SelectConsolidationBranches,
                PeriodId = periodId
            }).Where(n => n.NodeType == NodeType.ConsolidateParentNode).ToList();
        }

        #endregion

        private List<TreeSetting> GetTreeSettingsByPeriod(int periodId)
        {
            return treeSettingSet.Where(ts => ts.PeriodId == periodId)
                .ToList();
        }

        /// <summary>
        /// Runs the synchronous query on a thread-pool thread through Task.Run; the query itself is
        /// not asynchronous.
        /// </summary>
        private Task<List<TreeSetting>> GetTreeSettingsByPeriodAsync(int periodId)
        {
            return Task.Run(() => GetTreeSettingsByPeriod(periodId));
        }

        /// <summary>
        /// Returns null when the period has no setting of that type.
        /// </summary>
        private TreeSetting GetTreeSetting(int periodId, TreeSettingType treeSettingType)
        {
            return treeSettingSet.FirstOrDefault(ts =>
                ts.PeriodId == periodId && ts.TreeSettingType == treeSettingType);
        }

        private Task<TreeSetting> GetTreeSettingAsync(int periodId, TreeSettingType treeSettingType)
        {
            return Task.Run(() => GetTreeSetting(periodId, treeSettingType));
        }

        /// <summary>
        /// Adds nodes to a consolidation node's branch for each company in
        /// setting.ConsolidatedSetting that the branch does not reference yet. Returns null when
        /// nothing is missing or when the nodes were saved. Otherwise it returns the duplicate-code
        /// error, and nothing is saved.
        /// </summary>
        private ErrorMessage ResetConsolidatedNode(ConsolidationNodeResetModel model, TreeSetting setting)
        {
            var node = GetNode(model.NodeId, model.PeriodId);

            var treeNodes = GetConsolidateBranch<NodeViewModel>(model.NodeId, model.PeriodId, false, true, false);
            var treeCompanyIds = treeNodes.Where(n => n.ConsolidateCompany != null).Select(n => n.ConsolidateCompany.Value).ToList();
            
            // Except also drops repeated ids, so each missing company is handled once.
            var missingCompanyIds = setting.ConsolidatedSetting.Except(treeCompanyIds).ToList();
            if (!CollectionHelpers.HasItems(missingCompanyIds)) return null;
            
            var companies = companyService.GetByIdList<ConsolidatedCompanyInfo>(missingCompanyIds, model.ReferencePeriod)
                .OrderBy(i => i.Id).ThenBy(i => i.CompanyType).ToList();
            
            var missingCompanyCategories = companies.Where(i => i.ParentId == model.TreeId)
                .Select(i => i.Id).ToList();
            
            // The reset node, plus branch nodes created by this tree, serve as the possible
            // parents for the new nodes.
            var fullNodes = new List<NodeViewModel>(treeNodes.Where(i => i.CreatedByCategoryId == model.TreeId));
            fullNodes.Add(node);

            // When a category company resets a node it created itself, new nodes are generated
            // under that node alone, with codes from its pattern.
            if (Equals(model.CompanyType, CompanyType.Category) && node.CreatedByCategoryId == model.CompanyId)
            {
                var missingCopiedItems = CopyDbNodes(model.PeriodId, model.CompanyId, model.TreeId, model.RootGroup, new List<NodeViewModel> { node }, companies, missingCompanyCategories, fullNodes);
                if (missingCopiedItems.Item1 != null) return missingCopiedItems.Item1;
                
                ExecuteNodeCrud(missingCopiedItems.Item2, model.TreeId, model.PeriodId);
            }
            else
            {
                // Otherwise nodes are copied from the same branch in the group period. The period
                // must exist and have a GroupPeriod, or this line throws.
                var groupPeriod = periodSet.FirstOrDefault(i => i.Id == model.PeriodId).GroupPeriod.Value;
                // Keeps only group-period nodes that carry one of the missing companies.
                var subTree = GetConsolidateBranch<NodeViewModel>(model.NodeId, groupPeriod, false, true, false).Where(m => m.ConsolidateCompany != null && missingCompanyIds.Contains(m.ConsolidateCompany.Value)).ToList();
                
                // BuildNodeCopies keeps a copied node only if its ParentId matches a node in
                // fullNodes or a copied node earlier in subTree.
                var missingSubItems = BuildNodeCopies(model.CompanyId, model.PeriodId, subTree, fullNodes);
                if (missingSubItems.Item1 != null) return missingSubItems.Item1;
                
                ExecuteNodeCrud(missingSubItems.Item2, model.TreeId, model.PeriodId);
            }

            return null;
        }
    }
}
