// Left out of the build (see Domino.ServiceLayer.csproj): the first versions of these WorkflowService members,
// written against a model that no part holds (a tree of periods with NodeType.Period, sheet ids and process
// names on ConsolidationProcessModel, and service members such as DeactivateMappingResult,
// GetBaseTreeDescendants, ConsolidationPrepareProcess, SaveFormula). WorkflowService.cs builds the jobs from
// the sibling fragments that stand on the real model (ConsolidationFlow, RollbackConsolidationAsync,
// StoreMappingChangesAsync, Mapping, ...).
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.FileIO.Html;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        /// <summary>
        /// UpdateBalanceCodesWorkflow
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<List<ErrorMessage>> UpdateBalanceCodesWorkflow(AutoBalanceSheetUpdateModel model)
        {
            // The list starts with the validation result, which is null when the model passes. A
            // null entry means "no error", so the list can hold nulls even on success.
            var messages = new List<ErrorMessage> { ValidateBalanceSheetUpdate(model) };

            // Adjustment changes for the period are checked only when validation left no error, so
            // at most one of these two checks reports.
            if (messages.All(p => p == null))
            {
                messages.Add(await adjustmentService.CheckAdjustmentChanges(model.PeriodId));
            }

            // Any non-null entry stops the update before anything is read or recalculated. The
            // null entries are returned with it.
            if (messages.Any(p => p != null))
            {
                return messages;
            }

            // Adjustment items of the sheet, system reports included, are loaded so the financial
            // statement table values for the period can be checked before the codes change.
            var result = await adjustmentItemService.GetList(new AdjustmentItemGetListRequirements() { SheetId = model.SheetId, IncludeSystemReports = true });
            await financialStatementService.CheckTableValues(result, model.PeriodId);
            await tableTemplateService.SetSavedTableDataType(model.PeriodId);

            // Balance sheet codes are updated and recalculated. A non-null message here stops the
            // flow before mapping results are touched.
            messages.Add(await mappingService.UpdateBalanceSheetCodesAndRecalculate(model));

            if (messages.Any(p => p != null))
            {
                return messages;
            }

            // The mapping result is changed only when the update is found to affect it, for this
            // one sheet, with EffectChange set and SelectMode off.
            var isEffected = mappingService.CheckIfMappingResultIsEffective(model.PeriodId, model.SheetId);
            if (isEffected)
            {
                messages.Add(await mappingService.MappingResultChange(new MappingResultProcessModel
                {
                    PeriodId = model.PeriodId,
                    SheetIds = new int[] { model.SheetId },
                    SelectMode = false,
                    EffectChange = true
                }));
            }
            // Pending changes are saved once, after every step above has succeeded. The early
            // returns leave them unsaved.
            unitOfWork.SaveChanges();
            // On success the list holds only null entries, or the MappingResultChange message when
            // that branch ran.
            return messages;
        }

        /// <summary>
        /// ConsolidationProcessAsync
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <returns></returns>
        public async Task ConsolidationProcessAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel)
        {
            // The activity is logged against the process id before any work, so it is recorded
            // even if a later step stops.
            LogActivityHelper.LogActivityForProcess(processInput.ProcessActionName, processUpdateModel.Id, processInput.PeriodId, processInput.SheetId, null, ActionLoggerConstants.TreeActionName);
            var period = treeService.GetNode(processInput.PeriodId);
            // The current mapping result of the sheet in this period is deactivated before the
            // consolidation steps rebuild it.
            await mappingService.DeactivateMappingResult(new MappingResultProcessModel
            {
                PeriodId = processInput.PeriodId,
                SheetIds = new[] { processInput.SheetId },
            });
            // The descendants are read once and shared by the calculation step and the company
            // step.
            var descendantPeriods = treeService.GetBaseTreeDescendants(processInput.PeriodId, true);
            // ContinueProcessing is asked again before each block, so errors added by the
            // preparation step (for example a failed check) can stop the next block.
            if (ContinueProcessing(processUpdateModel)) await ExecuteConsolidationAsync(processInput, processUpdateModel, ProcessStatus.Done);
            if (ContinueProcessing(processUpdateModel))
            {
                // Group updates run in two passes: first for the level-one children of the period,
                // then for all descendants of those children. Only the second pass's updates feed
                // the formulas.
                var levelOnePeriods = GetLevelOneNodeIds(period.Children);
                await ConsolidationCalculateProcessAsync(processInput, descendantPeriods, processUpdateModel, ProcessStatus.Done);
                await CreateGroupNodeUpdatesAsync(processInput, levelOnePeriods, processUpdateModel, ProcessStatus.Done);
                var levelOnePeriodDescendants = treeService.GetBaseTreeDescendants(levelOnePeriods);
                var spGroupNodeUpdates = await CreateGroupNodeUpdatesAsync(processInput, levelOnePeriodDescendants, processUpdateModel, ProcessStatus.Done);
                // Formulas are built from the group node updates of the descendants pass, with an
                // empty list of earlier formula values.
                var formulas = await BuildNodeFormulasAsync(processInput, processUpdateModel, new List<KeyValuePair>(), spGroupNodeUpdates, ProcessStatus.Done);
                await SaveNodeFormulasAsync(processInput, processUpdateModel, formulas, ProcessStatus.Done);
            }
            // The company step runs after the ContinueProcessing block, with the company node
            // updates built for this process input.
            var spCompanyNodeUpdates = await GetSpCompanyProcessAsync(processInput, processUpdateModel);
            await CompanyConsolidationProcessAsync(processInput, descendantPeriods, processUpdateModel, ProcessStatus.Done, spCompanyNodeUpdates);
            ContinueProcessing(processUpdateModel);
        }

        /// <summary>
        /// RollbackConsolidationProcessAsync
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <param name="lastPoint"></param>
        /// <returns></returns>
        public async Task RollbackConsolidationProcessAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel, ConsolidationPoint lastPoint)
        {
            // Rollback reads the same period sets as the consolidation: all descendants, the
            // level-one children, and the descendants of those children.
            LogActivityHelper.LogActivityForProcess(processInput.ProcessActionName, processUpdateModel.Id, processInput.PeriodId, processInput.SheetId, null, ActionLoggerConstants.TreeActionName);
            var period = treeService.GetNode(processInput.PeriodId);
            var descendantPeriods = treeService.GetBaseTreeDescendants(processInput.PeriodId, true);
            var levelOnePeriods = GetLevelOneNodeIds(period.Children);
            var levelOnePeriodDescendants = treeService.GetBaseTreeDescendants(levelOnePeriods);

            // Each later point undoes everything before it as well. Deletes run from the latest
            // step back to the mapping results. For example, GroupConsolidation removes group
            // consolidation, then the calculation, then the mapping results.
            switch (lastPoint)
            {
                // Ownership removes only the ownership consolidation updates and leaves the
                // mapping results in place.
                case ConsolidationPoint.Ownership:
                    DeleteOwnershipConsolidationUpdates(processInput, descendantPeriods, processUpdateModel);
                    break;

                case ConsolidationPoint.Mapping:
                    DeleteMappingResults(processInput, descendantPeriods, processUpdateModel);
                    break;

                case ConsolidationPoint.ConsolidationCalculate:
                    DeleteConsolidationCalculate(processInput, descendantPeriods, processUpdateModel);
                    DeleteMappingResults(processInput, descendantPeriods, processUpdateModel);
                    break;

                case ConsolidationPoint.GroupConsolidation:
                    DeleteGroupConsolidation(processInput, levelOnePeriods, processUpdateModel);
                    DeleteConsolidationCalculate(processInput, descendantPeriods, processUpdateModel);
                    DeleteMappingResults(processInput, descendantPeriods, processUpdateModel);
                    break;

                // Any other point, Prepare included, also deletes the sheet's BSP adjustments.
                // Group consolidation is removed on the level-one descendants rather than on the
                // level-one children.
                default:
                    DeleteBspAdjustments(processInput.SheetId);
                    DeleteGroupConsolidation(processInput, levelOnePeriodDescendants, processUpdateModel);
                    DeleteConsolidationCalculate(processInput, descendantPeriods, processUpdateModel);
                    DeleteMappingResults(processInput, descendantPeriods, processUpdateModel);
                    break;
            }
        }

        /// <summary>
        /// Consolidation process process
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <param name="processStatus"></param>
        /// <returns></returns>
        private async Task ExecuteConsolidationAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel, ProcessStatus processStatus)
        {
            // The checks run only when the input asks for them. Otherwise the flow goes straight
            // to preparation.
            if (processInput.CheckForConsolidation)
            {
                bool check1, check2;
                // The synchronous financial statement check is wrapped in Task.Run so it runs at
                // the same time as the asynchronous structure name check.
                List<Task<bool>> syncAsyncTasks = new List<Task<bool>>()
                {
                    Task.Run(()=>CheckFinancialStatementValues(processInput.SheetId)),
                    periodService.CheckStructureNameForPeriod(processInput.PeriodId,processInput.CompanyId)
                };
                // After WhenAll both tasks have finished, so reading Result below does not block.
                await Task.WhenAll(syncAsyncTasks);
                (check1, check2) = (syncAsyncTasks[0].Result, syncAsyncTasks[1].Result);
                // A failed financial statement check is reported first. The structure name result
                // is then not reported, even if it also failed.
                if (!check1)
                {
                    processUpdateModel.Output.Errors.Add(new ErrorMessage
                    {
                        Code = ErrorCodes.TheFinancialStatementValuesAreNotSet
                    });
                    // The early return skips preparation, so the Prepare point is never marked for
                    // this run.
                    return;
                }
                if (!check2)
                {
                    processUpdateModel.Output.Errors.Add(new ErrorMessage
                    {
                        Code = ErrorCodes.NotAllPeriodNodesHaveStructureName
                    });
                    return;
                }
            }

            // The Prepare point is marked only after the sheet's preparation has completed.
            await dynamicDocumentService.ConsolidationPrepareProcess(processInput.SheetId);
            SetConsolidationPointStatus(processUpdateModel, ConsolidationPoint.Prepare, true);
        }

        /// <summary>
        /// ConsolidationCalculateProcessAsync
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <param name="periods"></param>
        /// <param name="processStatus"></param>
        /// <returns></returns>
        private async Task ConsolidationCalculateProcessAsync(ConsolidationProcessModel processInput, List<Period> periods, ProcessingUpdateModel processUpdateModel, ProcessStatus processStatus)
        {
            // The update model is built from the ids of the given periods. SelectMode and
            // EffectChange are off, and ChangedCodes starts empty.
            var dynamicProcessModel = new ConsolidationUpdateModel
            {
                PeriodId = processInput.PeriodId,
                SheetId = processInput.SheetId,
                NotesValuesLatest = GetNotesValueLatestList(processInput.SheetId),
                PeriodIds = periods.Select(_ => _.Id).ToList(),
                SelectMode = false,
                EffectChange = false,
                MappingResultEffects = new MappingResultEffectModel
                {
                    ChangedCodes = new List<string>(),
                }
            };
            // The ConsolidationCalculate point is marked after the mapping result has taken
            // effect, but before the document calculation runs.
            await mappingService.EffectMappingResult(dynamicProcessModel);
            SetConsolidationPointStatus(processUpdateModel, ConsolidationPoint.ConsolidationCalculate, true);
            await dynamicDocumentService.ConsolidationCalculateProcess(processInput.PeriodId, processInput.SheetId);
        }

        /// <summary>
        /// MappingResultChangeAsync
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<List<MappingResultMessage>> MappingResultChangeAsync(MappingResultProcessModel model)
        {
            var result = new List<MappingResultMessage>();
            var spCompanyNodeUpdates = new List<SpCompanyNodeUpdate>();
            // With no company on the model, every company id returned by the search for the period
            // is processed. Otherwise only the given company is processed.
            var companies = model.CompanyId == null ? companyService.Search(null, 1, 10000, false, model.PeriodId).GridViewModels.Select(_ => _.Id).ToList() : new List<int> { model.CompanyId.GetValueOrDefault() };
            foreach (var company in companies)
            {
                (List<MappingResultMessage> messages, List<SpCompanyNodeUpdate> spCompanyUpdates) = await ProcessMappingResultAsync(company, model, null);
                result.AddRange(messages);
                spCompanyNodeUpdates.AddRange(spCompanyUpdates);
                // Per-company runs normalize each company's formulas right away, using only that
                // company's updates. SheetIds?.FirstOrDefault() ?? 0 gives 0 both for null and for
                // an empty array.
                if (model.CompanyId == null) await companyService.GetNormalizedCompanyFormula(company, model.PeriodId, model.SheetIds?.FirstOrDefault() ?? 0, spCompanyUpdates);
            }
            // With a single company, normalization runs once after the loop on the list gathered
            // across all its sheets.
            if (model.CompanyId != null) await companyService.GetNormalizedCompanyFormula(model.CompanyId.GetValueOrDefault(), model.PeriodId, model.SheetIds?.FirstOrDefault() ?? 0, spCompanyNodeUpdates);
            // Messages from all companies are filtered together before they are returned.
            return FilterMappingResultMessages(result);
        }

        private async Task<Tuple<List<MappingResultMessage>, List<SpCompanyNodeUpdate>>> ProcessMappingResultAsync(int companyId, MappingResultProcessModel model, MappingResultItems items)
        {
            var messages = new List<MappingResultMessage>();
            // The company's node in the Consolidation tree is used as the period for every sheet
            // below.
            var period = treeService.Get((int)TreeType.Consolidation, companyId);
            var sheets = balanceSheetService.GetAll();
            var removedIds = new List<int>();
            var spCompanyNodeUpdates = new List<SpCompanyNodeUpdate>();

            // A non-null setting message stops this company's run and returns it with no node
            // updates.
            messages.Add(settingService.GetSettingInProcess(model.ProcessUpdateModel, companyId));
            if (messages.All(_ => _ == null))
            {
                // GrandPeriod and Company nodes work on their ancestors. Other node types work on
                // their descendants.
                var childrenIds = period.NodeType == NodeType.GrandPeriod || period.NodeType == NodeType.Company ? treeService.GetTreeAncestors(period.Id) : treeService.GetTreeDescendants(period.Id);
                // A null SheetIds processes every balance sheet. First throws if an id is not
                // among the loaded sheets.
                foreach (int sheetId in model.SheetIds ?? sheets.Select(_ => _.Id).ToArray())
                {
                    var balanceSheet = mapper.Map<BalanceSheet, SelectItem>(sheets.First(node => node.Id == sheetId));
                    var notesValuesLatest = dynamicTableService.GetDynamicTableUsedCodes(adjustmentItemService.GetAll(sheetId));
                    // Normalized children are the children minus the not-normalized ones. For
                    // example, children [1,2,3] with not-normalized [2] give [1,3]. Effects are
                    // computed only for the branches returned by
                    // GetNotNormalizedChildNodeBranchIds.
                    var notNormalChildNodeIds = await periodService.GetNotNormalizedChildNodeIds(sheetId, period.Id);
                    var childrenIdsToCalculate = financialStatementService.GetNotNormalizedChildNodeBranchIds(childrenIds, notNormalChildNodeIds);
                    var normalizedChildrenNodeIds = childrenIds.Except(notNormalChildNodeIds).ToList();
                    var effects = await mappingService.GetNotNormalizedNodeEffects(
                        new MappingResultEffectRequirements
                        {
                            SheetId = sheetId,
                            PeriodId = period.Id,
                            Title = balanceSheet.Title,
                            SelectMode = model.SomeMapping,
                            NotesValuesLatest = notesValuesLatest,
                            EffectChange = model.EffectChange,
                            NodeIds = childrenIdsToCalculate
                        }
                        , model.ProcessUpdateModel);
                    // The current sheet is written onto the shared model so CheckEffectProcess and
                    // later steps see this sheet.
                    model.SheetId = sheetId;
                    // The manual log entry is written only when there is no access token and
                    // ActionLog is present with process id 0. A null ActionLog makes the
                    // comparison false.
                    if (model.AccessTokenLog.IsNullOrEmpty() && model.ActionLog?.ProcessId == 0)
                    {
                        LogActivityHelper.LogActivityForProcess(ActionLoggerConstants.MappingResultItemManual, model.ProcessUpdateModel.Id, period.Id, sheetId, null, ActionLoggerConstants.GeneralMappingResultChangeName);
                    }
                    messages.Add(await mappingService.CheckEffectProcess(effects, model, effects.NonMappedFiles));
                    (List<MappingResultMessage> fileMessages, List<int> idsToRemove) = CheckMappingEffects(effects, model, sheets.Select(_ => mapper.Map<BalanceSheet, SelectItem>(_)).ToList());
                    messages.AddRange(fileMessages);
                    removedIds.AddRange(idsToRemove);
                    // removedIds collects ids across all sheets of the company, so a file dropped
                    // for an earlier sheet is also dropped here.
                    effects.NonMappedFiles = effects.NonMappedFiles.Except(removedIds).ToList();

                    // A per-sheet process input carries the children, company, period and sheet
                    // into the shared consolidation helpers.
                    var processResult = new ConsolidationProcessModel
                    {
                        NodeIds = childrenIds.ToArray(),
                        CompanyId = companyId,
                        PeriodId = period.Id,
                        ProcessActionName = ActionLoggerConstants.MappingResultGeneralConsolidationName,
                        SheetId = sheetId,
                    };

                    LogActivityHelper.LogActivityForProcess(processResult.ProcessActionName, model.ProcessUpdateModel.Id, period.Id, sheetId, null, ActionLoggerConstants.TreeActionName);
                    // The sheet's mapping result for this company and period is deactivated before
                    // the tables and documents are recalculated.
                    await mappingService.DeactivateMappingResult(new MappingResultProcessModel
                    {
                        CompanyId = companyId,
                        SheetIds = new[] { sheetId },
                        PeriodId = period.Id
                    });
                    UpdateProgress(model.ProcessUpdateModel, 60);

                    // Table template cells and the consolidation document are recalculated only
                    // for the normalized children.
                    await financialStatementService.RecalculationTableTemplateCell(period.Id, sheetId, normalizedChildrenNodeIds);
                    UpdateProgress(model.ProcessUpdateModel, 60);

                    await dynamicDocumentService.ConsolidationCalculateProcess(period, processResult.SheetId, effects, normalizedChildrenNodeIds);
                    UpdateProgress(model.ProcessUpdateModel, 60);

                    // Descendants are limited to the normalized children of this sheet, and the
                    // level-one children are taken from the period node.
                    var descendantPeriods = await periodService.GetBaseTreeDescendants(period.Id, true, sheetId, normalizedChildrenNodeIds);
                    var levelOnePeriods = GetLevelOneNodeIds(period.Children);
                    await ExecuteConsolidationAsync(processResult, model.ProcessUpdateModel, ProcessStatus.Done);
                    // Group updates for the level-one children run alongside the calculation on
                    // the descendants. With ConfigureAwait(false) the code after this may continue
                    // on a thread pool thread.
                    await Task.WhenAll(new[]
                    {
                        CreateGroupNodeUpdatesAsync(processResult, levelOnePeriods, model.ProcessUpdateModel, ProcessStatus.Done),
                        ConsolidationCalculateProcessAsync(processResult, descendantPeriods, model.ProcessUpdateModel, ProcessStatus.Done),
                    }).ConfigureAwait(false);
                    // The second group pass covers the level-one descendants. Its updates drive
                    // formula regeneration and the node formulas.
                    var levelOnePeriodDescendants = await periodService.GetBaseTreeDescendants(levelOnePeriods, sheetId, normalizedChildrenNodeIds);
                    var spGroupNodeUpdates = await CreateGroupNodeUpdatesAsync(processResult, levelOnePeriodDescendants, model.ProcessUpdateModel, ProcessStatus.Done);
                    var parentDescendantPeriodIds = GetParentDescendantPeriodIds(levelOnePeriodDescendants, model.ProcessUpdateModel, ProcessStatus.Done);
                    // Effects are computed again only for parent ids that are not among the
                    // children. This gives the parent periods whose formulas come from
                    // GetFormulaForParents.
                    var parentPeriods = await mappingService.GetNotNormalizedNodeEffects(
                        new MappingResultEffectRequirements
                        {
                            SheetId = sheetId,
                            PeriodId = period.Id,
                            Title = balanceSheet.Title,
                            SelectMode = model.SomeMapping,
                            NotesValuesLatest = notesValuesLatest,
                            EffectChange = model.EffectChange,
                            NodeIds = parentDescendantPeriodIds.Where(_ => !childrenIds.Contains(_)).ToList()
                        },
                        model.ProcessUpdateModel
                    );
                    // Each group node update regenerates the formulas it touches and saves them
                    // for this sheet, one update at a time.
                    foreach (var change in spGroupNodeUpdates)
                    {
                        var regenerateFormulas = financialStatementService.RegenerateFormulaOnChange(change, childrenIds, period.Id);
                        await financialStatementService.SaveRegeneratedFormula(sheetId, regenerateFormulas, process: model.ProcessUpdateModel);
                    }

                    var formulas = await BuildNodeFormulasAsync(processResult, model.ProcessUpdateModel, new List<KeyValuePair>(), spGroupNodeUpdates, ProcessStatus.Done);
                    var formulasParent = await financialStatementService.GetFormulaForParents(sheetId: sheetId, period.Id, parentPeriods, normalizedChildrenNodeIds);
                    // Node formulas are saved before the parent formulas. Each parent formula is
                    // saved separately using its Value.
                    await SaveNodeFormulasAsync(processResult, model.ProcessUpdateModel, formulas, ProcessStatus.Done);
                    foreach (var parentFormula in formulasParent)
                    {
                        await financialStatementService.SaveParentFormula(sheetId, parentFormula.Value, process: model.ProcessUpdateModel);
                    }

                    // Period data limited to the normalized children feeds the balance,
                    // profit-and-loss and notes reports. The notes report after grouping runs last
                    // for the sheet.
                    var periodDatas = periodService.GetPeriodBySheetIdAndConsolidationPeriodId(sheetId, childrenIds, normalizedChildrenNodeIds).ToList();
                    dynamicDocumentService.GenerateBalanceAndProfitLossNodesColumn(periodDatas, sheetId, process: model.ProcessUpdateModel);
                    dynamicDocumentService.GenerateSystemReportForNotes(periodDatas, sheetId, process: model.ProcessUpdateModel);
                    dynamicDocumentService.GenerateSystemReportForNotesAfterGrouping(sheetId, process: model.ProcessUpdateModel);
                    // Company node updates from every sheet are gathered and returned to the
                    // caller with the messages.
                    spCompanyNodeUpdates.AddRange(await GetSpCompanyProcessAsync(processResult, model.ProcessUpdateModel));
                }
            }

            return Tuple.Create(messages, spCompanyNodeUpdates);
        }
    }
}
