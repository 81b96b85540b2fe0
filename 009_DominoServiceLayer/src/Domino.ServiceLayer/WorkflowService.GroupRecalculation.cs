/*
 * Recalculates formula-driven values for a company period and its consolidation group, reporting
 * which nodes and adjustment items changed. CompletionAfterOperation compares formula inputs
 * before and after a tree recalculation, optionally rebuilds the calculation graph, and applies
 * the caller's earlier steps plus newly derived steps. RecalculateGroupAsync decides whether a
 * group needs upward (equity) work, downward (archived) rollback, or, when no periods remain,
 * making all adjustments ineffective. It rechecks the process status between stages and returns
 * what it has so far once the status moves away from the expected one.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using KeyValuePair = Domino.ViewModels.KeyValuePair;
using Domino.ChartHandler;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        public async Task<RecalculationResultModel> CompletionAfterOperation(RecalculationModel recalculationModel)
        {
            RecalculationResultModel result = new RecalculationResultModel();

            // Loaded before any changes so UpdateCalculationGraph receives the pre-operation
            // graph.
            Graph<NodeFormulaModel> graph = await this.nodeService.GetCalculationGraph(recalculationModel.PeriodId, recalculationModel.CompanyId, recalculationModel.CompanyType);

            if (recalculationModel.ShouldCalculateVariance)
            {
                // Affected ids are collected before recalculation, so they reflect the state
                // before the trees change.
                result.UpdatedAdjustmentItems.AddRange(await this.GetAffectedIdsAsync(recalculationModel));
            }
            // Snapshots taken on both sides of RecalculateTreesAsync let the comparison find keys
            // whose formula inputs changed.
            List<KeyValuePair> usedValuesInFormulaBefore = await this.nodeService.GetUsedValuesInFormulasAsync(recalculationModel.PeriodId, recalculationModel.CompanyType);
            await this.RecalculateTreesAsync(recalculationModel);
            List<KeyValuePair> usedValuesInFormulaAfter = await this.nodeService.GetUsedValuesInFormulasAsync(recalculationModel.PeriodId, recalculationModel.CompanyType);

            recalculationModel.FinalModifiedKeys.AddRange(this.nodeService.CompareUsedValuesInFormulaAfterOperation(usedValuesInFormulaBefore, usedValuesInFormulaAfter));
            // Distinct removes keys already added by the caller that the comparison also reports.
            recalculationModel.FinalModifiedKeys = recalculationModel.FinalModifiedKeys.Distinct().ToList();

            if (recalculationModel.ShouldUpdateGraph)
            {
                await this.nodeService.UpdateCalculationGraph(graph, recalculationModel);
            }

            // Reloaded so the steps below are found on the graph as it stands after any update.
            graph = await this.nodeService.GetCalculationGraph(recalculationModel.PeriodId, recalculationModel.CompanyId, recalculationModel.CompanyType);
            recalculationModel.CalculationStepsAfter = this.nodeService.FindFormulasRecalculationSteps(graph, recalculationModel.FinalModifiedKeys, recalculationModel.CompanyType, recalculationModel.CompanyId);

            // CalculationStepsBefore is never set here and comes from the caller; if both step
            // sets are empty, nothing is applied and the result holds only the variance ids, if
            // any.
            if (recalculationModel.CalculationStepsAfter.Any() || recalculationModel.CalculationStepsBefore.Any())
            {
                InfoToCalculateModel infoToCalculateModel = new InfoToCalculateModel
                {
                    CompanyId = recalculationModel.CompanyId,
                    CompanyType = recalculationModel.CompanyType,
                    PeriodId = recalculationModel.PeriodId,
                    UserId = recalculationModel.UserId
                };
                if (recalculationModel.CompanyType == CompanyType.Parent)
                {
                    List<ConsolidatedPeriod> consolidatedPeriods = await this.periodService.GetConsolidatedPeriodsAsync(recalculationModel.PeriodId);
                    // ToDictionary throws if two consolidated periods share a CompanyId.
                    infoToCalculateModel.ConsolidatedPeriods = consolidatedPeriods.ToDictionary(x => x.CompanyId, y => y.CompanyPeriodId);
                    // Ownership percentages are requested for every item touched by either step
                    // set, as strings of ItemId.
                    List<string> nodeCodes = recalculationModel.CalculationStepsAfter.Values.SelectMany(x => x)
                        .Select(y => y.ItemId.ToString()).ToList();
                    nodeCodes.AddRange(recalculationModel.CalculationStepsBefore.Values.SelectMany(x => x).Select(y => y.ItemId.ToString()));
                    infoToCalculateModel.Ownerships = this.ownershipService.GetPercentages(recalculationModel.CompanyId,  recalculationModel.PeriodId, consolidatedPeriods, nodeCodes, recalculationModel.ReferencePeriod);
                }
                // Earlier steps run first so the later steps compute from values already corrected
                // for the pre-operation graph.
                await this.nodeService.ApplyRecalculationSteps(recalculationModel.CalculationStepsBefore, infoToCalculateModel);
                await this.nodeService.ApplyRecalculationSteps(recalculationModel.CalculationStepsAfter, infoToCalculateModel);

                // Node-formula steps report their TargetNode; every other formula type reports its
                // ItemId as an adjustment item.
                result.UpdatedNodes.AddRange(recalculationModel.CalculationStepsBefore.SelectMany(x => x.Value).Where(y => y.FormulaType == FormulaType.NodeFormula).Select(z => z.TargetNode));
                result.UpdatedNodes.AddRange(recalculationModel.CalculationStepsAfter.SelectMany(x => x.Value).Where(y => y.FormulaType == FormulaType.NodeFormula).Select(z => z.TargetNode));
                result.UpdatedAdjustmentItems.AddRange(recalculationModel.CalculationStepsBefore.SelectMany(x => x.Value).Where(y => y.FormulaType != FormulaType.NodeFormula).Select(z => z.ItemId));
                result.UpdatedAdjustmentItems.AddRange(recalculationModel.CalculationStepsAfter.SelectMany(x => x.Value).Where(y => y.FormulaType != FormulaType.NodeFormula).Select(z => z.ItemId));
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when the process status no longer equals currentstatus, when no
        /// period needs work, or when no periods remain after consolidation.
        /// </summary>
        public async Task<List<SpGroupNodeUpdate>> RecalculateGroupAsync(ProcessingUpdateModel setting, ProcessStatus currentstatus, ConsolidationProcessModel consolidationModel, List<Period> periodList)
        {
            var result = new List<SpGroupNodeUpdate>();

            if (processService.GetProcessStatus(setting.Id) != currentstatus)
            {
                return result;
            }

            var operationRequired = new
            {
                Up = GetEquityPeriodIds(consolidationModel.PeriodList),
                Down = GetArchivedPeriodIds(consolidationModel.PeriodList)
            };

            // Neither equity nor archived periods means there is nothing to recalculate.
            if (!CollectionHelpers.HasItems(operationRequired.Down) && !CollectionHelpers.HasItems(operationRequired.Up))
            {
                return result;
            }

            // With no periods left, the Calculation point is cleared, every adjustment of the
            // group period is made ineffective, and the point is set again.
            if (consolidationModel.PeriodCountAfter == 0)
            {
                if (processService.GetProcessStatus(setting.Id) != currentstatus)
                {
                    return result;
                }

                SetConsolidationPointStatus(setting, ConsolidationPoint.Calculation, false);

                await adjustmentService.IneffectiveAllAdjustmentsAsync(consolidationModel.GroupPeriodId);

                SetConsolidationPointStatus(setting, ConsolidationPoint.Calculation, true);

                return result;
            }

            if (CollectionHelpers.HasItems(operationRequired.Up))
            {
                // The Calculation point is cleared here and not restored in this method.
                SetConsolidationPointStatus(setting, ConsolidationPoint.Calculation, false);

                // Maps matching period ids to their CreatedByCategoryId; for example, an equity id
                // 5 whose period has CreatedByCategoryId 12 passes 12 on.
                var periodIds = periodList.Where(
                        period => operationRequired.Up.Contains(period.Id)).Select(period => period.CreatedByCategoryId)
                    .ToList();

                if (processService.GetProcessStatus(setting.Id) != currentstatus)
                {
                    return result;
                }

                result = await CreateGroupNodeUpdatesAsync(
                    consolidationModel,
                    periodIds,
                    setting,
                    currentstatus
                );
            }

            if (CollectionHelpers.HasItems(operationRequired.Down))
            {
                SetConsolidationPointStatus(setting, ConsolidationPoint.ProcessDown, false);

                var periodIds = periodList.Where(
                        period => operationRequired.Down.Contains(period.Id))
                    .Select(period => period.CreatedByCategoryId).ToList();

                // Returning here keeps any updates already produced by the upward stage.
                if (processService.GetProcessStatus(setting.Id) != currentstatus)
                {
                    return result;
                }
                // updatedGroupNodes is the same list as result, so rollback updates are appended
                // after the upward ones.
                var updatedGroupNodes = result;

                var resultDown = await CreateRollbackNodeUpdatesAsync(consolidationModel, periodIds, setting, currentstatus);

                updatedGroupNodes.AddRange(resultDown);

            }

            return result;

        }
    }
}
