/*
 * Builds recalculation requests for adjustment items that are added, updated or deleted, and
 * provides node lookups scoped to one period. Each builder fills one RecalculationModel: its flags
 * come from the adjustment item type, and it holds a single TreeRecalculationModel for the
 * adjustment's tree. The builder records the affected node's key and id, reading the node through
 * GetNodeAsync for the period. A group company's key combines node code, company id and the
 * final-value marker; any other company type uses the bare code. Operating-expense trees also get
 * a group or company node update entry. GetNodesPathByKeyGuidAsync keeps only the deepest of the
 * requested nodes and records their ancestors on each survivor.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class NodeService:INodeService
    {
        /// <summary>
        /// Filters the whole period's node list in memory. Codes with no matching node are ignored,
        /// and an empty code list yields an empty result.
        /// </summary>
        public async Task<List<NodeViewModel>> GetNodesByCodes(List<string> codes, int periodId)
        {
            return (await GetAllNodesOfPeriodAsync(periodId)).Where(n => codes.Contains(n.Code)).ToList();
        }
        public async Task<List<NodeViewModel>> GetAllNodesByNodeTypes(List<int> nodeTypes, int periodId)
        {
            // Compares the node type enum as an int against the given list, so callers pass
            // numeric enum values.
            return (await GetAllNodesOfPeriodAsync(periodId)).Where(n => nodeTypes.Contains((int)n.NodeType)).ToList();
        }
        /// <summary>
        /// Flags follow the item type. For example, a Data item gives no variance but does run
        /// balance, loop check and graph update. A Manual item gives variance and balance but no
        /// loop check or graph update. A Percentage item skips balance.
        /// </summary>
        public async Task<RecalculationModel> AddAdjustmentCalculationModel(AdjustmentItemAddModel item, Adjustment adjustment)
        {
            var recalculationModel = new RecalculationModel()
            {
                PeriodId = item.PeriodId,
                ReferencePeriod = item.ReferencePeriod,
                CompanyId = item.CreatedByCategoryId,
                CompanyType = item.CompanyType,
                UserId = item.CreatedByUserId,
                ShouldCalculateVariance = item.AdjustmentItemType != AdjustmentItemType.Data,
                ShouldCalculateBalance = item.AdjustmentItemType != AdjustmentItemType.Percentage,
                ShouldCheckForLoop = item.AdjustmentItemType != AdjustmentItemType.Manual && item.AdjustmentItemType != AdjustmentItemType.Validation,
                ShouldUpdateGraph = item.AdjustmentItemType != AdjustmentItemType.Manual && item.AdjustmentItemType != AdjustmentItemType.Validation
            };
            // The model carries the item's AdjustmentId, which ties the recalculation back to its
            // adjustment.
            recalculationModel.AdjustmentIdList.Add(item.AdjustmentId);

            var treeRecalculation = new TreeRecalculationModel();
            treeRecalculation.TreeType = adjustment.TreeType;
            treeRecalculation.TreeId = adjustment.TreeId;

            var node = await GetNodeAsync(item.NodeId, item.PeriodId);
            // When CompanyType is Group, CompanyId must have a value, because Nullable.Value
            // throws InvalidOperationException on null. For other company types a null node code
            // becomes an empty key.
            var changedKey = item.CompanyType != CompanyType.Group ?
                node.Code ?? string.Empty : string.Format(FormulaValueSource.NodeIdCompanyFormat, node.Code, item.CompanyId.Value, FormulaValueSource.FinalValue);
            recalculationModel.FinalModifiedKeys.Add(changedKey);
            // The key goes into FinalModifiedKeys and the node id into ModifiedNodes, so both the
            // value layer and the tree layer know which node changed.
            treeRecalculation.ModifiedNodes.Add(item.NodeId);

            // A new item only adds formulas; nothing is listed for deletion.
            recalculationModel.FormulasToAdd = BuildNodeFormulaModels(item);

            if (adjustment.TreeType == TreeType.OperatingExpenses)
            {
                if(item.CompanyType == CompanyType.Group)
                {
                    // Group entries are keyed by company and node.
                    treeRecalculation.GroupNodeUpdates.Add(new SpGroupNodeUpdate()
                    {
                        CompanyId= item.CompanyId.Value,
                        NodeId = item.NodeId
                    });
                }
                else
                {

                    // Company entries are keyed by balance sheet and node. A missing
                    // BalanceSheetId is sent as 0.
                    treeRecalculation.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate()
                    {
                        SheetId = item.BalanceSheetId ?? 0,
                        NodeId = item.NodeId
                    });
                }
            }

            recalculationModel.TreeRecalculationModels.Add(treeRecalculation);
            return recalculationModel;
        }
        public async Task<RecalculationModel> UpdateAdjustmentCalculationModel(AdjustmentItemViewModel newItem, AdjustmentItem itemEntity, Adjustment adjustment)
        {
            

            // The item counts as "moved" when its stored NodeId or CompanyId differs from the new
            // one. Balance recalculation and the before-step snapshot depend on a move. A
            // Percentage item also needs loop checks and a graph update only when moved. Formula
            // and Data items always get both.
            var recalculationModel = new RecalculationModel()
            {
                PeriodId = newItem.PeriodId,
                ReferencePeriod = newItem.ReferencePeriod,
                CompanyId = newItem.CreatedByCategoryId,
                CompanyType = newItem.CompanyType,
                UserId = newItem.CreatedByUserId,

                ShouldCalculateVariance = newItem.AdjustmentItemType != AdjustmentItemType.Data,
                ShouldCalculateBalance = (itemEntity.NodeId != newItem.NodeId || itemEntity.CompanyId != newItem.CompanyId) && newItem.AdjustmentItemType != AdjustmentItemType.Percentage,
                ShouldCheckForLoop = newItem.AdjustmentItemType == AdjustmentItemType.Formula
                || (newItem.AdjustmentItemType == AdjustmentItemType.Percentage && (itemEntity.NodeId != newItem.NodeId || itemEntity.CompanyId != newItem.CompanyId))
                || newItem.AdjustmentItemType == AdjustmentItemType.Data,
                ShouldUpdateGraph = newItem.AdjustmentItemType == AdjustmentItemType.Formula
                || (newItem.AdjustmentItemType == AdjustmentItemType.Percentage && (itemEntity.NodeId != newItem.NodeId || itemEntity.CompanyId != newItem.CompanyId))
                || newItem.AdjustmentItemType == AdjustmentItemType.Data,
                ShouldGetCalculationStepBefore = (itemEntity.NodeId != newItem.NodeId || itemEntity.CompanyId != newItem.CompanyId)
            };
            // This model uses adjustment.Id, while the add and delete builders use the item's
            // AdjustmentId.
            recalculationModel.AdjustmentIdList.Add(adjustment.Id);



            var treeRecalculation = new TreeRecalculationModel();
            treeRecalculation.TreeType = adjustment.TreeType;
            treeRecalculation.TreeId = adjustment.TreeId;

            // On a move, the old location must be recalculated too. Its key goes into
            // InitialModifiedKeys rather than FinalModifiedKeys.
            if ((itemEntity.NodeId != newItem.NodeId || itemEntity.CompanyId != newItem.CompanyId))
            {
                // Reads the old node with the new period id. The key format also takes the new
                // item's company type, while the company id comes from the stored entity.
                var node = await GetNodeAsync(itemEntity.NodeId, newItem.PeriodId);
                var changedKey = newItem.CompanyType != CompanyType.Group ?
                    node.Code ?? string.Empty : string.Format(FormulaValueSource.NodeIdCompanyFormat, node.Code, itemEntity.CompanyId.Value, FormulaValueSource.FinalValue);
                recalculationModel.InitialModifiedKeys.Add(changedKey);
                treeRecalculation.ModifiedNodes.Add(itemEntity.NodeId);

                if (adjustment.TreeType == TreeType.OperatingExpenses)
                {
                    if (newItem.CompanyType == CompanyType.Group)
                    {
                        treeRecalculation.GroupNodeUpdates.Add(new SpGroupNodeUpdate()
                        {
                            CompanyId = itemEntity.CompanyId.Value,
                            NodeId = itemEntity.NodeId
                        });
                    }
                    else
                    {

                        // Uses the stored entity's BalanceSheetId, so the update targets the sheet
                        // the item was on before the change.
                        treeRecalculation.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate()
                        {
                            SheetId = itemEntity.BalanceSheetId ?? 0,
                            NodeId = itemEntity.NodeId
                        });
                    }
                }
            }

            // Rebuilds a view model from the stored entity so its formulas can be listed for
            // deletion. The new CompanyType is set on it, so old and new formula lists are built
            // under the same company type.
            var newViewModel = mapper.Map<AdjustmentItemViewModel>(itemEntity);
            newViewModel.CompanyType = newItem.CompanyType;

            var newNode = await GetNodeAsync(newItem.NodeId, newItem.PeriodId);
            var newChangedKey = newItem.CompanyType != CompanyType.Group ?
                newNode.Code ?? string.Empty : string.Format(FormulaValueSource.NodeIdCompanyFormat, newNode.Code, newItem.CompanyId.Value, FormulaValueSource.FinalValue);
            recalculationModel.FinalModifiedKeys.Add(newChangedKey);
            // When nothing moved, this adds the same node id that the old location would have
            // used, so ModifiedNodes holds just one id. After a move it holds two, old then new.
            treeRecalculation.ModifiedNodes.Add(newItem.NodeId);

            // Old formulas are removed and new ones added, so an unchanged formula appears in both
            // lists.
            recalculationModel.FormulasToDelete = BuildNodeFormulaModels(newViewModel);
            recalculationModel.FormulasToAdd = BuildNodeFormulaModels(newItem);

            if (adjustment.TreeType == TreeType.OperatingExpenses)
            {
                if (newItem.CompanyType == CompanyType.Group)
                {
                    treeRecalculation.GroupNodeUpdates.Add(new SpGroupNodeUpdate()
                    {
                        CompanyId = newItem.CompanyId.Value,
                        NodeId = newItem.NodeId
                    });
                }
                else
                {

                    treeRecalculation.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate()
                    {
                        SheetId = newItem.BalanceSheetId ?? 0,
                        NodeId = newItem.NodeId
                    });
                }
            }

            recalculationModel.TreeRecalculationModels.Add(treeRecalculation);
            return recalculationModel;
        }
        public async Task<RecalculationModel> CreateDeleteAdjustmentCalculationModelAsync(AdjustmentItem item, int referencePeriodId, CompanyType companyType, string userId, Adjustment adjustment)
        {
            // Deletion always runs balance and the before-step snapshot, and never runs variance,
            // loop checks or graph updates. PeriodId is the reference period passed in;
            // ReferencePeriod is left unset.
            var recalculationModel = new RecalculationModel()
            {
                PeriodId = referencePeriodId,
                CompanyId = item.CreatedByCategoryId,
                CompanyType = companyType,
                UserId = item.CreatedByUserId,

                ShouldCalculateVariance = false,
                ShouldCalculateBalance = true,
                ShouldCheckForLoop = false,
                ShouldUpdateGraph = false,
                ShouldGetCalculationStepBefore = true
            };
            recalculationModel.AdjustmentIdList.Add(item.AdjustmentId);

            var treeRecalculation = new TreeRecalculationModel();
            treeRecalculation.TreeType = adjustment.TreeType;
            treeRecalculation.TreeId = adjustment.TreeId;

            var node = await GetNodeAsync(item.NodeId, referencePeriodId);
            // The company type comes from the caller rather than from the stored item, and it
            // decides both the key format and which node update entry is added.
            var changedKey = companyType != CompanyType.Group ?
                node.Code ?? string.Empty : string.Format(FormulaValueSource.NodeIdCompanyFormat, node.Code, item.CompanyId.Value, FormulaValueSource.FinalValue);
            // The deleted item's key goes into FinalModifiedKeys, as in the add case.
            recalculationModel.FinalModifiedKeys.Add(changedKey);
            treeRecalculation.ModifiedNodes.Add(item.NodeId);

            if (adjustment.TreeType == TreeType.OperatingExpenses)
            {
                if (companyType == CompanyType.Group)
                {
                    treeRecalculation.GroupNodeUpdates.Add(new SpGroupNodeUpdate()
                    {
                        CompanyId = item.CompanyId.Value,
                        NodeId = item.NodeId
                    });
                }
                else
                {

                    treeRecalculation.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate()
                    {
                        SheetId = item.BalanceSheetId ?? 0,
                        NodeId = item.NodeId
                    });
                }
            }

            recalculationModel.TreeRecalculationModels.Add(treeRecalculation);
            return recalculationModel;
        }

        public async Task<List<NodePathViewModel>> GetNodesPathByKeyGuidAsync(List<int> nodeIdList, int periodId)
        {

            var nodeList = await GetAllNodesOfPeriodAsync(periodId);
            nodeList = nodeList.Where(n => nodeIdList.Contains(n.Id)).ToList();

            // Sorting by path puts each prefix path before the longer paths that start with it. An
            // ancestor's list is therefore usually filled before its descendants copy it.
            var allParentNodePaths = nodeList.Select(n => new NodePathViewModel()
            {
                Path = n.Path,
                Id = n.Id,
                Code = n.Code
            }).OrderBy(n => n.Path).ToList();

            var excludedParents = new HashSet<NodePathViewModel>();

            for (int i = 0; i < allParentNodePaths.Count; i++)
            {
                for (int j = 0; j < allParentNodePaths.Count; j++)
                {
                    // Any node whose path is a string prefix of another requested node's path is
                    // treated as its ancestor. The descendant collects the ancestor's id and the
                    // ids already gathered on that ancestor, and the ancestor is marked for
                    // removal. Example: for A, A/B and A/B/C, A/B gathers [A]. A/B/C then gathers
                    // A, then A/B plus A/B's [A], giving [A, A/B, A]. Only A/B/C remains.
                    if (i != j && allParentNodePaths[i].Path.StartsWith(allParentNodePaths[j].Path))
                    {
                        allParentNodePaths[i].IdSourcingList.Add(allParentNodePaths[j].Id);
                        allParentNodePaths[i].IdSourcingList.AddRange(allParentNodePaths[j].IdSourcingList);
                        excludedParents.Add(allParentNodePaths[j]);
                    }
                }
            }

            // Only nodes that are not a path prefix of another requested node are returned. Their
            // IdSourcingList can contain an id more than once.
            allParentNodePaths.RemoveAll(excludedParents.Contains);
            return allParentNodePaths;
        }

    }
}
