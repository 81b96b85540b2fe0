/*
 * Runs the private steps behind several workflow operations: applying mapping results to
 * templates, recalculating trees by their type, checking and carrying out period copies, writing
 * period history entries, and calculating dynamic documents as a tracked process. The actual work
 * is delegated to the mapping, node, template, period, report, history and process services.
 * Several helpers change the models passed to them, such as the mapping requirements and the
 * process update model, so callers see those changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domino.ViewModels;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        #region Mapping Result
        /// <summary>
        /// Returns every validation or result message, plus the ids of the mapped files whose
        /// result reports FileHasBeenEffected.
        /// </summary>
        private async Task<Tuple<List<MappingResultMessage>, List<int>>> ApplyMappingResultsAsync(MappingResultEffectModel model,
            MappingResultRequirements value, List<SelectItem> templates)
        {

            var resultList = new List<MappingResultMessage>();
         
            var effectedMapping = new List<int>();

            foreach (var mappedFileId in model.MappedFiles)
            {
                // First throws if no template has this id. The value object is shared across
                // iterations, so after the loop its Sheet holds the last processed template.
                value.Sheet = templates.First(x => x.Value == mappedFileId);

                // Duplicates are removed before validation, so the check and SetMappingResult work
                // on the cleaned mappings.
                await mappingService.RemoveDuplicatedMappings(value.Tree.Value, value.Sheet.Value, value.PeriodId);

                var modelValidate = mappingService.MappingResultValidate(value.Tree, value.Sheet, value.PeriodId);
                // A validation message skips SetMappingResult for this file but is still returned
                // to the caller.
                if (modelValidate != null)
                {
                    resultList.Add(modelValidate);

                    continue;
                }

                var result = mappingService.SetMappingResult(value);
                // A null result means nothing to report, so the file appears in neither list.
                if (result == null) continue;

                resultList.Add(result);
                // Only this code marks a file as effected; any other code is reported but not
                // collected.
                if (result.Code == ErrorCodes.FileHasBeenEffected)
                    effectedMapping.Add(mappedFileId);
            }

            return new Tuple<List<MappingResultMessage>, List<int>>(resultList, effectedMapping);
        }
        #endregion

        #region Recalculation Process
        /// <summary>
        /// Trees are processed one after another. A tree type other than MappingTree or
        /// CashFlowTree matches no case and is skipped.
        /// </summary>
        private async Task RecalculateTreesAsync(RecalculationModel model)
        {
            foreach (var treeRecalculationModel in model.TreeRecalculationModels)
            {
                switch (treeRecalculationModel.TreeType)
                {
                    case TreeType.MappingTree:
                        // Company, user and period come from the outer model, while the tree id
                        // and node updates come from each tree entry.
                        var worksheetUpdateModel = new WorksheetUpdateModel()
                        {
                            CompanyType = model.CompanyType,
                            CreatedByCategoryId = model.CompanyId,
                            CreatedByUserId = model.UserId,
                            PeriodId = model.PeriodId,
                            TreeId = treeRecalculationModel.TreeId,
                            GroupNodeUpdates = treeRecalculationModel.GroupNodeUpdates,
                            CompanyNodeUpdates = treeRecalculationModel.CompanyNodeUpdates
                        };

                        await nodeService.RefreshMappingNodeFlowsAsync(worksheetUpdateModel);
                        break;
                    case TreeType.CashFlowTree:
                        await nodeService.RefreshCashFlowNodeValueAsync(model.PeriodId, treeRecalculationModel.TreeId, treeRecalculationModel.ModifiedNodes);

                        // Ancestors are calculated after node values are refreshed, so group nodes
                        // add up the updated values.
                        await nodeService.CalculateGroupNodeAncestorsAsync(treeRecalculationModel.ModifiedNodes, treeRecalculationModel.TreeId, model.PeriodId);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns null when the copy may go ahead. SelectedTemplates requires a unique period,
        /// while every other copy type requires a destination different from the base.
        /// </summary>
        private ErrorMessage ValidatePeriodCopy(PeriodCopyModel model)
        {
            if (model.PeriodCopyType == PeriodCopyType.SelectedTemplates)
            {
                var result = CheckPeriodUniqueness(model);

                if (result != null)

                    return result;
            }
            else
            {
                // A missing destination becomes 0, so this check rejects the copy only when
                // BasePeriodId is also 0.
                var destinationPeriodId = model.DestinationPeriodId.GetValueOrDefault();

                if (model.BasePeriodId == destinationPeriodId)

                    return new ErrorMessage { Code = ErrorCodes.UnableToCopyPeriodDataToItSelf };

            }

            return null;
        }
        private ErrorMessage CheckPeriodUniqueness(PeriodCopyModel model)
        {
            // The copy model is mapped to the uniqueness model the period service expects.
            var mappedModel = mapper.Map<PeriodUniquenessCheckModel>(model);

            if (periodService.IsPeriodUnique(mappedModel))

                return null;

            return new ErrorMessage { Code = ErrorCodes.PeriodAlreadyExists };
        }
        private void AddClosedHistory(int userId, int selectedId, string entityTitle, bool closed)
        {
            // Records the close or reopen of a period as a history entry on the Period table.
            var historyModel = new HistoryAddModel(userId, TableName.Period, selectedId, entityTitle)
            {
                OperationType = OperationType.Period,
                Closed = closed
            };

            historyService.Create(historyModel);
        }
        private void AddSubmitStateHistory(int userId, int selectedId, string entityTitle, SubmitState submitState)
        {
            // Same as the closed history, but records the submit state under the PeriodSubmit
            // operation.
            var historyModel = new HistoryAddModel(userId, TableName.Period, selectedId, entityTitle)
            {
                OperationType = OperationType.PeriodSubmit,
                SubmitState = submitState
            };

            historyService.Create(historyModel);
        }
        private List<CopyRecordsConnection<int>> CopyPeriodTemplates(PeriodCopyModel copyModel)
        {
            var basePeriodId = copyModel.BasePeriodId;

            var destinationPeriodId = copyModel.DestinationPeriodId.GetValueOrDefault();

            var periodCopies = tableTemplateService
                .CopyPeriodTemplates(basePeriodId, destinationPeriodId, copyModel.UserId,
                    copyModel.Folders);

            // The copy summary is written only when at least one record was copied.
            if (periodCopies != null && periodCopies.Item1.Any())
            {
                periodService.SetPeriodCopySummary(destinationPeriodId, periodCopies.Item1);

                // Link tags are reset only for copies to another period, and only when the copy
                // returned tags.
                if (copyModel.PeriodCopyType == PeriodCopyType.CopyToOtherPeriod && periodCopies.Item2.Any())
                    reportGeneratorService.ResetLinkTagsAfterCopy(periodCopies.Item2, destinationPeriodId);
            }

            // Never returns null, so callers can enumerate the result directly.
            return periodCopies != null ? periodCopies.Item1 : new List<CopyRecordsConnection<int>>();
        }
        #region CalculateDynamicDocuments

        /// <summary>
        /// The whole calculation runs under TryExecuteAsync. If it fails, ExceptionHandling reports
        /// an error on the same process update model.
        /// </summary>
        public async Task CalculateDynamicDocumentsProcessAsync(DocumentCalculateModel model)
        {
            var updateModel = new ViewModels.ViewModels.ProcessingUpdateModel()
            {
                Id = model.ProcessId
            };

            await ExecuteHandler.TryExecuteAsync(Calculation, ExceptionHandling);

            async Task Calculation()
            {
                // The found documents replace model.Documents before the calculation uses them.
                model.Documents = dynamicDocumentService.FindDocumentsToCalculate(model.DocumentsIdList, model.PeriodId, model.ReferencePeriodId).Models;

                // Integer division gives each document's progress share; for example, 4 documents
                // give (100 - 4) / 4 = 24.
                updateModel.Share = (100 - model.Documents.Count) / model.Documents.Count;

                var nodeChangedDocumentIds = dynamicTableService.CalculateDocuments(model, updateModel);

                // Dependent reports are recalculated only when some node changed and the
                // calculation reported no errors.
                if (CollectionHelpers.HasItems(nodeChangedDocumentIds) && !CollectionHelpers.HasItems(updateModel.Output.Errors))
                {
                    // nodeChangedDocumentIds مشخص میکند کدام گزارش ها با تغییر این نود نیاز به محاسبه مجدد دارند.

                    var recalculationModel = new RecalculationModel()
                    {
                        PeriodId = model.PeriodId,
                        CompanyId = model.CompanyId,
                        CompanyType = model.CompanyType,
                        UserId = model.UserId
                    };

                    // Formula keys are built from the changed document ids and handed to
                    // CompletionAfterOperation through the recalculation model.
                    var finalModifiedKeys =
                        await nodeService.BuildFormulaKeys(model.PeriodId, model.CompanyId,
                            model.CompanyType, nodeChangedDocumentIds);

                    recalculationModel.FinalModifiedKeys = finalModifiedKeys;

                    await CompletionAfterOperation(recalculationModel);
                }

                // Progress is marked complete whether or not a recalculation ran.
                updateModel.Percent = 100;
                processService.UpdateProcess(updateModel);
            }

            Task ExceptionHandling()
            {
                // Only a generic calculation error code is added, and Percent is left as it was,
                // so the process shows failure rather than completion.
                updateModel.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.CalculationUnhandledError });

                processService.UpdateProcess(updateModel);

                return Task.CompletedTask;
            }
        }
        #endregion
    }
}
