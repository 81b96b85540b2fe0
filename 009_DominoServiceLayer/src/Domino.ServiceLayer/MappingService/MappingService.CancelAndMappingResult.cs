/*
 * Manages mappings between trees and balance sheets within a period. It cancels selected codes of
 * a node's mappings, removes template codes and merges what remains, applies a mapping result by
 * syncing nodes from templates and saving results and reports, and undoes that result. Before a
 * result is applied, MappingResultValidate runs three checks in order and returns a message
 * carrying the first failing code, or null when all pass. Deletions go through the shared unit of
 * work: some methods commit with BulkCommit, while CancelBalanceSheetMapping and
 * RemoveMappingTemplate only register deletions and do not commit here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.CommonResource.Constants;
using MongoDB.Driver;
using Domino.CommonResource;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using Domino.Cache;
using Constants = Domino.CommonResource.Constants.Constants;
using System.Data.Entity;
using System.Security.Cryptography;
using Domino.FileStorage;

namespace Domino.ServiceLayer
{
    public partial class MappingService:BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Returns the distinct balance sheet ids that have mapping results for the tree in the
        /// period; results on sheets 4, 4 and 7 give [4, 7].
        /// </summary>
        public List<int> GetEffectedFilesForTree(int treeId, int periodId)
        {
            return mappingResults.Where(m => m.TreeId == treeId && m.PeriodId == periodId)
                .Select(m => m.BalancSheetId).Distinct().ToList();
        }

        /// <summary>
        /// For each mapping of the node, removes the codes listed in model.Codes. When every code
        /// of a mapping is selected, the whole mapping is deleted instead of its codes. Returns
        /// true only if at least one whole mapping was deleted. For example, a mapping with codes A
        /// and B and selection A deletes only code A and returns false.
        /// </summary>
        public bool CancelBalanceSheetMapping(MappingDataDeleteModel model)
        {
            var mappings = GetMappingsWithCodes(model.TreeId, model.PeriodId, model.NodeId);
            if (!CollectionHelpers.HasItems(mappings))
                return false;

            List<Mapping> deleteingMappings = new List<Mapping>();
            List<MappingCode> deleteingMappingCodes = new List<MappingCode>();

            foreach (var availableMapping in mappings)
            {
                var selectedMappingCodes =
                    availableMapping.MappingCodes.Where(mappingCode => model.Codes.Contains(mappingCode.BalanceDataCode))
                        .ToList();
                // Mappings with no selected code are left untouched.
                if (selectedMappingCodes.Count == 0)
                    continue;

                // Partial selection deletes only the chosen codes and keeps the mapping with its
                // other codes.
                if (selectedMappingCodes.Count != availableMapping.MappingCodes.Count)
                {
                    deleteingMappingCodes.AddRange(selectedMappingCodes);
                    continue;
                }
                // All codes selected: the mapping itself is queued, and its codes are not added to
                // the code list.
                deleteingMappings.Add(availableMapping);
            }

            if (CollectionHelpers.HasItems(deleteingMappings))
                _uow.DeleteThisRange(deleteingMappings);

            if (CollectionHelpers.HasItems(deleteingMappingCodes))
                _uow.DeleteThisRange(deleteingMappingCodes);

            return CollectionHelpers.HasItems(deleteingMappings);
        }

        /// <summary>
        /// Removes every mapping and mapping history row for this sheet and period across all
        /// trees, using query-based deletes.
        /// </summary>
        public void DeleteBalanceSheetMappings(int periodId, int balanceSheetId)
        {
            _uow.DeleteFromQuery<Mapping>(model =>
                model.PeriodId == periodId && model.BalanceSheetId == balanceSheetId
            );
            _uow.DeleteFromQuery<MappingHistory>(model =>
                model.PeriodId == periodId && model.BalanceSheetId == balanceSheetId
            );
        }

        /// <summary>
        /// Removes the given codes from the node's templates in the period, then tidies up. If no
        /// codes remain, templates with SubstituteNodeId 0 are deleted, or all templates when none
        /// has 0. Otherwise, when there are several templates, the surviving codes move onto one
        /// main template and the others are deleted.
        /// </summary>
        public void RemoveMappingTemplate(MappingDataDeleteModel model)
        {
            //Return If List Empty
            if (!CollectionHelpers.HasItems(model.Codes))
                return;
            //Return If TemplateList Empty
            var templates = GetMappingTemplatesForCode(model.NodeId, model.PeriodId);
            if (!CollectionHelpers.HasItems(templates))
                return;

            // Flattened codes of all templates; the list is then trimmed in memory to track which
            // codes survive.
            var templateCodes = templates.SelectMany(template => template.MappingTemplateCodes).ToList();
            //biding removing cdoes with template codes for delete
            var selectedForDeleting = model.Codes.Join(templateCodes, _ => _, templateCode => templateCode.Code,
                (s, templateCode) => templateCode).ToList();

            // The join yields one template code per match, so a code repeated in model.Codes
            // selects the same template code twice.
            _uow.DeleteThisRange(selectedForDeleting);
            // Keeps templateCodes in step with the deletions so the emptiness check below sees
            // only surviving codes.
            selectedForDeleting.ForEach(templateCode => { templateCodes.Remove(templateCode); });


            //IF ALL RECORD WS REMOVED
            if (!CollectionHelpers.HasItems(templateCodes))
            {
                // When no template has SubstituteNodeId 0, every template is deleted.
                _uow.DeleteThisRange(templates.Any(template => template.SubstituteNodeId == 0)
                    ? templates.Where(template => template.SubstituteNodeId == 0)
                    : templates);
                return;
            }


            // A single template that still has codes is kept as it is.
            if (templates.Count <= 1) return;

            // Prefers a template that substitutes a node; otherwise falls back to the first
            // template.
            var mainTemaplteForArivingCodes = templates.FirstOrDefault(template => template.SubstituteNodeId != 0) ??
                                              CollectionHelpers.GetFirstItem(templates);

            templateCodes.ForEach(mappingTemplateCode =>
            {
                // Re-pointing the codes keeps them alive when their old templates are deleted on
                // the next line.
                mappingTemplateCode.MappingTemplateId = mainTemaplteForArivingCodes.Id;
            });

            _uow.DeleteThisRange(templates.Where(template => mainTemaplteForArivingCodes.Id != template.Id));
        }

        /// <summary>
        /// Builds the tree and sheet lists for a result run, plus a percentage step per item;
        /// returns null when there is nothing to process. treesCount counts model entries,
        /// duplicates included, and sheetsCount counts only non-mapped files, although the sheet
        /// list also includes mapped ones.
        /// </summary>
        public MappingResultItems GetMappingResultItems(List<MappingResultEffectModel> model, int periodId)
        {
            var treesCount = model.Select(effect => effect.TreeId).Count();
            var sheetsCount = model.SelectMany(effect => effect.NonMappedFiles).Count();
            if (treesCount == 0 && sheetsCount == 0)
                return null;
           
            var treeIds = model.Select(effect => effect.TreeId).ToList();
            var sheetIds = model.SelectMany(effect => effect.MappedFiles).ToList();
            sheetIds.AddRange(model.SelectMany(effect => effect.NonMappedFiles));

            // Trees are loaded by id for the period, from all entries including repeats.
            var trees = treeService.GetTreesByIdList<SelectItem>(treeIds, periodId);

            var distinctSheetIds = sheetIds.Distinct().ToList();
            // ToList runs the filter in the database; the projection to SelectItem then happens in
            // memory.
            var sheets = balanceSheets.AsNoTracking()
                .Where(sheet => distinctSheetIds.Contains(sheet.Id)).ToList()
                .Select(sheet => new SelectItem { Value = sheet.Id, Text = sheet.Name }).ToList();

            // Integer step per item. With 3 trees and 5 non-mapped files, 100 / 8 = 12. Above 100
            // items the division gives 0, which is raised to 1. The divisor is never zero, because
            // the early return covers the case where both counts are 0.
            var incrementValue = 100 / (treesCount + sheetsCount); 

            return new MappingResultItems()
            {
                Sheets = sheets, Trees = trees, IncrementValue = incrementValue<=0?1:incrementValue
            };
        }

        /// <summary>
        /// For each node with more than one mapping for this tree, sheet and period, deletes all
        /// but one and commits. A node with 3 mappings gets Take(2), so two are removed. No
        /// ordering is applied, so which row survives is not chosen by the code.
        /// </summary>
        public async Task RemoveDuplicatedMappings(int treeId, int balanceSheetId, int periodId)
        {
            // The duplicate groups are materialized with ToList, so the inner query runs once per
            // duplicated node.
            var removableItems = (from duplicated in _uow.Set<Mapping>().AsNoTracking().Where(model =>
                        model.TreeId == treeId && model.PeriodId == periodId &&
                        model.BalanceSheetId == balanceSheetId)
                    .GroupBy(model => model.NodeId)
                    .Where(model => model.Count() > 1)
                    .ToList()
                from mapping in _uow.Set<Mapping>()
                    .Where(mapping => mapping.TreeId == treeId && mapping.PeriodId == periodId &&
                                      mapping.BalanceSheetId == balanceSheetId &&
                                      mapping.NodeId == duplicated.Key
                    )
                    .Take(duplicated.Count() - 1)
                select mapping).ToList();

            _uow.DeleteThisRange(removableItems);
            await _uow.BulkCommitAsync();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure: compatibility, an existing
        /// result, then complete coverage. Returns null when the pair is ready to apply.
        /// </summary>
        public MappingResultMessage MappingResultValidate(SelectItem tree,SelectItem sheet, int periodId)
        {
            var message = new MappingResultMessage() { TreeName = tree.Text, BalanceSheetName = sheet.Text };

            var fileAndTreeError = CheckFileAndTreeCompatibility(tree.Value, sheet.Value, periodId);
            if (fileAndTreeError != null)
            {
                message.Code = fileAndTreeError.Code;
                return message;
            }

            if (MappingResultExist(tree.Value, sheet.Value, periodId))
            {
                message.Code = ErrorCodes.FileIsEffectedOnTree;
                return message;
            }

            // distanceCount is the number of missing items reported in the message.
            if (!CompareBalanceCounts(tree.Value, sheet.Value, periodId, out int distanceCount))
            {
                message.Code = ErrorCodes.FileNotMappedCompletely;
                message.DifferenceCount = $"{distanceCount} دارایی در فایل دپوسیتوری موجود نیست. برای بارگذاری ناقص اکنون اقدام نمایید.";
                return message;
            }

            return null;
        }

        /// <summary>
        /// Applies the result for a tree and sheet pair. It returns null when the pair has no
        /// mappings, and otherwise returns a FileHasBeenEffected message.
        /// </summary>
        public MappingResultMessage SetMappingResult(MappingResultRequirements model)
        {
            List<Mapping> mappingCustomTree = GetMappings(model.Tree.Value, model.Sheet.Value, model.PeriodId);
            if (mappingCustomTree?.Count <= 0)
                return null;
            var availableBalanceSheetCode = LoadBalanceDataBySheet(model.Sheet.Value);
            var newTremplatesOfNewCreatedTree = GetMappingTemplates2(model.PeriodId,
                model.Tree.Value);
            if (CollectionHelpers.HasItems(newTremplatesOfNewCreatedTree))
            {
                // Nodes are synced from templates and committed, then the mappings are reloaded so
                // the results are saved from the updated state.
                SyncMappingNodes(mappingCustomTree,
                    availableBalanceSheetCode, newTremplatesOfNewCreatedTree, model.PeriodId);
                _uow.BulkCommit();
                //Get Update Custom Tree
                mappingCustomTree = GetMappings(model.Tree.Value, model.Sheet.Value, model.PeriodId);
            }
            // Results are saved first and reports are built afterwards, from the same model.
            SaveMappingResults(model, mappingCustomTree, availableBalanceSheetCode);
            CreateBalanceReports(model);

            var message = new MappingResultMessage
            {
                BalanceSheetName = model.Sheet.Text,
                TreeName = model.Tree.Text,
                Code = ErrorCodes.FileHasBeenEffected
            };
            return message;
        }

        /// <summary>
        /// Returns a FileHasNotBeenEffected message only when no result exists; null means a result
        /// is already present.
        /// </summary>
        public MappingResultMessage CheckMappingResult(MappingResultRequirements model)
        {
            if (!MappingResultExist(model.Tree.Value, model.Sheet.Value, model.PeriodId))
            {
                return new MappingResultMessage
                {
                    Code = ErrorCodes.FileHasNotBeenEffected,
                    TreeName = model.Tree.Text,
                    BalanceSheetName = model.Sheet.Text
                };
            }
            return null;
        }

        /// <summary>
        /// Deletes the pair's results and balance reports. When the tree has templates in the
        /// period, it re-pairs them and commits. It always returns a FileEffectHasBeenCancelled
        /// message.
        /// </summary>
        public MappingResultMessage CancelMappingResult(MappingResultRequirements model)
        {
            //Mapping Result, All data without first Create For This Tree
            DeleteMappingResults(model.PeriodId, model.Tree.Value, model.Sheet.Value);
            DeleteBalanceReports(model.PeriodId, model.Tree.Value, model.Sheet.Value);
            //Mapping Template
            if (CheckSelectedMappingRuleForMappingTemplate(model.Tree.Value, model.PeriodId))
            {
                var allmappingTemplates = GetMappingTemplates(
                    model.Tree.Value, model.PeriodId);

                // Templates that substitute a node are passed as the first set, alongside the full
                // list.
                var firstMappingTemplates = allmappingTemplates.Where(template => template.SubstituteNodeId != 0)
                    .ToList();

                MapTemplatePairs(firstMappingTemplates, allmappingTemplates,
                    model.PeriodId, model.Tree.Value, model.Sheet.Value);

                _uow.BulkCommit();
            }
            var message = new MappingResultMessage
            {
                Code = ErrorCodes.FileEffectHasBeenCancelled,
                TreeName = model.Tree.Text,
                BalanceSheetName = model.Sheet.Text
            };
            return message;
        }

        /// <summary>
        /// آیا برای این درخت و دوره الگوی نگاشت (جایگزینی گره) ثبت شده است
        /// </summary>
        private bool CheckSelectedMappingRuleForMappingTemplate(int treeId, int periodId)
        {
            return mappingTemplates.Any(template => template.TreeId == treeId && template.PeriodId == periodId);
        }



        #region [-PriorityHandler-]
        /// <summary>
        /// Moves a mapping rule up or down among the rules of the model's period. If the response
        /// has errors, it is returned unchanged. Otherwise its view models get tree nodes attached,
        /// node defaults applied and rule names filled for the sheet.
        /// </summary>
        public ResponseWithPriorityModel<RuleViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model)
        {
            var extractedModel = model.GetMappingRuleChangePriorityModel();
            var response =
                IncreaseOrDecreasePriority<MappingRule, RuleViewModel>(
                    mappingRules.Where(rule => rule.PeriodId == model.PeriodId), extractedModel.Id,
                    extractedModel.Direction);
            if (CollectionHelpers.HasItems(response.Errors))
                return response;

            AttachTreeNodes(response.Models, model.PeriodId);
            ApplyNodeDefaults(response.Models);
            FillRuleNamesFor(response.Models, extractedModel.BalanceSheetId);
            return response;
        }
        #endregion [-PriorityHandler-]
    }
}
