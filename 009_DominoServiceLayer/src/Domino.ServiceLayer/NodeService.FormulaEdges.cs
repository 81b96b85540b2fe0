/*
 * Turns node edits into RecalculationModel work orders: an adjustment item placed on a node, one
 * node moved to a new parent, or a batch of moves from a paste. Each method loads nodes through
 * GetNodeAsync, sets the recalculation flags, and fills modified keys, (child key, parent key)
 * edge pairs to add or delete, and TreeRecalculationModel entries that name the touched nodes. In
 * Company scope the keys are node codes. In other scopes they come from GetFormulaKeysAsync, with
 * the child's code swapped for the parent's code. Sheet trees return early with no edges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        #region AddAdjustmentNode

        /// <summary>
        /// Builds the recalculation order for one adjustment item. Its formulas are queued for
        /// deletion, and its node is seeded as the first modified key.
        /// </summary>
        public async Task<RecalculationModel> AddAdjustmentNodeRecalculation(Domino.DomainClasses.AdjustmentItem item, int referencePeriod, CompanyType companyType, string userId,
            Adjustment adjustment)
        {
            // The flags follow the item type. Variance items skip variance, Formula items skip
            // balance, and Absolute or Varied items leave the graph alone. For example, a Formula
            // item gets ShouldCalculateVariance true, ShouldCalculateBalance false and
            // ShouldUpdateGraph true.
            var result = new RecalculationModel
            {
                PeriodId = item.PeriodId,

                ReferencePeriod = referencePeriod,

                CompanyId = item.CreatedByCategoryId,

                CompanyType = companyType,

                UserId = userId,

                ShouldCalculateVariance = item.AdjustmentItemType != AdjustmentItemType.Variance,

                ShouldCalculateBalance = item.AdjustmentItemType != AdjustmentItemType.Formula,

                ShouldCheckForLoop = false,

                ShouldUpdateGraph =
                    item.AdjustmentItemType != AdjustmentItemType.Absolute &&
                    item.AdjustmentItemType != AdjustmentItemType.Varied,

                ShouldGetCalculationStepBefore = true
            };
            result.AdjustmentIdList.Add(adjustment.Id);

            var tree = new TreeRecalculationModel
            {
                TreeType = adjustment.TreeType,

                TreeId = adjustment.TreeId
            };

            var calculationModel = mapper.Map<AdjustmentItemViewModel>(item);

            calculationModel.CompanyType = companyType;

            var currentNode = await GetNodeAsync(item.NodeId, item.PeriodId);

            // In non-Final scope the key is the bare node code, or empty when the code is null. In
            // Final scope, NodeIdCompanyFormat combines the code, item.CompanyId and the
            // final-value marker, so CompanyId must have a value there or .Value throws.
            var key = companyType != CompanyType.Final ?
                currentNode.Code ?? string.Empty :
                string.Format(FormulaValueSource.NodeIdCompanyFormat, currentNode.Code, item.CompanyId.Value, FormulaValueSource.FinalValue);

            result.InitialModifiedKeys.Add(key);

            tree.ModifiedNodes.Add(item.NodeId);

            // The formula models are built from the mapped item, which carries the CompanyType set
            // above. They are handed over as formulas to delete.
            var formulaData = BuildNodeFormulaModels(calculationModel);

            result.FormulasToDelete = formulaData;

            // Special group trees also record which sheet entry changed. Final scope keys it by
            // CompanyId, other scopes by BalanceSheetId, so the matching field must be set.
            if (adjustment.TreeType == TreeType.SpecialGroup)
            {
                if (companyType == CompanyType.Final)
                {
                    tree.GroupNodeUpdates.Add(new SpGroupNodeUpdate
                    {
                        CompanyId = item.CompanyId.Value,

                        NodeId = item.NodeId
                    });
                }
                else
                {
                    tree.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate
                    {
                        SheetId = item.BalanceSheetId.Value,

                        NodeId = item.NodeId
                    });
                }
            }
            // The tree entry is added for every tree type and always lists the adjusted node as
            // modified.
            result.TreeRecalculationModels.Add(tree);

            return result;
        }

        #endregion

        #region ModifyEdge

        /// <summary>
        /// Moves one node under newParentId and records how the formula graph edges change. The old
        /// parent loses its child edge and the new parent gains one.
        /// </summary>
        public async Task<RecalculationModel> ModifyEdgeAndUpdateFormula(int nodeId, int periodId,
            int newParentId, int referencePeriod, int companyId, CompanyType companyType)
        {
            var node = await GetNodeAsync(nodeId, periodId);

            // A root parent gets no edge, no modified key and no modified node. For example,
            // moving a node from the root to parent P only adds edges toward P. ParentId must have
            // a value.
            var isParentRoot = node.ParentId.Value == node.RootId;
            var isNewParentRoot = newParentId == node.RootId;

            // Both parents are loaded even when one of them is the root, because they are needed
            // before the root checks below.
            var oldParentNode = await GetNodeAsync(node.ParentId.Value, periodId);
            var newParentNode = await GetNodeAsync(newParentId, periodId);

            var result = new RecalculationModel
            {
                PeriodId = periodId,

                ReferencePeriod = referencePeriod,

                CompanyId = companyId,

                CompanyType = companyType,

                ShouldCheckForLoop = node.TreeType != TreeType.Sheet,

                ShouldUpdateGraph = node.TreeType != TreeType.Sheet
            };

            // Sheet trees end here with loop checking and graph updates both false and no edges.
            if (node.TreeType == TreeType.Sheet)
            {
                return result;
            }

            if (companyType == CompanyType.Company)
            {
                if (!isParentRoot)
                {
                    result.EdgesToDelete.Add(new KeyValuePair<string, string>(node.Code, oldParentNode.Code));

                    result.FinalModifiedKeys.Add(oldParentNode.Code);
                }

                if (!isNewParentRoot)
                {
                    result.EdgesToAdd.Add(new KeyValuePair<string, string>(node.Code, newParentNode.Code));

                    result.FinalModifiedKeys.Add(newParentNode.Code);
                }
            }
            else
            {
                // Every formula key of the node in this scope gets its own edge. For other
                // companies the parent key is derived by text replacement.
                var validCompanyIds = await GetFormulaKeysAsync(node.Code, periodId, companyId, companyType);

                foreach (var validCompanyKey in validCompanyIds)
                {
                    if (!isParentRoot)
                    {
                        // Replace swaps every occurrence of the node code. So with node code N and
                        // old parent code P, a key made of N plus a company suffix becomes P plus
                        // the same suffix.
                        var modifiedValidCompanyKey = validCompanyKey.Replace(node.Code, oldParentNode.Code);

                        result.EdgesToDelete.Add(new KeyValuePair<string, string>(validCompanyKey, modifiedValidCompanyKey));

                        result.FinalModifiedKeys.Add(modifiedValidCompanyKey);
                    }

                    if (!isNewParentRoot)
                    {
                        var modifiedValidCompanyKey = validCompanyKey.Replace(node.Code, newParentNode.Code);

                        result.EdgesToAdd.Add(new KeyValuePair<string, string>(validCompanyKey, modifiedValidCompanyKey));

                        result.FinalModifiedKeys.Add(modifiedValidCompanyKey);
                    }
                }
            }

            // Special group trees get no tree entry on this path, unlike in the paste variant.
            if (node.TreeType != TreeType.SpecialGroup)
            {
                var treeRecalculationModel = new TreeRecalculationModel
                {
                    TreeId = node.RootId.Value,

                    TreeType = node.TreeType
                };

                if (!isParentRoot)
                {
                    treeRecalculationModel.ModifiedNodes.Add(oldParentNode.Id);
                }

                if (!isNewParentRoot)
                {
                    treeRecalculationModel.ModifiedNodes.Add(newParentId);
                }

                result.TreeRecalculationModels.Add(treeRecalculationModel);
            }
            return result;
        }

        /// <summary>
        /// Batch form of ModifyEdgeAndUpdateFormula for pasted nodes in one tree. All moves go into
        /// one RecalculationModel and one TreeRecalculationModel.
        /// </summary>
        public async Task<RecalculationModel> ModifyEdgeAndUpdateFormulaPaste(int rootId, int periodId,
            int referencePeriod, int companyId, CompanyType companyType,
            List<KeyValuePair<int, int>> oldNewParentIdList)
        {
            // The tree row must exist for this id and period, because its TreeType is read right
            // away.
            var tree = await treeSet.FirstOrDefaultAsync(a => a.Id == rootId && a.PeriodId == periodId);

            var result = new RecalculationModel
            {
                PeriodId = periodId,

                ReferencePeriod = referencePeriod,

                CompanyId = companyId,

                CompanyType = companyType,

                ShouldCheckForLoop = tree.TreeType != TreeType.Sheet,

                ShouldUpdateGraph = tree.TreeType != TreeType.Sheet
            };

            if (tree.TreeType == TreeType.Sheet)
            {
                return result;
            }

            var treeRecalculationModel = new TreeRecalculationModel
            {
                TreeId = rootId,

                TreeType = tree.TreeType
            };

            // Each pair holds the moved node id as Key and its new parent id as Value.
            foreach (var oldNewParentId in oldNewParentIdList)
            {
                var nodeId = oldNewParentId.Key;

                var updatedNode = await GetNodeAsync(nodeId, periodId);

                // A missing moved node or a missing new parent skips the pair without any error.
                if (null == updatedNode) continue;

                // Root detection compares against the rootId argument, not the node's own RootId.
                var isParentRoot = updatedNode.ParentId.Value == rootId;
                var isNewParentRoot = oldNewParentId.Value == rootId;

                var oldParentNode = await GetNodeAsync(updatedNode.ParentId.Value, periodId);

                var newParentNode = await GetNodeAsync(oldNewParentId.Value, periodId);

                if (null == newParentNode) continue;

                // Modified nodes are recorded before the scope switch. Scopes other than Final and
                // Company therefore still mark both parents but add no edges.
                if (!isParentRoot)
                {
                    treeRecalculationModel.ModifiedNodes.Add(oldParentNode.Id);
                }

                if (!isNewParentRoot)
                {
                    treeRecalculationModel.ModifiedNodes.Add(newParentNode.Id);
                }

                switch (companyType)
                {
                    case CompanyType.Final:
                        // Only Final scope expands the node's formula keys here. Company scope
                        // uses the bare codes below.
                        var validCompanyIds = await GetFormulaKeysAsync(updatedNode.Code, periodId, companyId, companyType);

                        foreach (var validCompanyKey in validCompanyIds)
                        {
                            if (!isParentRoot)
                            {
                                var modifiedValidCompanyKey = validCompanyKey.Replace(updatedNode.Code, oldParentNode.Code);

                                result.EdgesToDelete.Add(new KeyValuePair<string, string>(validCompanyKey, modifiedValidCompanyKey));

                                result.FinalModifiedKeys.Add(modifiedValidCompanyKey);
                            }

                            if (!isNewParentRoot)
                            {
                                var modifiedValidCompanyKey = validCompanyKey.Replace(updatedNode.Code, newParentNode.Code);

                                result.EdgesToAdd.Add(new KeyValuePair<string, string>(validCompanyKey, modifiedValidCompanyKey));

                                result.FinalModifiedKeys.Add(modifiedValidCompanyKey);
                            }
                        }

                        break;
                    case CompanyType.Company:
                        if (!isParentRoot)
                        {
                            result.EdgesToDelete.Add(new KeyValuePair<string, string>(updatedNode.Code, oldParentNode.Code));
                            result.FinalModifiedKeys.Add(oldParentNode.Code);
                        }

                        if (!isNewParentRoot)
                        {
                            result.EdgesToAdd.Add(new KeyValuePair<string, string>(updatedNode.Code, newParentNode.Code));
                            result.FinalModifiedKeys.Add(newParentNode.Code);
                        }

                        break;
                }
            }
            // The shared tree entry is added even for special group trees, and even when every
            // pair was skipped. A parent shared by several pairs appears in ModifiedNodes once per
            // pair.
            result.TreeRecalculationModels.Add(treeRecalculationModel);
            return result;
        }

        #endregion
    }
}
