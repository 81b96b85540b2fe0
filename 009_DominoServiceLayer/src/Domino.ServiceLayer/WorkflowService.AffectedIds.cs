/*
 * Recalculates the variance-type adjustment items among the adjustments named in the recalculation
 * model and returns their ids. Each recalculated item is recorded as a modified key on the model
 * and queued as a node update on its tree's recalculation model. All changes are committed once,
 * at the end.
 */
using System;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.Utility;
using Domino.ViewModels;
using MongoDB.Bson;
using Domino.Cache;
using System.Collections.Generic;
using SelectItem = Domino.ViewModels.SelectItem;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        private async Task<List<int>> GetAffectedIdsAsync(RecalculationModel model)
        {
            var allAdjustmentItems = adjustmentItemService.GetAdjustmentsItems(model.AdjustmentIdList);
            // Only variance items are recalculated; the other loaded items still serve as inputs
            // through requiredAdjustments below.
            var adjustmentItemsWithFormula = allAdjustmentItems.Where(p => p.AdjustmentItemType == AdjustmentItemType.Variance).ToList();
            var adjustmentItemIds = adjustmentItemsWithFormula.Select(q => q.Id).ToList();

            if (adjustmentItemsWithFormula.Any())
            {
                foreach (var adjustmentItem in adjustmentItemsWithFormula)
                {
                    var treeOfThisNode =
                        model.TreeRecalculationModels.FirstOrDefault(p => p.TreeId == adjustmentItem.TreeId);

                    var node = await nodeService
                        .GetNodeAsync(adjustmentItem.NodeId, adjustmentItem.PeriodId);

                    // The inputs are every other adjustment of the same tree. The item itself is
                    // excluded, so it does not feed its own recalculation.
                    var requiredAdjustments = allAdjustmentItems.Where(p => p.TreeId == adjustmentItem.TreeId && p.Id != adjustmentItem.Id)
                        .ToList();
                    nodeService.RecalculateVarianceAdjustmentItem(adjustmentItem, requiredAdjustments, node);

                    // When the item has a company, the key is the NodeAdjustment message built
                    // from the node code, the company id and FinalValue. Otherwise the key is the
                    // bare node code, or an empty string when the code is null.
                    model.FinalModifiedKeys.Add(adjustmentItem.CompanyId.HasValue
                        ? string.Format(Messages.NodeAdjustment, node.Code,
                            adjustmentItem.CompanyId.Value, FormulaValueSource.FinalValue)
                        : node.Code ?? string.Empty);
                    
                    // Var trees only collect node ids. Group companies queue updates keyed by
                    // company id, and all other cases queue updates keyed by balance sheet id,
                    // using 0 when there is none.
                    if (treeOfThisNode.TreeType == TreeType.Var)
                    {
                        treeOfThisNode.ModifiedNodes.Add(adjustmentItem.NodeId);
                    }
                    else if (model.CompanyType == CompanyType.Group)
                    {
                        treeOfThisNode.GroupNodeUpdates.Add(new SpGroupNodeUpdate
                        {
                            CompanyId = adjustmentItem.CompanyId.Value,
                            NodeId = adjustmentItem.NodeId
                        });
                    }
                    else
                    {
                        treeOfThisNode.CompanyNodeUpdates.Add(new SpCompanyNodeUpdate
                        {
                            SheetId = adjustmentItem.BalanceSheetId ?? 0,
                            NodeId = adjustmentItem.NodeId
                        });
                    }
                }

                // A single bulk commit runs after the loop, and only when at least one item was
                // recalculated.
                await unitOfWork.BulkCommitAsync();
            }

            // The ids were captured before the loop, so the list is empty when there are no
            // variance items.
            return adjustmentItemIds;
        }
    }
}
