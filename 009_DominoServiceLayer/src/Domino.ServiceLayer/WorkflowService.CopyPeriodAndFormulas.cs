/*
 * Deep-copies a base period into a new or existing destination period, choosing what to copy from
 * the requested PeriodItems, the company type and whether the company is the root. Copies include
 * settings, companies, trees, folders, records, node values and formulas, mappings, statements,
 * and dynamic tables and documents. The order matters because later steps reuse earlier results:
 * copied folders feed statement, table and document copies; template id connections feed statement
 * copies; copied tables feed document copies. Formula input values are snapshotted mid-copy and
 * again at the end, and the difference becomes the keys handed to recalculation. The two
 * BuildNodeFormulasAsync overloads apply the same before/after comparison for group consolidation
 * and company mapping processes, returning recalculation steps from a freshly built calculation
 * graph.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.ViewModels;
using Domino.ActionLogger;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ProcessStatus = Domino.CommonResource.Enums.ProcessStatus;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using System;
using Domino.ViewModels.ViewModels;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService : IWorkflowService
    {
        /// <summary>
        /// Method to Create Period (DeepCopy) 
        /// </summary>
        public virtual async Task<ResponseModel<PeriodViewModel>> CopyPeriodAsync(PeriodCopyModel periodCopyModel)
        {
            // On a New copy this object is replaced by the response from StartPeriodCopyAsync, so
            // that call's errors and data are what the caller receives.
            var response = new ResponseModel<PeriodViewModel>();

            // Validation runs before anything is written; a non-null error returns at once with no
            // copy step performed.
            var error = ValidatePeriodCopy(periodCopyModel);

            if (error != null)
            {
                response.Errors.Add(error);
                return response;
            }

            var periodItems = periodCopyModel.PeriodItems;
            var basePeriodId = periodCopyModel.BasePeriodId;
            // A null destination becomes 0; for a New copy the value is read again after
            // StartPeriodCopyAsync, which receives the same model.
            var addedPeriodId = periodCopyModel.DestinationPeriodId ?? 0;
            // Stored on the model so the dynamic table and document copies further down can
            // translate references between periods.
            periodCopyModel.SourceReferencePeriod = periodService.GetReferencePeriodId(periodCopyModel.BasePeriodId);

            // Only becomes true when companies are copied and CopyCompanies reports a change; for
            // an existing destination it alone decides whether tree settings are reinitialized.
            var rootCompanySettingChanged = false;

            if (periodCopyModel.PeriodCopyType == PeriodCopyType.New)
            {
                response = await StartPeriodCopyAsync(periodCopyModel);
                addedPeriodId = periodCopyModel.DestinationPeriodId ?? 0;

                settingService.CopyPeriodSettings(basePeriodId, addedPeriodId, periodCopyModel.CreatedByUserId);

                if (!periodCopyModel.IsRootCompany)
                {
                    // Arguments here are destination first, base second, the reverse of the other
                    // copy calls.
                    treeService.CopyTreeSettings(addedPeriodId, basePeriodId);
                }
                else
                {
                    if (periodItems.Contains(PeriodItems.CompanyList))
                    {
                        rootCompanySettingChanged = companyService.CopyCompanies(basePeriodId, addedPeriodId);
                    }
                    // For a root company the new period's tree settings are always initialized,
                    // with the flag saying whether the company list changed.
                    treeService.InitializeTreeSetting(addedPeriodId, basePeriodId, rootCompanySettingChanged);
                }
            }
            else
            {
                // The destination reference period is looked up only in this branch; a New copy
                // leaves whatever the model already held.
                periodCopyModel.DestinationReferencePeriod = periodService.GetReferencePeriodId(addedPeriodId);

                if (periodCopyModel.IsRootCompany)
                {
                    if (periodItems.Contains(PeriodItems.CompanyList))
                    {
                        rootCompanySettingChanged = companyService.CopyCompanies(basePeriodId, addedPeriodId);
                    }
                    if (rootCompanySettingChanged)
                    {
                        treeService.InitializeTreeSetting(addedPeriodId, basePeriodId, true);
                    }
                }
            }

            // The folder result is kept on the model because statement, table and document copies
            // below are given it.
            periodCopyModel.Folders = folderService.CopyFolders(basePeriodId, addedPeriodId, periodCopyModel.GetFolderControllers(), periodCopyModel.UserId);

            if (periodItems.Contains(PeriodItems.PrivateTree))
            {
                treeService.CopyPrivateTrees(basePeriodId, addedPeriodId, periodCopyModel.CompanyId, periodCopyModel.UserId);
            }
            if (periodItems.Contains(PeriodItems.InheritedTree))
            {
                // Inherited trees are copied for consolidation companies and for any non-root
                // company; a root company of another type skips them.
                if (periodCopyModel.CompanyType == CompanyType.Consolidation || !periodCopyModel.IsRootCompany)
                {
                    treeService.CopyInheritedTrees(basePeriodId, addedPeriodId, periodCopyModel.CompanyId, periodCopyModel.UserId);
                }
            }

            // Records are copied before the first snapshot, so value changes they cause are not
            // counted as modified keys.
            await CopyRecordsAsync(periodCopyModel);

            // Snapshot of formula input values taken before node values, formulas, mappings and
            // statements are copied; it is compared with a second snapshot after all copies
            // finish.
            var compantValuesData = await nodeService.GetUsedValuesInFormulasAsync(addedPeriodId, periodCopyModel.CompanyType);

            if (periodItems.Contains(PeriodItems.NodeValues))
            {
                // The final argument is true only for an Erase copy.
                treeService.CopyNodeValues(basePeriodId, addedPeriodId, periodCopyModel.CompanyId, periodCopyModel.PeriodCopyType == PeriodCopyType.Erase);
            }

            if (periodItems.Contains(PeriodItems.NodeFormula))
            {
                treeService.CopyNodeFormulas(basePeriodId, addedPeriodId,
                    periodCopyModel.PeriodCopyType == PeriodCopyType.Erase,
                    periodCopyModel.ExcludedNodeFormulas);
            }

            // Balance sheets, mapping templates and mapping rules are copied only for
            // consolidation companies, each gated by its own item.
            if (periodCopyModel.CompanyType == CompanyType.Consolidation && periodItems.Contains(PeriodItems.Mappings))
            {
                balanceSheetService.CopyPeriodBalanceSheets(basePeriodId, addedPeriodId, periodCopyModel.UserId);
            }

            if (periodCopyModel.CompanyType == CompanyType.Consolidation && periodItems.Contains(PeriodItems.MappingTemplate))
            {
                mappingService.CopyPeriodMappingTemplate(basePeriodId, addedPeriodId, periodCopyModel.ExcludedNodeIdList);
            }

            if (periodCopyModel.CompanyType == CompanyType.Consolidation && periodItems.Contains(PeriodItems.MappingRules))
            {
                mappingService.CopyPeriodMappingRules(basePeriodId, addedPeriodId, periodCopyModel.UserId, periodCopyModel.ExcludedNodeIdList);
            }

            if (periodItems.Contains(PeriodItems.NodeMappings))
            {
                mappingService.CopyPeriodNodeMappings(basePeriodId, addedPeriodId, periodCopyModel.UserId, periodCopyModel.ExcludedNodeIdList);
            }

            if (periodItems.Contains(PeriodItems.ChartOfAccounts))
            {
                // The same ChartOfAccounts item also gates the recalculation run further down.
                CopyAdjustmentsAndFormulas(periodCopyModel);
            }

            if (periodCopyModel.CompanyType == CompanyType.Group && periodItems.Contains(PeriodItems.GroupNodeMappings))
            {
                // Runs only for group companies that requested group node mappings.
                await FinishPeriodCopyAsync(periodCopyModel);
            }

            // Stays empty unless templates are copied, in which case the returned id connections
            // let statement copies point at the new templates.
            var moduleIds = new List<CopyRecordsConnection<int>>();

            if ((periodCopyModel.CompanyType == CompanyType.Consolidation && periodItems.Contains(PeriodItems.CompaniesStatement)) ||
                periodCopyModel.CompanyType == CompanyType.Group && periodItems.Contains(PeriodItems.GroupStatementTemplate))
            {
                moduleIds = CopyPeriodTemplates(periodCopyModel);
            }

            if ((periodCopyModel.CompanyType == CompanyType.Consolidation && periodItems.Contains(PeriodItems.CompaniesStatement)) ||
                (periodCopyModel.CompanyType == CompanyType.Group && periodItems.Contains(PeriodItems.GroupStatement)))
            {
                financialStatementService.CopyPeriodStatements(basePeriodId, addedPeriodId, periodCopyModel.UserId, moduleIds,
                    periodCopyModel.Folders, periodCopyModel.PeriodCopyType == PeriodCopyType.Erase);
                // Statement copies are committed in bulk right after they are made, and only when
                // statements were copied.
                await unitOfWork.BulkCommitAsync();
            }

            if (periodItems.Contains(PeriodItems.DynamicTables))
            {
                // The returned tables are passed to both document copies so documents can be tied
                // to the newly copied tables.
                var tables = dynamicTableService.CopyPeriodTables(basePeriodId, addedPeriodId, periodCopyModel.SourceReferencePeriod,
                    periodCopyModel.DestinationReferencePeriod, periodCopyModel.UserId, periodCopyModel.Folders);

                if (periodItems.Contains(PeriodItems.SupplementaryAnalysis))
                {
                    // Supplementary analysis and supporting schedules are independent requests;
                    // each copies its own set of document types against the same tables.
                    var documentTypes = new List<DynamicDocumentType>
                    {
                        DynamicDocumentType.YearlyRollForwardAnalysisSchedule,
                        DynamicDocumentType.OtherSupplementaryAnalysisSchedule
                    };

                    dynamicDocumentService.CopyPeriodDocuments(basePeriodId, addedPeriodId, periodCopyModel.SourceReferencePeriod,
                        periodCopyModel.DestinationReferencePeriod, periodCopyModel.UserId, documentTypes,
                       periodCopyModel.Folders, tables);
                }

                if (periodItems.Contains(PeriodItems.SupportingSchedule))
                {

                    var documentTypes = new List<DynamicDocumentType>
                    {
                        DynamicDocumentType.ChangeInWorkingCapitalSchedule,
                        DynamicDocumentType.IncomeStatementNoteSchedule,
                        DynamicDocumentType.BalanceSheetNoteSchedule,
                        DynamicDocumentType.CashFlowNoteSchedule,
                    };

                    dynamicDocumentService.CopyPeriodDocuments(basePeriodId, addedPeriodId, periodCopyModel.SourceReferencePeriod,
                        periodCopyModel.DestinationReferencePeriod, periodCopyModel.UserId, documentTypes,
                        periodCopyModel.Folders, tables);
                }
            }
            #region Recalculation

            var recalculateFormulas = new List<string>();
            // For a group the copy reruns only if the destination already has consolidated
            // periods, e.g. a count of 0 skips it; other types rerun only when the mapping service
            // reports an affected file.
            if (periodItems.Contains(PeriodItems.ChartOfAccounts) && (periodCopyModel.CompanyType == CompanyType.Group ? periodService.NumberOfConsolidatedPeriodsInPeriod(addedPeriodId).Value > 0 : mappingService.HasEffectedFile(addedPeriodId)))
            {
                if (periodCopyModel.CompanyType == CompanyType.Group)
                {
                    await SaveCopiedPeriodAsync(periodCopyModel);
                }
                else
                {
                    await RunPeriodCopyAsync(periodCopyModel);
                }
            }

            // Second snapshot, after every copy and rerun, compared with the one taken earlier.
            var compareValuesData = await nodeService.GetUsedValuesInFormulasAsync(addedPeriodId, periodCopyModel.CompanyType);

            // The list starts empty, so after Distinct it holds just the deduplicated keys whose
            // values differ between the two snapshots.
            recalculateFormulas.AddRange(nodeService.CompareUsedValuesInFormulaAfterOperation(compantValuesData, compareValuesData));
            recalculateFormulas = recalculateFormulas.Distinct().ToList();

            // Except leaves out keys already in FinalModifiedKeys, so existing entries are not
            // repeated.
            periodCopyModel.RecalculationModel.FinalModifiedKeys.AddRange(recalculateFormulas.Except(periodCopyModel.RecalculationModel.FinalModifiedKeys));

            // The recalculation model, now holding the merged keys, drives the completion step.
            await CompletionAfterOperation(periodCopyModel.RecalculationModel);
            #endregion

            return response;
        }

        /// <summary>
        /// Returns null when the process status no longer matches the expected one at any
        /// checkpoint, or when the group calculation graph is missing or empty; otherwise returns
        /// the recalculation steps for keys that changed.
        /// </summary>
        private async Task<Dictionary<int, List<NodeFormulaModel>>> BuildNodeFormulasAsync(ConsolidationProcessModel consolidationProcessModel, ProcessingUpdateModel processingUpdateModel, List<KeyValuePair> currentKeyValuePairs, List<SpGroupNodeUpdate> groupNodeUpdates, ProcessStatus processStatus)
        {
            // The status is checked again before each expensive step so work stops as soon as the
            // process leaves the expected status.
            if (processService.GetProcessStatus(processingUpdateModel.Id) != processStatus) return null;

            var keyValuePairs = await nodeService.GetUsedValuesInFormulasAsync(consolidationProcessModel.GroupPeriodId, CompanyType.Group);

            // The input data check point is set false at each step and set true only once the
            // recalculation steps have been found.
            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.InputDataCheck, false);
            if (processService.GetProcessStatus(processingUpdateModel.Id) != processStatus) return null;
            var calculationGraph = await nodeService.GetCalculationGraph(consolidationProcessModel.GroupPeriodId,
                consolidationProcessModel.CreatedByCategoryId, CompanyType.Group, true);

            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.InputDataCheck, false);
            if (calculationGraph == null || !calculationGraph.GraphNodes.Any()) return null;

            // Compares the key values captured by the caller with the ones just read to find keys
            // whose values changed.
            var modifiesList = nodeService.CompareUsedValuesInFormulaAfterOperation(currentKeyValuePairs, keyValuePairs);

            if (groupNodeUpdates != null && groupNodeUpdates.Any())
            {
                var nodes = await nodeService.GetAllNodesOfPeriodAsync(consolidationProcessModel.GroupPeriodId, false);
                foreach (var groupNodeUpdate in groupNodeUpdates)
                {
                    var node = nodes.FirstOrDefault(f => f.Id == groupNodeUpdate.NodeId);
                    if (node != null)
                    {
                        // Explicitly updated group nodes are added as code-companyId-FinalValue
                        // keys even if their values did not show up as changed; nodes not found in
                        // the period are skipped.
                        modifiesList.Add($"{node.Code}-{groupNodeUpdate.CompanyId}" +
                            $"-{FormulaValueSource.FinalValue}");
                    }
                }

                modifiesList = modifiesList.Distinct().ToList();
            }

            if (modifiesList.Any())
            {
                var modifiedSource = new List<string>();
                foreach (var modifiedKey in modifiesList)
                {
                    // Only keys containing "-10-" are considered; if the second segment differs
                    // from the creating category, a copy with that category is added. For example,
                    // with category 7, "N1-10-3" also adds "N1-7-3".
                    if (!modifiedKey.Contains("-10-")) continue;
                    var splitedKey = modifiedKey.Split('-');
                    if (int.Parse(splitedKey[1]) != consolidationProcessModel.CreatedByCategoryId)
                    {
                        modifiedSource.Add($"{splitedKey[0]}-{consolidationProcessModel.CreatedByCategoryId}-{splitedKey[2]}");
                    }
                }

                modifiesList.AddRange(modifiedSource);
                modifiesList = modifiesList.Distinct().ToList();
            }

            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.InputDataCheck, false);
            if (processService.GetProcessStatus(processingUpdateModel.Id) != processStatus) return null;
            // The steps dictionary is built from the calculation graph and the final key list,
            // scoped to the group type and the creating category.
            var recalculationStepsDictionary = nodeService.FindFormulasRecalculationSteps(calculationGraph, modifiesList, CompanyType.Group, consolidationProcessModel.CreatedByCategoryId);

            SetConsolidationPointStatus(processingUpdateModel, ConsolidationPoint.InputDataCheck, true);
            return recalculationStepsDictionary;
        }

        /// <summary>
        /// Company version of the group overload above: it has no process status checks or
        /// consolidation point updates, and returns null only when the company calculation graph is
        /// missing or empty.
        /// </summary>
        private async Task<Dictionary<int, List<NodeFormulaModel>>> BuildNodeFormulasAsync(MappingResultProcessModel mappingResultProcessModel, List<KeyValuePair> currentKeyValuePairs, List<SpCompanyNodeUpdate> companyNodeUpdates)
        {
            var keyValuePairs = await nodeService.GetUsedValuesInFormulasAsync(mappingResultProcessModel.PeriodId, CompanyType.Company);

            var calculationGraph = await nodeService.GetCalculationGraph(mappingResultProcessModel.PeriodId,
                mappingResultProcessModel.CompanyId, CompanyType.Company, fresh: true);

            if (calculationGraph == null || !calculationGraph.GraphNodes.Any()) return null;

            var modifiedList = nodeService.CompareUsedValuesInFormulaAfterOperation(currentKeyValuePairs, keyValuePairs);

            if (companyNodeUpdates != null && companyNodeUpdates.Any())
            {
                // Unlike the group overload, this call uses the default for the second argument.
                var nodes = await nodeService.GetAllNodesOfPeriodAsync(mappingResultProcessModel.PeriodId);
                foreach (var companyNodeUpdate in companyNodeUpdates)
                {
                    var node = nodes.FirstOrDefault(f => f.Id == companyNodeUpdate.NodeId);
                    if (node != null)
                    {
                        // Same key shape as the group overload, so updated company nodes are
                        // recalculated from their final value.
                        modifiedList.Add($"{node.Code}-{companyNodeUpdate.CompanyId}" +
                            $"-{FormulaValueSource.FinalValue}");
                    }
                }

                modifiedList = modifiedList.Distinct().ToList();
            }

            // Recalculation is scoped to the company type and this mapping's company.
            var recalculationStepsDictionary = nodeService.FindFormulasRecalculationSteps(calculationGraph, modifiedList, CompanyType.Company, mappingResultProcessModel.CompanyId);

            return recalculationStepsDictionary;
        }
    }
}
