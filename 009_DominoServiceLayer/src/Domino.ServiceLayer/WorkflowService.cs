/*
 * Holds the injected services shared by every part of this partial class and drives several
 * long-running jobs that report through processService. UpdateBalanceCodesWorkflow stops when the
 * adjustment check returns a message, otherwise runs Mapping and commits. GenerateMagazinePdf
 * builds report contents and a PDF for financial-statement or total-cost magazines, stopping on
 * cell-bind deterrents, cancellation or exceptions. ConsolidationProcessAsync runs a
 * ConsolidationFlow and its recalculation, gated by ContinueProcessing, while
 * SetConsolidationPointStatus keeps the step list stored in the process output. The period-id
 * helpers classify consolidated periods by comparing initial and current ConsolidationStep, and
 * the mapping-result methods apply or cancel mapping effects per tree and collect the resulting
 * messages.
 */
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
        #region Constructor
        /// <summary>
        /// Assigned once in the constructor; the consolidation steps rely on processService for
        /// status reads and progress updates and on unitOfWork for commits.
        /// </summary>
        private readonly IUnitOfWork unitOfWork;
        private readonly IMapper mapper;
        private readonly IBalanceSheetService balanceSheetService;
        private readonly IMappingService mappingService;
        private readonly IAdjustmentService adjustmentService;
        private readonly IAdjustmentItemService adjustmentItemService;
        private readonly IReportGeneratorService reportGeneratorService;
        private readonly IProcessService processService;
        private readonly IFinancialStatementService financialStatementService;
        private readonly ITreeService treeService;
        private readonly IPeriodService periodService;
        private readonly IOwnershipService ownershipService;
        private readonly INodeService nodeService;
        private readonly IHistoryService historyService;
        private readonly IFolderService folderService;
        private readonly ITableTemplateService tableTemplateService;
        private readonly IDynamicDocumentService dynamicDocumentService;
        private readonly ICompanyService companyService;
        private readonly IDynamicTableService dynamicTableService;
        private readonly ISettingService settingService;

        public WorkflowService(IUnitOfWork uow, IBalanceSheetService balanceSheetService, IMappingService mappingService, IAdjustmentService adjustmentService, IReportGeneratorService reportGeneratorService
            , IProcessService processService, IFinancialStatementService financialStatementService, ITreeService treeService, IPeriodService periodService, IOwnershipService ownershipService, INodeService nodeService, IMapper mapper, IHistoryService historyService
            , IFolderService folderService, ITableTemplateService tableTemplateService, IDynamicDocumentService dynamicDocumentService, ICompanyService companyService, IDynamicTableService dynamicTableService, ISettingService settingService, IAdjustmentItemService adjustmentItemService)
        {
            this.balanceSheetService = balanceSheetService;
            this.mappingService = mappingService;
            this.adjustmentService = adjustmentService;
            this.reportGeneratorService = reportGeneratorService;
            this.processService = processService;
            this.financialStatementService = financialStatementService;
            this.treeService = treeService;
            this.periodService = periodService;
            this.ownershipService = ownershipService;
            this.nodeService = nodeService;
            this.mapper = mapper;
            this.historyService = historyService;
            this.folderService = folderService;
            this.tableTemplateService = tableTemplateService;
            this.dynamicDocumentService = dynamicDocumentService;
            this.companyService = companyService;
            this.dynamicTableService = dynamicTableService;
            this.settingService = settingService;
            this.adjustmentItemService = adjustmentItemService;
            unitOfWork = uow;
        }
        #endregion Constructor

        /// <summary>
        /// UpdateBalanceCodesWorkflow
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<List<ErrorMessage>> UpdateBalanceCodesWorkflow(AutoBalanceSheetUpdateModel model)
        {
            // The check result is wrapped in a one-item list, so even a null result gives a list
            // of length one; Any(p => p != null) is what decides whether it blocked.
            var messages = new List<ErrorMessage> { await adjustmentService.CheckAdjustmentChanges(model.PeriodId) };
            if (messages.Any(p => p != null))
            {
                return messages;
            }

            // A null from Mapping becomes an empty list, and the commit runs whether or not
            // Mapping returned messages.
            messages = await Mapping(model) ?? new List<ErrorMessage>();
            await unitOfWork.CommitAsync();
            return messages;
        }

        /// <summary>
        /// ValidateBalanceSheetUpdate
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ErrorMessage ValidateBalanceSheetUpdate(AutoBalanceSheetUpdateModel model)
        {
            // Checks run in order and the first non-null ErrorMessage is returned, skipping all
            // later reads and checks.
            var check1 = balanceSheetService.CheckPeriodForBalancesheet(model.PeriodId);
            if (check1 != null)
            {
                return check1;
            }

            var balanceSheet = (BalanceSheetAddModel)balanceSheetService.Get(model.SheetId);
            // Uploaded bytes take precedence; only when FileBytes is null are the records at
            // FileAddressList read. Either way values are read in the sheet's own currency type.
            var balanceSheetContent = model.FileBytes != null ? balanceSheetService.ReadBalanceData(model.FileBytes, model.FileType, balanceSheet.CurrencyType) :
                balanceSheetService.ReadSelectedRecords(model.FileAddressList, balanceSheet.CurrencyType);
            // A read error counts only when its Code is non-empty; a null ErrorMessage or an empty
            // Code lets validation continue.
            if (!string.IsNullOrEmpty(balanceSheetContent.ErrorMessage?.Code))
            {
                return balanceSheetContent.ErrorMessage;
            }

            var check2 = balanceSheetService.CheckCodesCompatibility(balanceSheetContent.BalanceData, model.SheetId);
            if (check2 != null)
            {
                return check2;
            }

            // Mapping templates are checked against exactly the codes read from the file, in file
            // order.
            var codeList = balanceSheetContent.BalanceData.Select(p => p.Code).ToList();
            var checkMappingTemplate = mappingService.CheckMappingTemplates(codeList, model.PeriodId, model.SheetId);
            if (checkMappingTemplate != null)
            {
                return checkMappingTemplate;
            }

            //All checks have been done
            balanceSheetContent.Id = model.SheetId;
            // Reached only after every check passed: the content takes the sheet's id before
            // ResetBalanceDataList, and null tells the caller validation succeeded.
            balanceSheetService.ResetBalanceDataList(balanceSheetContent);
            return null;
        }

        #region Contract variables

        /// <summary>
        /// GeneratePdf
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        public void GenerateMagazinePdf(StatementPdfRequirements processInput, ProcessingUpdateModel processUpdateModel)
        {
            try
            {
                List<TableTemplateDataReturnModel> tableTemplateDataReturnModels;
                // Any other MagazineType produces nothing, though the cancellation handling after
                // the switch still runs.
                switch (processInput.MagazineType)
                {
                    case MagazineType.FinancialStatement:
                        // Link sources are calculated once and fed into template content
                        // generation; the chart list is parsed from the request's HTML pages.
                        var usedReportTemplates = reportGeneratorService.GetReportTemplates(processInput.UsedReportTemplates, processInput.Options.CurrentCompanyPeriodId, true);
                        var chartHtmlModels = HtmlParser.GetChartList(processInput.Pages);
                        var calculationResult = reportGeneratorService.CalculateLinkSourcesProcess(usedReportTemplates, processInput.Options, processUpdateModel);
                        tableTemplateDataReturnModels = reportGeneratorService.GetReportTemplateContentsProcess(usedReportTemplates, processInput.Options, processUpdateModel, calculationResult);
                        // Cell binds of all templates are flattened and exported to the Excel
                        // report before the deterrent check, so the report is generated even when
                        // the PDF is then refused.
                        var cellBindDescriptions = tableTemplateDataReturnModels.SelectMany(_ => _.CellBindDescriptions).ToList();
                        reportGeneratorService.GenerateCellBindExcelReport(cellBindDescriptions, processUpdateModel);
                        // A single deterrent cell bind stops the PDF: progress is forced to 100
                        // and the error is saved through UpdateProcess instead.
                        if (cellBindDescriptions.Any(_ => _.Deterrent))
                        {
                            processUpdateModel.Percent = 100;
                            processUpdateModel.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.PdfGenerationCanceledDueToCellBindError });
                            processService.UpdateProcess(processUpdateModel);
                        }
                        else
                        {
                            var tableTemplateHtmlModels = reportGeneratorService.GetReportTemplateContentsHtml(tableTemplateDataReturnModels);
                            var tableTemplateDataViewModels = tableTemplateDataReturnModels.Select(_ => _.Model).ToList();
                            reportGeneratorService.GetReportTemplateChartsHtml(tableTemplateDataViewModels, chartHtmlModels, processInput.SiteName, processInput.RequestScheme);
                            // Here only cancellation stops PDF generation, whereas the total-cost
                            // branch requires the status to be Done.
                            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.Cancelled)
                            {
                                financialStatementService.GetFinancialStatementPdfProcess(processInput, tableTemplateHtmlModels, chartHtmlModels, processUpdateModel);
                            }
                        }
                        break;
                    case MagazineType.TotalCost:
                        var tableTemplateContents = reportGeneratorService.GetTotalCostTemplateContentsProcess(processInput.UsedReportTemplates, processInput.Options, processUpdateModel);
                        // The PDF is produced only if the content step left the process in Done;
                        // any other status skips it.
                        if (processService.GetProcessStatus(processUpdateModel.Id) == ProcessStatus.Done)
                        {
                            financialStatementService.GetTotalCostStatementPdfProcess(processInput, tableTemplateContents, processUpdateModel);
                        }
                        break;
                    default:
                        break;
                }

                // Runs for every magazine type: a cancelled process has its progress reset to 0
                // and saved.
                if (processService.GetProcessStatus(processUpdateModel.Id) == ProcessStatus.Cancelled)
                {
                    processUpdateModel.Percent = 0;
                    processService.UpdateProcess(processUpdateModel);
                }
            }
            catch (Exception ex)
            {
                // Exceptions do not propagate: message and stack trace are logged, a generic PDF
                // error code is added and the process is saved so the failure shows on its process
                // record.
                Logger.WriteEntry("GenerateMagazinePdf", "Ex: " + ex.Message + ", Ex: " + ex.StackTrace);
                processUpdateModel.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.PdfGeneratingUnhandledException });
                processService.UpdateProcess(processUpdateModel);
            }
        }
        #endregion Contract variables

        #region Consolidation service

        /// <summary>
        /// ConsolidationProcessAsync
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <returns></returns>
        public async Task ConsolidationProcessAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel)
        {
            var consolidationFlow = new ConsolidationFlow(this, processInput, processUpdateModel);
            await consolidationFlow.ApplyConsolidationAsync();
            // Recalculation runs only when the first pass recorded no errors and the process is
            // not cancelled.
            if (ContinueProcessing(processUpdateModel)) await consolidationFlow.ApplyConsolidationRecalculationAsync();
            // The result is ignored; the call is made for its side effect of saving the process
            // model when errors were recorded.
            ContinueProcessing(processUpdateModel);
        }

        /// <summary>
        /// ContinueProcessing
        /// </summary>
        /// <param name="processUpdateModel"></param>
        /// <returns></returns>
        public bool ContinueProcessing(ProcessingUpdateModel processUpdateModel)
        {
            // With errors present, SetConsolidationPointStatus takes its early branch, which only
            // saves the process model, so no Error step is added to the list.
            if (CollectionHelpers.HasItems(processUpdateModel.Output.Errors))
            {
                SetConsolidationPointStatus(processUpdateModel, ConsolidationPoint.Error, false);
                return false;
            }
            // Cancellation is read from processService on each call, not from the in-memory model.
            if (processService.GetProcessStatus(processUpdateModel.Id) == ProcessStatus.Cancelled)
            {
                return false;
            }
            return true;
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
            await RollbackConsolidationAsync(lastPoint, processUpdateModel, processInput);
        }

        /// <summary>
        /// SetConsolidationPointStatus
        /// </summary>
        /// <param name="processUpdateModel"></param>
        /// <param name="point"></param>
        /// <param name="done"></param>
        private void SetConsolidationPointStatus(ProcessingUpdateModel processUpdateModel, ConsolidationPoint point, bool done)
        {
            // Once errors exist, step tracking stops: the model is saved as it is and the step
            // list is left untouched.
            if (CollectionHelpers.HasItems(processUpdateModel.Output.Errors))
            {
                processService.UpdateProcess(processUpdateModel);
                return;
            }

            var steps = new List<ConsolidationProcessStep>();
            if (processUpdateModel.Output.Output != null)
            {
                // The output slot doubles as the step list; if it holds a value of another type,
                // tracking restarts from an empty list that replaces it.
                steps = (processUpdateModel.Output.Output as List<ConsolidationProcessStep>) ?? new List<ConsolidationProcessStep>();
            }
            // At 100 percent the point argument is ignored: the last step, whatever it is, is
            // marked done and no step is added.
            if (processUpdateModel.Percent == 100)
            {
                var currentStep = steps.LastOrDefault();
                if (currentStep != null)
                {
                    currentStep.Done = true;
                }
                processUpdateModel.Output.Output = steps;
                processService.UpdateProcess(processUpdateModel);
                return;
            }

            // Steps are matched by description text. Example: reporting RollingBackMappingTree
            // with false adds an entry with Done false; reporting it again with true finds that
            // entry and sets it, so repeated reports update one entry.
            var prevStep = steps.LastOrDefault(p => p.Description == point.GetDescription());
            if (prevStep == null)
            {
                steps.Add(new ConsolidationProcessStep { Description = point.GetDescription(), Done = done });
            }
            else
            {
                prevStep.Done = done;
            }
            processUpdateModel.Output.Output = steps;
            processService.UpdateProcess(processUpdateModel);
        }

        /// <summary>
        /// GetEquityPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetEquityPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // ConsolidationStep values are compared by order. Equity periods reached Consolidate
            // or later from an initial step below it.
            return nodes.Where(_ => _.InitialStep < ConsolidationStep.Consolidate && _.Step >= ConsolidationStep.Consolidate).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// GetLockedPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetLockedPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // Locked periods dropped from CalculateOwnerships or later to below it. These lists
            // overlap, so one node can appear in several helpers' results.
            return nodes.Where(_ => _.InitialStep >= ConsolidationStep.CalculateOwnerships && _.Step < ConsolidationStep.CalculateOwnerships).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// GetOpenPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetOpenPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // Open periods started at any step other than NotConsolidated and now sit at
            // NotConsolidated.
            return nodes.Where(_ => _.InitialStep != ConsolidationStep.NotConsolidated && _.Step == ConsolidationStep.NotConsolidated).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// GetDraftPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetDraftPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // Draft periods are the reverse of open ones, leaving NotConsolidated for any other
            // step; an unchanged node is in neither list.
            return nodes.Where(_ => _.InitialStep == ConsolidationStep.NotConsolidated && _.Step != ConsolidationStep.NotConsolidated).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// GetApprovedPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetApprovedPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // Approved periods mirror locked ones, crossing CalculateOwnerships upwards; a node
            // that stayed on one side of the boundary is in neither list.
            return nodes.Where(_ => _.InitialStep < ConsolidationStep.CalculateOwnerships && _.Step >= ConsolidationStep.CalculateOwnerships).Select(_ => _.Id).ToList();
        }

        /// <summary>
        /// GetArchivedPeriodIds
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private List<int> GetArchivedPeriodIds(List<ConsolidatedPeriodModel> nodes)
        {
            // Archived periods mirror equity ones, dropping from Consolidate or later to below it.
            return nodes.Where(_ => _.InitialStep >= ConsolidationStep.Consolidate && _.Step < ConsolidationStep.Consolidate).Select(_ => _.Id).ToList();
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
            // Consolidation and finalization run in sequence on the same input; if either throws,
            // Prepare is not marked done.
            await periodService.ConsolidatePeriodListAsync(processInput);
            await periodService.FinalizePeriodListAsync(processInput);
            SetConsolidationPointStatus(processUpdateModel, ConsolidationPoint.Prepare, true);
        }

        /// <summary>
        /// SaveNodeFormulasAsync
        /// </summary>
        /// <param name="processInput"></param>
        /// <param name="processUpdateModel"></param>
        /// <param name="formulas"></param>
        /// <param name="processStatus"></param>
        /// <returns></returns>
        private async Task SaveNodeFormulasAsync(ConsolidationProcessModel processInput, ProcessingUpdateModel processUpdateModel, Dictionary<int, List<NodeFormulaModel>> formulas, ProcessStatus processStatus)
        {
            // SaveFormula is marked done only after every calculation step for the formulas has
            // finished.
            await ApplyConsolidationCalculationSteps(formulas, processUpdateModel, processStatus, processInput);
            SetConsolidationPointStatus(processUpdateModel, ConsolidationPoint.SaveFormula, true);
        }

        #endregion Consolidation service

        #region Mapping Result Effect
        /// <summary>
        /// MappingResultChangeAsync
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<List<MappingResultMessage>> MappingResultChangeAsync(MappingResultProcessModel model)
        {
            return await StoreMappingChangesAsync(model);
        }

        /// <summary>
        /// FilterMappingResultMessages
        /// </summary>
        /// <param name="messages"></param>
        /// <returns></returns>
        private List<MappingResultMessage> FilterMappingResultMessages(List<MappingResultMessage> messages)
        {
            // Returns a new empty list when every entry is null, which includes an empty input;
            // otherwise the same list comes back with any nulls still in it.
            return messages.All(_ => _ == null) ? new List<MappingResultMessage>() : messages;
        }

        private async Task<Tuple<List<MappingResultMessage>, List<SpCompanyNodeUpdate>>> ProcessMappingResultAsync(int treeId, MappingResultProcessModel model, MappingResultItems items)
        {
            var messages = new List<MappingResultMessage>();
            // First throws when model.List has no entry for treeId, so only tree ids present there
            // may be passed.
            var effectModel = model.List.First(_ => _.TreeId == treeId);
            // When the tree is not among the known items, a select item is built from treeId and
            // the effect model's name. EffectedSheetsBefore is counted before any result is
            // applied.
            var requirements = new MappingResultRequirements
            {
                Tree = items.Trees.FirstOrDefault(_ => _.Value == treeId) ?? new SelectItem { Value = treeId, Text = effectModel.Name },
                PeriodId = model.PeriodId,
                CompanyType = model.CompanyType,
                CreatedByUserId = model.UserId,
                CreatedByCategoryId = model.CompanyId,
                EffectedSheetsBefore = mappingService.CountEffectedFilesForTree(treeId, model.PeriodId)
            };

            (List<MappingResultMessage> appliedMessages, List<int> addedSheets) = await ApplyMappingResultsAsync(effectModel, requirements, items.Sheets);
            // Sheets added while applying results are kept on the requirements so
            // BuildCompanyNodeUpdatesAsync receives them.
            messages.AddRange(appliedMessages);
            requirements.AddedSheets.AddRange(addedSheets);
            // Cancellation checks run only when the effect model lists non-mapped files.
            if (CollectionHelpers.HasItems(effectModel.NonMappedFiles))
            {
                (List<MappingResultMessage> fileMessages, List<int> removedSheets) = CheckMappingEffects(effectModel, requirements, items.Sheets);
                messages.AddRange(fileMessages);
                requirements.RemovedSheets.AddRange(removedSheets);
            }

            // Changes are committed before the second count, so the after count is taken against
            // the committed changes; both counts then go with the added and removed sheets into
            // the node updates.
            await unitOfWork.BulkCommitAsync();
            requirements.EffectedSheetsAfter = mappingService.CountEffectedFilesForTree(treeId, model.PeriodId);
            var spCompanyNodeUpdates = await BuildCompanyNodeUpdatesAsync(requirements);
            return Tuple.Create(messages, spCompanyNodeUpdates);
        }

        /// <summary>
        /// CheckMappingEffects
        /// </summary>
        /// <param name="effectModel"></param>
        /// <param name="requirements"></param>
        /// <param name="sheets"></param>
        /// <returns></returns>
        private Tuple<List<MappingResultMessage>, List<int>> CheckMappingEffects(MappingResultEffectModel effectModel, MappingResultRequirements requirements, List<SelectItem> sheets)
        {
            var messages = new List<MappingResultMessage>();
            var removedList = new List<int> { };
            // requirements.Sheet is overwritten for each file and still holds the last file's
            // sheet after the loop; First throws if a file id has no matching sheet.
            foreach (var item in effectModel.NonMappedFiles)
            {
                requirements.Sheet = sheets.First(_ => _.Value == item);
                var message = mappingService.CheckMappingResult(requirements);
                // A check message means the file is not cancelled; the message is reported and the
                // loop moves on.
                if (message != null)
                {
                    messages.Add(message);
                    continue;
                }
                var mappingResultMessage = mappingService.CancelMappingResult(requirements);
                // Only a non-empty code is reported, and only FileEffectHasBeenCancelled marks the
                // file as removed; other codes are reported without that.
                if (!string.IsNullOrEmpty(mappingResultMessage.Code))
                {
                    messages.Add(mappingResultMessage);
                    if (mappingResultMessage.Code == ErrorCodes.FileEffectHasBeenCancelled)
                    {
                        removedList.Add(item);
                    }
                }
            }

            return Tuple.Create(messages, removedList);
        }

        #endregion Mapping Result Effect
    }
}
