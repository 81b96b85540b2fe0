using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using ExcelDataReader;
using FluentValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Web;
using ExcelDataReader.Exceptions;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        /// <summary>
        /// For every tree with an affected file in the destination period, marks the involved
        /// adjustments ineffective and recalculates them. The resulting node updates and modified
        /// keys are then added to model.RecalculationModel.
        /// </summary>
        private async Task AfterCommit(PeriodCopyModel model)
        {
            var destinationPeriodId = model.DestinationPeriodId.Value;
            var treesWithEffectedFileRepository =
                mappingService.GetTreesWithEffectedFile(destinationPeriodId);

            //اگر هیچ درختی دارای خوشه گذار دائمی نبود
            var treeIdList = new List<int>();
            // The list is never empty; the same single-entry list goes to every call in the loop.
            treeIdList.Add(-1);

            var companyNodes =
                await nodeService.GetAllNodesOfPeriodAsync(destinationPeriodId, false);

            foreach (var treeId in treesWithEffectedFileRepository)
            {
                var consolidationPersistenceClusterId = treeId;
                var involvedAdjustments =
                    await adjustmentService.GetInvolvedAdjustmentsInConsolidationAsync(destinationPeriodId,
                        consolidationPersistenceClusterId, treeIdList, true);

                // A null result means nothing is involved for this tree, so it is skipped without
                // a recalculation entry.
                if (involvedAdjustments == null)
                {
                    continue;
                }

                await adjustmentService.SetIneffectiveStateAsync(involvedAdjustments.Item1,
                    involvedAdjustments.Item2, false);

                var adjustmentIds = involvedAdjustments.Item1.Select(x => x.Id).ToList();
                var adjustmentItemsIds = involvedAdjustments.Item2.Select(x => x.Id).ToList();

                // Adjustments and items are reloaded by id after the state change rather than
                // reusing the tuple's objects.
                var adjustments =
                    adjustmentService.GetAdjustments(adjustmentIds);

                var adjustmentItems =
                    adjustmentItemService.GetAdjustmentItems(adjustmentItemsIds, false);

                await adjustmentService.RecalculateAdjustmentsInCompanyAsync(destinationPeriodId,
                    consolidationPersistenceClusterId, model.CompanyId, model.UserId, adjustments, adjustmentItems,
                    true);

                var recalculationItem =
                    model.RecalculationModel.TreeRecalculationModels.FirstOrDefault(
                        x => x.TreeId == consolidationPersistenceClusterId);

                // A tree without an entry gets a new consolidation entry. RecalculationModel and
                // its list must not be null.
                if (recalculationItem == null)
                {
                    recalculationItem = new TreeRecalculationModel();
                    recalculationItem.TreeId = consolidationPersistenceClusterId;
                    recalculationItem.TreeType = TreeType.Consolidation;
                    model.RecalculationModel.TreeRecalculationModels.Add(recalculationItem);
                }

                recalculationItem.CompanyNodeUpdates.AddRange(adjustmentItems.Select(c => new SpCompanyNodeUpdate()
                {
                    NewAdjustedAmount = c.Debtor - c.Creditor,
                    NodeId = c.NodeId,
                    SheetId = c.BalanceSheetId ?? 0,
                    CompanyId = c.CompanyId ?? 0
                }).ToList());


                foreach (var adjustmentItem in adjustmentItems)
                {
                    var node = companyNodes.FirstOrDefault(x => x.Id == adjustmentItem.NodeId);

                    // Items whose node is not among the period's nodes still add an update above
                    // but no key.
                    if (node != null)
                    {
                        model.RecalculationModel.FinalModifiedKeys.Add(
                            String.Format("SDG:{0}:{1}:{2}", node.Code, adjustmentItem.CompanyId,
                                Domino.CommonResource.Constants.FormulaValueSource.FinalValue));
                    }
                }
            }
        }

        /// <summary>
        /// A validation error is returned on its own. Otherwise pending changes are committed
        /// before mapped files are read. The result is empty when the sheet is not mapped in the
        /// period.
        /// </summary>
        private async Task<List<ErrorMessage>> Mapping(AutoBalanceSheetUpdateModel autoBalanceSheetUpdateModel)
        {
            var validate = ValidateBalanceSheetUpdate(autoBalanceSheetUpdateModel);
            var ret = new List<ErrorMessage>();
            if (validate != null)
            {
                ret.Add(validate);
                return ret;
            }

            await unitOfWork.BulkCommitAsync();

            var relatedMappedFiles =
                mappingService.GetMappedFilesInPeriod(autoBalanceSheetUpdateModel.PeriodId);

            if (relatedMappedFiles.Any(x => x.SheetId == autoBalanceSheetUpdateModel.SheetId))
            {
                var treeIds = relatedMappedFiles.Where(x => x.SheetId == autoBalanceSheetUpdateModel.SheetId)
                    .Select(x => x.TreeId)
                    .ToList();

                var balanceSheet = balanceSheetService.Get(autoBalanceSheetUpdateModel.SheetId);
                // Generation runs with the sheet's creator category and user, not the caller's.
                ret = await this.RunStatementGenerationAsync(autoBalanceSheetUpdateModel.PeriodId, autoBalanceSheetUpdateModel.SheetId,
                    treeIds, balanceSheet.CreatedByCategoryId, balanceSheet.CreatedByUserId,
                    autoBalanceSheetUpdateModel.CompanyType);
            }

            return ret;
        }

        /// <summary>
        /// Takes a snapshot of the values used in formulas before and after remapping every tree.
        /// Only the keys that differ drive the formula recalculation.
        /// </summary>
        private async Task<List<ErrorMessage>> RunStatementGenerationAsync(int periodId, int balanceSheetId,
            List<int> treeIds,
            int createdByCategoryId, string createdByUserId, CompanyType companyType)
        {
            var ret = new List<ErrorMessage>();

            // Taken before any reset, so the comparison sees every change made in the loop.
            var usedValuesInFormulaePreviousOperation =
                await nodeService.GetUsedValuesInFormulasAsync(periodId, CompanyType.Adjustment);

            foreach (var treeId in treeIds)
            {
                // Reset and commit come before AutoSetMapping for each tree.
                mappingService.ResetMappingResultToZero(periodId, balanceSheetId, treeId);
                await unitOfWork.BulkCommitAsync();
                var mappingDataAddModel = new MappingDataAddModel()
                {
                    BalanceSheetId = balanceSheetId,
                    CreatedByCategoryId = createdByCategoryId,
                    CreatedByUserId = createdByUserId,
                    PeriodId = periodId,
                    TreeId = treeId
                };
                var isApplyRecord = mappingService.AutoSetMapping(mappingDataAddModel);
                if (isApplyRecord)
                {
                    await unitOfWork.BulkCommitAsync();
                }

                var err = mappingService.RecalculateMappingResult(periodId, balanceSheetId, treeId,
                    companyType);
                // Errors are collected, and the remaining trees are still processed.
                if (err != null)
                {
                    ret.Add(err);
                }
            }

            var usedValuesInFormulaeCurrentOperation =
                await nodeService.GetUsedValuesInFormulasAsync(periodId, CompanyType.Adjustment);

            var calculationGraph = await nodeService.GetCalculationGraph(periodId, createdByCategoryId,
                CompanyType.Adjustment, true);
            // With no calculation graph, the collected errors are returned and no formulas are
            // saved.
            if (calculationGraph == null || !CollectionHelpers.HasItems(calculationGraph.GraphNodes))
            {
                return ret;
            }

            var keysList = nodeService.CompareUsedValuesInFormulaAfterOperation(
                usedValuesInFormulaePreviousOperation, usedValuesInFormulaeCurrentOperation);
            var formulaSteps = nodeService.FindFormulasRecalculationSteps(calculationGraph, keysList,
                companyType, createdByCategoryId);

            await this.SaveNodeFormulasAsync(formulaSteps,
                periodId, createdByCategoryId, CompanyType.Adjustment, createdByUserId);

            return ret;
        }
    }
}
