/*
 * Tree-level operations of the tree service: listing trees by folder and by what the group period
 * offers, looking up single trees and their types, publishing tree edits to descendant periods,
 * checking and deleting trees, and writing change logs. Queries are run over the service's trees,
 * treeChangeLogStates, adjustmentItems, nodeValues and treeChangeLogs collections, or through
 * stored procedures on unitOfWork. The publish, delete and log methods stage all their changes
 * first and then call unitOfWork.Commit once at the end.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// خواندن، انتشار و حذف درختواره ها (اعضایی از ITreeService)
    /// </summary>
    public partial class TreeService : ITreeService
    {
        #region [ Tree List ]

        /// <summary>
        /// درختواره های دوره که در پوشه های مجاز شرکت (یا بیرون از پوشه ها) هستند، با فیلتر مدل
        /// </summary>
        private List<TreeViewModel> GetFolderTrees(TreeFilterModel model, List<Folder> folders)
        {
            var folderIds = folders.Select(f => f.Id).ToList();
            // FolderId 0 marks a tree that is not in any folder, and such trees are always
            // included.
            var periodTrees = trees.Where(t => t.PeriodId == model.PeriodId && (t.FolderId == 0 || folderIds.Contains(t.FolderId)));

            var result = mapper.Map<List<TreeViewModel>>(FilterTrees(periodTrees, model));
            // Trees outside folders get a null FolderName unless a folder has id 0.
            result.ForEach(t => t.FolderName = folders.FirstOrDefault(f => f.Id == t.FolderId.GetValueOrDefault())?.Title);
            return result;
        }

        /// <summary>
        /// درختواره های ارث بری شدنی دوره گروه که هنوز به دوره شرکت افزوده نشده اند (رد شده ها فقط با showRejected)
        /// </summary>
        private List<TreeViewModel> GetNewTreeInRootCompanies(int periodId, bool showRejected)
        {
            var groupPeriodId = periodSet.Where(p => p.Id == periodId).Select(p => p.GroupPeriod).FirstOrDefault();
            // A period with no group period has nothing to inherit, so an empty list is returned.
            if (!groupPeriodId.HasValue)
                return new List<TreeViewModel>();

            var existingIds = trees.Where(t => t.PeriodId == periodId).Select(t => t.Id).ToList();
            var rejectedIds = treeChangeLogStates
                .Where(s => s.PeriodId == periodId && s.TreeChangeAcceptance == TreeChangeAcceptance.Rejected)
                .Select(s => s.TreeId).Distinct().ToList();

            // The first ToList loads the candidates before the rejected filter runs in memory.
            // With showRejected, trees the company rejected are listed again.
            var newTrees = trees.Where(t => t.PeriodId == groupPeriodId.Value && !existingIds.Contains(t.Id)).ToList()
                .Where(t => showRejected || !rejectedIds.Contains(t.Id)).ToList();

            // IsInheritable is checked on the mapped models, and every tree that is kept is
            // flagged Added.
            var result = mapper.Map<List<TreeViewModel>>(newTrees).Where(t => t.IsInheritable).ToList();
            result.ForEach(t => t.Added = true);
            return result;
        }

        /// <summary>
        /// درختواره های یک پوشه در دوره
        /// </summary>
        private List<TreeViewModel> GetTreeViewModelItems(int periodId, int folderId)
        {
            return mapper.Map<List<TreeViewModel>>(trees.Where(t => t.PeriodId == periodId && t.FolderId == folderId).ToList());
        }

        /// <summary>
        /// آن درختواره های پوشه که در نتیجه فیلتر هم هستند
        /// </summary>
        private List<TreeViewModel> ConcatFilterdTrees(List<TreeViewModel> folderTrees, List<TreeViewModel> filteredTrees)
        {
            var folderTreeIds = folderTrees.Select(t => t.Id).ToList();
            // This returns the intersection in the order of filteredTrees, keeping only trees
            // whose id is also in folderTrees.
            return filteredTrees.Where(t => folderTreeIds.Contains(t.Id)).ToList();
        }

        #endregion

        #region [ Get Tree ]

        private Tree GetTree(int id, int periodId)
        {
            return trees.FirstOrDefault(t => t.Id == id && t.PeriodId == periodId);
        }

        public T GetTree<T>(int id, int periodId)
        {
            var tree = GetTree(id, periodId);
            // A missing tree yields default(T), which is null for reference types.
            return tree == null ? default(T) : mapper.Map<T>(tree);
        }

        public TreeType GetTreeType(int id, int periodId)
        {
            // If no tree matches, FirstOrDefault returns the enum's default value rather than
            // null.
            return trees.Where(t => t.Id == id && t.PeriodId == periodId).Select(t => t.TreeType).FirstOrDefault();
        }

        public CurrencyType GetTreeCurrencyType(int id, int periodId)
        {
            return trees.Where(t => t.Id == id && t.PeriodId == periodId).Select(t => t.CurrencyType).FirstOrDefault();
        }

        public List<T> GetTreesByIdList<T>(List<int> idList, int periodId)
        {
            return mapper.Map<List<T>>(GetTreesByIdsInPeriod(idList, periodId));
        }

        public List<T> AvailableTreeRoots<T>(TreeRootFilterModel model) where T : class
        {
            return mapper.Map<List<T>>(GetTreeList(model));
        }

        public List<TreeTinyViewModel> GetMappingFiscalTrees(int companyId, int periodId)
        {
            var fiscalTrees = GetTreeList(new TreeRootFilterModel
            {
                CompanyId = companyId,
                PeriodId = periodId,
                TreeTypes = new List<TreeType> { TreeType.FiscalTree }
            });

            return fiscalTrees.Select(t => new TreeTinyViewModel
            {
                Id = t.Id,
                Name = t.Name,
                Code = t.Code,
                TreeType = t.TreeType,
                AccountType = t.AccountType,
                ValueType = t.ValueType,
                AssignmentType = t.AssignmentType,
                CurrencyType = t.CurrencyType,
                CreatedByCategoryId = t.CreatedByCategoryId,
                ReadOnly = t.CreatedByCategoryId != companyId
            }).ToList();
        }

        public List<TreeWithLevelModel> GetMappingTreeLevels(int companyId, int periodId)
        {
            return unitOfWork.CallProcedure<TreeWithLevelModel>(SqlStoreProcedures.SpGetMappingTreesLevel,
                new SpPeriodIdCompanyIdInput
                {
                    CompanyId = companyId,
                    PeriodId = periodId
                }).ToList();
        }

        /// <summary>
        /// کوچکترین کد گره های پایانی (برگ های) درختواره؛ تهی یعنی درختواره هنوز گره ای ندارد
        /// </summary>
        private string GetMinCodeFinalChildren(int treeId, int periodId)
        {
            // Empty codes are dropped, and the order is by string, not by number; for example, of
            // "102" and "1011", "1011" comes first.
            return GetNodeDescendents(treeId, periodId, true).Select(n => n.Code)
                .Where(c => !string.IsNullOrEmpty(c)).OrderBy(c => c).FirstOrDefault();
        }

        /// <summary>
        /// نوع ارز درختواره ای که برای گره هایش سند (قلم تعدیل) ثبت شده است تغییر نمی کند
        /// </summary>
        private ErrorMessage GetErrorMessageForOutgoingOperationsDoc(int treeId, int periodId)
        {
            // A null result means the currency type may change; any adjustment item on the tree in
            // the period blocks the change.
            return adjustmentItems.Any(i => i.TreeId == treeId && i.PeriodId == periodId)
                ? new ErrorMessage { Code = ErrorCodes.CurrencyTypeMismatch }
                : null;
        }

        #endregion

        #region [ Publish and Delete ]

        /// <summary>
        /// دوره های زیرمجموعه دوره (دوره هایی که درختواره های ارث بری شده را دارند)
        /// </summary>
        private List<int> GetDescendentPeriodIds(int periodId)
        {
            // The hierarchy list includes the starting period, which is removed here, so only
            // descendant periods are returned.
            return unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpGetHierarchy,
                new SpGetHierarchyInput
                {
                    Entity = HierarchyEntity.Period,
                    Type = HierarchyType.DescendentsIdList,
                    Id = periodId,
                    PeriodId = periodId
                }).Where(id => id != periodId).ToList();
        }

        public void TreeUpdatePublish(TreeViewModel updatedTree, int periodId)
        {
            if (updatedTree == null)
                return;

            var periodIds = GetDescendentPeriodIds(periodId);
            // With no descendant periods, nothing is changed and nothing is committed.
            if (!periodIds.HasItems())
                return;

            var inheritedTrees = trees.Where(t => t.Id == updatedTree.Id && periodIds.Contains(t.PeriodId)).ToList();
            // Only the name, code, pattern, account type and currency type are copied to the
            // inherited copies. The tree in periodId itself is not touched here.
            foreach (var tree in inheritedTrees)
            {
                tree.Name = updatedTree.Name;
                tree.Code = updatedTree.Code;
                tree.Pattern = updatedTree.Pattern;
                tree.AccountType = updatedTree.AccountType;
                tree.CurrencyType = updatedTree.CurrencyType;
                unitOfWork.MarkAsChanged(tree);
            }

            // A single commit saves every inherited copy together.
            unitOfWork.Commit();
        }

        public ErrorMessage CheckBeforeDeleteTree(int id, int periodId, bool companyIsOwner, int companyId, CompanyType companyType)
        {
            var tree = GetTree(id, periodId);
            if (tree == null)
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };

            var usage = unitOfWork.CallProcedure<LeafUsage>(SqlStoreProcedures.SpCheckTreeBeforeDelete,
                new SpPeriodIdTreeIdCompanyIdTypeInput
                {
                    TreeId = id,
                    PeriodId = periodId,
                    CompanyId = companyId,
                    CompanyType = companyType
                }).FirstOrDefault();

            // The procedure returns at most one usage that matters here; no row means the tree can
            // be deleted.
            if (usage == null)
                return null;

            var error = new ErrorMessage { Code = ErrorCodes.UnableToDeleteNodeDueToDependency };
            // The node is shown as its name with its code in parentheses, for example "Cash
            // (1010)".
            error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.NodeName, Value = $"{usage.NodeName} ({usage.NodeCode})" });
            error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.CompanyName, Value = usage.CompanyName });
            error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.ItemName, Value = usage.ItemName });
            error.KeyValues.Add(new KeyValuePair { Key = KeyValueName.PeriodName, Value = $"Period:{usage.PeriodName}" });
            return error;
        }

        public void TreeDelete(int treeId, int periodId, bool shouldDeleteForDescendents, bool companyIsOwner, int companyId, string userId)
        {
            var periodIds = new List<int> { periodId };
            // Descendant periods are included only when both flags are set; otherwise only
            // periodId is cleared.
            if (shouldDeleteForDescendents && companyIsOwner)
                periodIds.AddRange(GetDescendentPeriodIds(periodId));

            foreach (var id in periodIds)
            {
                // Node ids are read separately for each period, and the tree's own id is removed
                // from the list so only its nodes are passed to RemoveGroupNodes.
                var nodeIds = unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpGetHierarchy,
                    new SpGetHierarchyInput
                    {
                        Entity = HierarchyEntity.Tree,
                        Type = HierarchyType.DescendentsIdList,
                        Id = treeId,
                        PeriodId = id
                    }).Where(n => n != treeId).ToList();

                if (nodeIds.HasItems())
                    RemoveGroupNodes(nodeIds, id);
            }

            // Values and trees are collected with ToList before removal, so the removal loop does
            // not enumerate the collection it is changing.
            var values = nodeValues.Where(v => v.TreeId == treeId && periodIds.Contains(v.PeriodId)).ToList();
            values.ForEach(v => nodeValues.Remove(v));

            var treesToDelete = trees.Where(t => t.Id == treeId && periodIds.Contains(t.PeriodId)).ToList();
            treesToDelete.ForEach(t => trees.Remove(t));

            // Nodes, values and trees from every period are committed together in one call.
            unitOfWork.Commit();
        }

        #endregion

        #region [ Change Log ]

        public void SetTreeChangeLog(TreeChangeLogModel model)
        {
            var nodeIds = new List<int>();
            // Node ids are read only for edits to an existing tree; for New and TreeCreate,
            // ChangedObjects holds trees.
            if (model.ChangedObjects.HasItems() && model.TreeLogType != TreeLogType.New && model.TreeLogType != TreeLogType.TreeCreate)
            {
                var changedObject = model.ChangedObjects.FirstOrDefault();
                // An int as the first changed object means a single node; any other type is read
                // as a list of node ids.
                nodeIds = changedObject is int ? new List<int> { model.ObjectForId() } : model.ObjectForNodeIdList();
            }

            var treeIds = model.TreeLogType == TreeLogType.New || model.TreeLogType == TreeLogType.TreeCreate
                ? model.ChangedObjects.OfType<TreeViewModel>().Select(t => t.Id).ToList()
                : new List<int> { model.TreeId };

            // All rows in one call share the same timestamp.
            var now = DateTime.Now;
            foreach (var treeId in treeIds)
            {
                // One row is written for each tree and node pair. With no node ids, one row per
                // tree uses NodeId 0. For example, TreeId 5 with nodes 10 and 11 gives two rows,
                // and a New log with trees 7 and 8 gives two rows with NodeId 0.
                var logNodeIds = nodeIds.HasItems() ? nodeIds : new List<int> { 0 };
                foreach (var nodeId in logNodeIds)
                {
                    treeChangeLogs.Add(new TreeChangeLog
                    {
                        PeriodId = model.PeriodId,
                        TreeId = treeId,
                        NodeId = nodeId,
                        TreeLogType = model.TreeLogType,
                        CreatedByUserId = model.UserId,
                        CreatedByCategoryId = model.CompanyId,
                        TimeCreated = now
                    });
                }
            }

            unitOfWork.Commit();
        }

        #endregion
    }
}
