/*
 * Prepares and runs the recalculation work around period copying, consolidation final calculations
 * and consolidation rollback. PreparationForPeriodCopy gathers exclusions and base-period formulas
 * into the copy model's RecalculationModel. It then passes that model to
 * PreparationBeforeOperation, which checks the calculation graph for loops and can store
 * recalculation steps on the model. Formulas that this check reports as duplicated are moved to
 * the exclusion lists and dropped from FormulasToAdd. The consolidation methods read the process
 * status before and after each awaited lookup, stop as soon as it differs from the expected
 * status, and report progress through SetConsolidationPointStatus.
 */
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        #region Recalculation

        /// <summary>
        /// Validates a recalculation and can fill model.CalculationStepsBefore. The returned list
        /// holds only loop-check errors.
        /// </summary>
        public async Task<List<ErrorMessage>> PreparationBeforeOperation(RecalculationModel model)
        {
            var errors = new List<ErrorMessage>();

            // With both flags off there is nothing to check, so no graph is loaded.
            if (!model.ShouldCheckForLoop && !model.ShouldGetCalculationStepBefore)
                return errors;

            if (model.ShouldCheckForLoop)
            {
                Graph<NodeFormulaModel> graph =
                    await nodeService.GetCalculationGraph(model.PeriodId, model.CompanyId,
                        model.CompanyType);

                errors = await nodeService.CheckLoopInGraph(graph, model);
            }

            // A loop found in the graph returns here, before any steps are computed, so
            // CalculationStepsBefore is left untouched whenever errors are returned.
            if (errors.Any())
                return errors;

            if (model.ShouldGetCalculationStepBefore)
            {
                // The graph is fetched again rather than reused, so this branch also works when
                // the loop check was skipped.
                var graph =  await nodeService.GetCalculationGraph(model.PeriodId, model.CompanyId, model.CompanyType);
                // Steps are derived from InitialModifiedKeys only and come back keyed by an int,
                // with a list of formulas per key.
                model.CalculationStepsBefore = nodeService.FindFormulasRecalculationSteps(graph, model.InitialModifiedKeys,
                    model.CompanyType, model.CompanyId);
            }

            return errors;
        }


        /* Copy Formulas of the Base Period to Destination Period */
        private async Task PreparationForPeriodCopy(PeriodCopyModel model)
        {
            var periodItems = model.PeriodItems;
            // Item1 holds excluded tree ids and Item2 holds excluded nodes as SelectItems. A
            // missing destination period id falls back to 0 through GetValueOrDefault.
            Tuple<List<int>, List<SelectItem>> exclusions = treeService.GetCopyExclusions(model.BasePeriodId, model.DestinationPeriodId.GetValueOrDefault());
            model.ExcludedTrees = exclusions.Item1;
            model.ExcludedNodes = exclusions.Item2;
            // Node ids are parsed from each SelectItem's Text, so a non-numeric Text makes
            // int.Parse throw here.
            model.ExcludedNodeIdList = exclusions.Item2.Select(x => int.Parse(x.Text)).ToList();
            // The recalculation targets the destination period, since the formulas are copied into
            // it.
            model.RecalculationModel.PeriodId = model.DestinationPeriodId.GetValueOrDefault();
            model.RecalculationModel.CompanyId = model.CompanyId;
            model.RecalculationModel.CompanyType = model.CompanyType;
            model.RecalculationModel.UserId = model.UserId;

            List<NodeFormulaModel> formulas = new List<NodeFormulaModel>();
            bool shouldCopyRepetitiveFormula = periodItems.Contains(PeriodItems.RepetitiveFormula);
            bool isCopyConsolidationAdjustments = periodItems.Contains(PeriodItems.Consolidation);
            bool shouldDeleteDestinationPeriodCalculationResults = periodItems.Contains(PeriodItems.MappingScript);

            if (shouldCopyRepetitiveFormula || isCopyConsolidationAdjustments)
            {
                // Formulas are read from the base period. When neither flag is set the list stays
                // empty and no loop check is requested.
                formulas = await nodeService.GetActiveFormulasOfPeriodAsync(model.BasePeriodId);
                if (isCopyConsolidationAdjustments)
                {
                    model.ExcludedAdjustmentItems.AddRange(adjustmentService.FindExcludedBalanceAdjustmentItems(model.DestinationPeriodId.GetValueOrDefault(), model.CompanyType, formulas));
                    // The excluded balance adjustment items are recorded first, then only
                    // NodeFormula entries are kept for a consolidation copy.
                    formulas.RemoveAll(x => x.FormulaType != FormulaType.NodeFormula);
                }
                // Item1 holds adjustment item ids and Item2 holds node SelectItems whose formulas
                // touch excluded nodes. Both are matched against ItemId by string comparison.
                var result = treeService.GetFormulasWithExcludedNodes(formulas, exclusions.Item2, model.CompanyType);
                if (result.Item1.Any())
                {
                    model.ExcludedAdjustmentItems.AddRange(result.Item1);
                    // For example, an Item1 value of 42 removes every formula whose ItemId prints
                    // as "42".
                    formulas.RemoveAll(x => result.Item1.Select(f => f.ToString()).Contains(x.ItemId.ToString()));
                }
                if (result.Item2.Any())
                {
                    model.ExcludedNodeFormulas.AddRange(result.Item2);
                    foreach (var item in result.Item2)
                        formulas.RemoveAll(x => x.ItemId.ToString() == item.Value.ToString());
                }

                // On an override copy that includes mapping scripts, every active NodeFormula of
                // the destination period is queued for deletion.
                if(shouldDeleteDestinationPeriodCalculationResults && model.PeriodCopyType==PeriodCopyType.Override)
                {
                    List<NodeFormulaModel> destinationPeriodFormulas = await nodeService.GetActiveFormulasOfPeriodAsync(model.DestinationPeriodId.GetValueOrDefault());
                    List<NodeFormulaModel> destinationPeriodCalculationTargets = destinationPeriodFormulas.Where(x => x.FormulaType == FormulaType.NodeFormula).ToList();
                    model.RecalculationModel.FormulasToDelete.AddRange(destinationPeriodCalculationTargets);
                }
            }

            model.RecalculationModel.ShouldCheckForLoop = formulas.Any();
            model.RecalculationModel.ShouldUpdateGraph = formulas.Any();
            // This snapshot of the formulas being added is used at the end to tell which
            // FormulasToAdd entries came from this call.
            var addedFormulas = formulas.ToList();
            model.RecalculationModel.FormulasToAdd.AddRange(addedFormulas);

            // Only ShouldCheckForLoop is set here, so steps are computed only if
            // ShouldGetCalculationStepBefore was already set on the model.
            var validationErrorList = await PreparationBeforeOperation(model.RecalculationModel);
            if (validationErrorList.Any())
            {
                foreach (var error in validationErrorList)
                {
                    // Only errors carrying a key-value that equals "duplicated" lead to an
                    // exclusion. Other errors are neither acted on nor returned by this method.
                    var keyValue = error.KeyValues.FirstOrDefault(key => key.Equals("duplicated"));
                    if (keyValue != null)
                    {
                        // A value such as "12_A" becomes a node-formula exclusion with Value 12
                        // and Text "A". A value without an underscore is parsed whole as an
                        // adjustment item id.
                        if (keyValue.Value.Contains("_"))
                        {
                            var splitValues = keyValue.Value.Split('_');

                            var node = new SelectItem()
                            {
                                Text = splitValues[1],
                                Value = int.Parse(splitValues[0])
                            };

                            model.ExcludedNodeFormulas.Add(node);
                            formulas.RemoveAll(x => x.ItemId.ToString() == node.Value.ToString());
                        }
                        else
                        {
                            var item = int.Parse(keyValue.Value);
                            model.ExcludedAdjustmentItems.Add(item);
                            formulas.RemoveAll(x => x.ItemId.ToString() == item.ToString());
                        }
                    }
                }
            }
            /* Recheck formulas now, after possible exclusions  */
            model.RecalculationModel.ShouldCheckForLoop = formulas.Any();
            // The loop check is not repeated after the exclusions; the flags are only recomputed
            // from the formulas that remain.
            model.RecalculationModel.ShouldUpdateGraph = formulas.Any();
            // Only instances added by this call and later excluded are removed, so entries the
            // caller placed earlier stay. With formulas 5 and 7 added and 7 reported duplicated,
            // only 5 remains from this call.
            model.RecalculationModel.FormulasToAdd.RemoveAll(x => addedFormulas.Contains(x) && !formulas.Contains(x));

        }


        #endregion

        #region Calculations

        /// <summary>
        /// Applies already computed steps to the given period and company. A null dictionary means
        /// there is nothing to apply.
        /// </summary>
        private async Task SaveNodeFormulasAsync(Dictionary<int, List<NodeFormulaModel>> calculationStepsBefore, int periodId, int companyId, CompanyType companyType, string userId)
        {
            if (calculationStepsBefore == null)
                return;

            InfoToCalculateModel info = new InfoToCalculateModel
            {
                PeriodId = periodId,
                CompanyId = companyId,
                CompanyType = companyType,
                UserId = userId
            };

            await nodeService.ApplyRecalculationSteps(calculationStepsBefore, info);
        }

        public async Task ApplyConsolidationCalculationSteps(Dictionary<int, List<NodeFormulaModel>> calculationStepsBefore, ProcessingUpdateModel processingUpdateModel,
            ProcessStatus runningStatus, ConsolidationProcessModel model)
        {
            // Null steps skip the whole stage, including all status updates.
            if (calculationStepsBefore == null)
                return;

            // The stage runs only while the process still has runningStatus; any other status ends
            // it without an error.
            if (processService.GetProcessStatus(processingUpdateModel.Id) != runningStatus)
                return;

            // False marks the point as started but not finished. The same call with true closes it
            // at the end.
            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.RunningFinalCalculations, false);
            // Final calculations run as a group: CreatedByCategoryId serves as the company and
            // GroupPeriodId as the period.
            InfoToCalculateModel infoToCalculateModel = new InfoToCalculateModel
            {
                PeriodId = model.GroupPeriodId,
                CompanyId = model.CreatedByCategoryId,
                CompanyType = CompanyType.Group,
                UserId = model.CreatedByUserId
            };

            // Flattens the ItemId of every formula across all steps into strings, limiting the
            // ownership lookup to those items.
            var keyValues = calculationStepsBefore.Values.SelectMany(item => item).ToList().Select(item => item.ItemId.ToString()).ToList();
            var consolidatedPeriods = await periodService.GetConsolidatedPeriodsAsync(model.GroupPeriodId);
            /* Check process status again when getting results from database */
            if (processService.GetProcessStatus(processingUpdateModel.Id) != runningStatus)
                return;
            // ToDictionary throws if two consolidated periods share a CompanyId.
            infoToCalculateModel.ConsolidatedPeriods =
                consolidatedPeriods.ToDictionary(x => x.CompanyId, x => x.CompanyPeriodId);
            infoToCalculateModel.Ownerships = ownershipService.GetPercentages(model.CreatedByCategoryId, model.GroupPeriodId, consolidatedPeriods, keyValues, model.ReferencePeriodId);
            /* Check process status again when getting results  */
            if (processService.GetProcessStatus(processingUpdateModel.Id) != runningStatus)
                return;
            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.RunningFinalCalculations, false);
            await nodeService.ApplyRecalculationSteps(calculationStepsBefore, infoToCalculateModel);
            // Percent reaches 100 only after the steps have been applied.
            processingUpdateModel.Percent = 100;
            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.RunningFinalCalculations, true);
        }

        /// <summary>
        /// Builds a ConsolidationRunner for the given rollback point and runs it, but only while
        /// the process is in Reverting status.
        /// </summary>
        public async Task RollbackConsolidationAsync(ConsolidationPoint point, ProcessingUpdateModel processingUpdateModel, ConsolidationProcessModel model)
        {
            var runner = new ConsolidationRunner
            {
                Point = point,
                Service = this,
                ProgressModel = processingUpdateModel
            };

            if (processService.GetProcessStatus(runner.ProgressModel.Id) != ProcessStatus.Reverting)
                return;

            // The first recorded error is kept before the list is cleared. It decides whether the
            // rollback is reported as plain or as after an error.
            runner.Error = runner.ProgressModel.Output.Errors.FirstOrDefault();
            runner.FailurePoint = runner.Error == null ? ConsolidationPoint.RollingBack : ConsolidationPoint.RollingBackAfterError;
            // Output and errors are replaced with empty lists, so the rollback reports its own
            // steps and errors from scratch.
            runner.ProgressModel.Output.Output = new List<ConsolidationProcessStep>();
            runner.ProgressModel.Output.Errors = new List<ErrorMessage>();
            SetConsolidationPointStatus(runner.ProgressModel, runner.FailurePoint, false);
            // Each period is copied with Step and InitialStep swapped. The runner therefore
            // receives the period's initial step as its current step and the reached step as its
            // initial one.
            runner.ProcessModel = new ConsolidationProcessModel
            {
                GroupPeriodId = model.GroupPeriodId,
                CreatedByCategoryId = model.CreatedByCategoryId,
                CreatedByUserId = model.CreatedByUserId,
                PeriodTitle = model.PeriodTitle,
                PeriodList = model.PeriodList.Select(period => new ConsolidatedPeriodModel { Id = period.Id, CompanyId = period.CompanyId, PeriodId = period.PeriodId, CompanyName = period.CompanyName, CompanyEnName = period.CompanyEnName, Exists = period.Exists, CompanyData = period.CompanyData, Step = period.InitialStep, InitialStep = period.Step }).ToList()
            };

            // RunAsync and Rollback are both handed to ExecuteHandler.TryExecuteAsync, which
            // decides when each one is called.
            await ExecuteHandler.TryExecuteAsync(runner.RunAsync, runner.Rollback);
        }

        #endregion
    }
}
