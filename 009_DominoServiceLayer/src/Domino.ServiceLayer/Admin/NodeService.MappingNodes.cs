/*
 * Recalculates a period's mapping nodes one step at a time, sending each node formula to a sum,
 * range, variance or balance-variance calculation and then carrying the changes upward. The
 * active, effective adjustment items for the period are loaded once and shared by every step.
 * Caches are refreshed at the start of each step so it reads what earlier steps wrote. Each step's
 * changes are committed before ancestors or mapping flows are recalculated, and the period and
 * item caches are cleared once at the end.
 */
using Domino.DataLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels;
using AutoMapper.QueryableExtensions;
using Domino.CommonResource.Enums;
using System.Data.Entity;
using System.Threading.Tasks;
using Domino.Utility;
using Domino.DomainClasses;
using FluentValidation.Results;
using AutoMapper;
using Domino.FileStorage;


namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        #region helpers

        public async Task CalculateMappingNodesAsync(InfoToCalculateModel requestModel, Dictionary<int, List<NodeFormulaModel>> steps)
        {
            // The period must be present in periods, because a null result here would make the
            // next line throw.
            var period = periods.FirstOrDefault(x => x.Id == requestModel.PeriodId);
            // Takes the comparative periods with Order 1 and 2, and stores 0 when either one is
            // absent.
            requestModel.FirstComparativePeirod = period.ComparativePeriods.FirstOrDefault(x => x.Order == 1)?.Id ?? 0;
            requestModel.SecondComparativePeriod = period.ComparativePeriods.FirstOrDefault(x => x.Order == 2)?.Id ?? 0;

            // Keeps only items whose own state and whose parent adjustment's state are both Active
            // and not Ineffective. The list is materialized once and reused by every step and
            // formula below.
            var adjustmentItems = await this.adjustmentItems.Include(x => x.AdjustmentAutoItem)
                .Join(adjustments, adjustmentItem => adjustmentItem.AdjustmentId, adjustment => adjustment.Id, (adjustmentItem, adjustment) => new { adjustmentItem, adjustment })
                .Where(x => x.adjustment.PeriodId == requestModel.PeriodId && x.adjustment.StateType == StateType.Active && !x.adjustment.Ineffective && x.adjustmentItem.StateType == StateType.Active &&
                !x.adjustmentItem.Ineffective).Select(y => y.adjustmentItem).ToListAsync();

            // Maps each tree id that appears in the items to its tree type, so later code can
            // choose between ancestor recalculation and a mapping-flow refresh.
            var treeTypes = GetTreeTypes(adjustmentItems.Select(x => x.TreeId).Distinct().ToList(), requestModel.PeriodId);

            foreach (var step in steps)
            {
                // Reloads cached node values on every step, so a step sees the values written and
                // committed by the previous one.
                await AddOrUpdateCachedNodeValuesAsync(requestModel.PeriodId, requestModel.CompanyType);

                // Since the whole calculation process is including the whole worksheet
                // we need to make sure no inprogress request can have old data for the rest of the process
                await AddOrUpdateCachedWorksheetAsync(requestModel.PeriodId, requestModel.CompanyType);

                // Collected per step and consumed after this step's commit. Nodes go to ancestor
                // recalculation and adjustment items go to tree-based refresh.
                var nodesToRecalc = new List<NodeViewModel>();
                var adjItemsToRecalc = new List<AdjustmentItem>();

                foreach (var mappingNode in step.Value)
                {
                    var node = await GetNodeAsync(mappingNode.TargetNode, requestModel.PeriodId);

                    switch (mappingNode.FormulaType)
                    {
                        // Sum nodes are recalculated directly and always queued for ancestor
                        // recalculation.
                        case FormulaType.Sum:
                            await CalculateNodeAsync(node, requestModel);
                            nodesToRecalc.Add(node);
                            break;
                        case FormulaType.Range:
                            {
                                // The target node id is matched against TreeId, and only the first
                                // matching item is used. With no match the formula is skipped and
                                // nothing is queued.
                                var adjustmentItem = adjustmentItems.FirstOrDefault(x => x.TreeId == mappingNode.TargetNode);
                                if (adjustmentItem != null)
                                {
                                    await CalculateAdjustmentItemAsync(node, requestModel, adjustmentItem);
                                    adjItemsToRecalc.Add(adjustmentItem);
                                }
                                break;
                            }

                        case FormulaType.Variance:
                            {
                                var adjustmentItem = adjustmentItems.FirstOrDefault(x => x.TreeId == mappingNode.TargetNode);
                                if (adjustmentItem != null)
                                {
                                    // The variance item is recalculated against every other loaded
                                    // item outside its own tree. Items that share its TreeId are
                                    // excluded along with it.
                                    var effectiveItems = adjustmentItems.Where(x => x.TreeId != adjustmentItem.TreeId).ToList();
                                    RecalculateVarianceAdjustmentItem(adjustmentItem, effectiveItems, node);
                                    adjItemsToRecalc.Add(adjustmentItem);
                                }
                                break;
                            }

                        case FormulaType.Calculate:
                            {
                                var adjustmentItem = adjustmentItems.FirstOrDefault(x => x.TreeId == mappingNode.TargetNode);
                                if (adjustmentItem != null)
                                {
                                    // After the balance variance is applied, Team trees are
                                    // refreshed through their adjustment item and all other trees
                                    // through ancestor recalculation. The node must be a
                                    // NodeAddModel, or the cast throws.
                                    ApplyBalanceVariance(adjustmentItem, node, requestModel.CompanyType, requestModel.CompanyId);
                                    if (((NodeAddModel)node).TreeType == TreeType.Team)
                                    { adjItemsToRecalc.Add(adjustmentItem); }
                                    else
                                    { nodesToRecalc.Add(node); }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }

                // Commits this step's changes before the ancestor and flow recalculations below
                // run.
                await unitOfWork.BulkCommitAsync();

                if (nodesToRecalc.HasItems())
                {
                    // Nodes without a parent are dropped, and one ancestor recalculation runs per
                    // parent. For example, nodes 5 and 6 under parent 2 and node 7 under parent 3
                    // give two calls.
                    var groupingNode = nodesToRecalc.Where(x => x.ParentId.HasValue).GroupBy(x => x.ParentId).ToList();

                    foreach (var groupNodeByParentId in groupingNode)
                    {
                        var nodeIds = groupNodeByParentId.Select(x => x.Id).ToList();
                        await CalculateGroupNodeAncestorsAsync(nodeIds, groupNodeByParentId.Key.Value, requestModel.PeriodId);
                    }
                }

                // Refresh mapping flows after calculation has finished 
                // range would be part of mapping flows
                if (adjItemsToRecalc.HasItems())
                {
                    // Groups items by tree. A tree id missing from treeTypes yields a default
                    // pair, and its Value decides the branch.
                    var groupingItems = adjItemsToRecalc.GroupBy(x => x.TreeId).ToList();

                    foreach (var grouping in groupingItems)
                    {
                        if (treeTypes.FirstOrDefault(x => x.Key == grouping.Key).Value == TreeType.Hierarchy)
                        {
                            var nodeIds = grouping.Select(x => x.NodeId).ToList();
                            // For hierarchy trees, the tree id is passed as the starting id for
                            // ancestor recalculation.
                            await CalculateGroupNodeAncestorsAsync(nodeIds, grouping.Key, requestModel.PeriodId);
                        }
                        else
                        {
                            var model = new WorksheetUpdateModel
                            {
                                CompanyType = requestModel.CompanyType,
                                CreatedByCategoryId = requestModel.CompanyId,
                                CreatedByUserId = requestModel.UserId,
                                PeriodId = requestModel.PeriodId,
                                TreeId = grouping.Key,
                            };

                            if (requestModel.CompanyType == CompanyType.Group)
                            {
                                // Group companies send a value of Creditor minus Debtor, so
                                // creditor 100 and debtor 40 send 60. A null CompanyId becomes 0.
                                model.GroupNodeUpdates = grouping.Select(x => new SpGroupNodeUpdate
                                {
                                    NodeId = x.NodeId,
                                    CompanyId = x.CompanyId.GetValueOrDefault(),
                                    BalanceSheetId = x.BalanceSheetId,
                                    Value = x.Creditor - x.Debtor
                                }).ToList();
                            }
                            else
                            {
                                // Company updates carry only identifiers, and a null sheet or
                                // company id becomes 0.
                                model.CompanyNodeUpdates = grouping.Select(x => new SpCompanyNodeUpdate
                                {
                                    CompanyId = x.CompanyId.GetValueOrDefault(),
                                    NodeId = x.NodeId,
                                    SheetId = x.BalanceSheetId.GetValueOrDefault()
                                }).ToList();
                            }
                            await RefreshMappingNodeFlowsAsync(model);
                        }
                    }
                }
            }

            // Runs once after all steps rather than per step, so later requests reload the period
            // and item data.
            cacheProvider.ClearCache(FormatPeriodKey(requestModel.PeriodId));
            cacheProvider.ClearCache(FormatItemKey(requestModel.PeriodId));
        }
        #endregion
    }
}
