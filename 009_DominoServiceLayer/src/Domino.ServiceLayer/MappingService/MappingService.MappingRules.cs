/*
 * Serves the mapping screens for balance sheet rows, mapping rules and tree-to-tree mappings. Rule
 * runs leave MappingHistory entries: ErrorType 0 marks an error-free entry, and BuiltNode marks an
 * entry whose node was created by the rule. Rollback removes the MappingCode rows of balance rows
 * that a rule mapped, and deletes a whole Mapping once all of its codes belong to such rows.
 * FindMappedCodesByRule, RollbackMappingRules and GetGeneratedNodesForMapping read the same
 * histories that DeleteApplyMappingRulesHistory removes, so they find nothing for those rules once
 * the histories are gone.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        #region Balance Sheet mapping

        /// <summary>
        /// سطرهای تراز که نگاشت آنها لغو شده است
        /// </summary>
        public List<BalanceDataTemp> GetCanceledBalanceDataList(int balanceSheetId, List<string> codes)
        {
            // When CollectionHelpers.HasItems reports no codes, an empty list is returned and the
            // database is not queried.
            if (!CollectionHelpers.HasItems(codes))
                return new List<BalanceDataTemp>();

            // The code list becomes an IN filter in the query. Ordering by code makes the Line
            // numbers assigned later follow code order.
            var canceledData = balanceDataSet.Where(data => data.BalanceSheetId == balanceSheetId && codes.Contains(data.Code))
                .OrderBy(data => data.Code).ToList();

            // A null account type keeps every row.
            return MapBalanceDataToMappingModel(canceledData, null);
        }

        /// <summary>
        /// تبدیل سطرهای تراز به مدل نمایش در گرید نگاشت (در صورت انتخاب نوع حساب، فقط حساب های بدهکار یا بستانکار)
        /// </summary>
        private List<BalanceDataTemp> MapBalanceDataToMappingModel(List<BalanceData> balanceDataList, AccountType? accountType)
        {
            // Filtering runs in memory on the loaded list. Creditor keeps only rows with a nonzero
            // creditor amount and Debtor only rows with a nonzero debtor amount. Any other value,
            // including null, keeps all rows.
            var filtered = balanceDataList.AsEnumerable();
            if (accountType == AccountType.Creditor)
                filtered = filtered.Where(data => data.Creditor != 0);
            else if (accountType == AccountType.Debtor)
                filtered = filtered.Where(data => data.Debtor != 0);

            return filtered.Select((data, index) => new BalanceDataTemp
            {
                Id = data.Id.ToString(),
                Line = index + 1,
                Code = data.Code,
                Title = data.Title,
                DebtorNumber = data.Debtor,
                CreditorNumber = data.Creditor,
                Debtor = data.Debtor.DecimalToShowFormat(2, true),
                Creditor = data.Creditor.DecimalToShowFormat(2, true)
            }).ToList();
        }

        /// <summary>
        /// سطرهای تراز که با قانون نگاشت جابجا شده اند (شناسه و کد)
        /// </summary>
        public Tuple<List<int>, List<string>> FindMappedCodesByRule(MappingDataDeleteModel model)
        {
            // Only Id and Code are projected, which is enough to match histories by id and then
            // map the ids back to codes.
            var canceledData = balanceDataSet.Where(data => data.BalanceSheetId == model.BalanceSheetId && model.Codes.Contains(data.Code))
                .Select(data => new { data.Id, data.Code }).ToList();
            var canceledIds = canceledData.Select(data => data.Id).ToList();

            // Keeps only error-free histories for this exact period, tree, sheet and node whose
            // balance row is one of the requested rows, so rows mapped by hand or to another node
            // are left out.
            var ruleMappedIds = mappingHistories.Where(history => history.PeriodId == model.PeriodId &&
                                                                  history.TreeId == model.TreeId &&
                                                                  history.BalanceSheetId == model.BalanceSheetId &&
                                                                  history.NodeId == model.NodeId &&
                                                                  history.ErrorType == 0 &&
                                                                  canceledIds.Contains(history.BalanceDataId))
                .Select(history => history.BalanceDataId).Distinct().ToList();

            // Turns the rule-mapped ids back into codes. Distinct collapses codes shared by more
            // than one matched row.
            var ruleMappedCodes = canceledData.Where(data => ruleMappedIds.Contains(data.Id)).Select(data => data.Code).Distinct().ToList();

            // Item1 holds the balance data ids and Item2 their codes.
            return new Tuple<List<int>, List<string>>(ruleMappedIds, ruleMappedCodes);
        }

        /// <summary>
        /// گره های درخت پس از تغییر نگاشت، با وضعیت نگاشت تازه
        /// </summary>
        public List<MappingTreeViewModel> GetRefreshedMappingNodes(List<int> nodeIdList, int periodId, int treeId, int balanceSheetId)
        {
            // An empty or missing id list returns an empty list without calling the tree service.
            if (!CollectionHelpers.HasItems(nodeIdList))
                return new List<MappingTreeViewModel>();

            // Duplicate ids are removed before the nodes are fetched.
            var nodes = treeService.GetNodesByIdList(nodeIdList.Distinct().ToList(), periodId, false, true);
            // A node counts as mapped only if some mapping of this period, tree and sheet has at
            // least one MappingCode. A mapping row with no codes does not count.
            var mappedNodeIds = mappings.Where(mapping => mapping.PeriodId == periodId &&
                                                          mapping.TreeId == treeId &&
                                                          mapping.BalanceSheetId == balanceSheetId &&
                                                          mapping.MappingCodes.Any())
                .Select(mapping => mapping.NodeId).Distinct().ToList();

            // The result is a flat list: each model starts with no children.
            return nodes.Select(node => ToMappingTreeModel(node, mappedNodeIds.Contains(node.Id))).ToList();
        }

        /// <summary>
        /// Copies the node's display fields. IsMapped comes from the caller, and Children starts
        /// empty, so any nesting is left to the caller.
        /// </summary>
        private MappingTreeViewModel ToMappingTreeModel(NodeViewModel node, bool isMapped)
        {
            return new MappingTreeViewModel
            {
                Id = node.Id,
                Name = node.Name,
                Code = node.Code,
                NodeType = node.NodeType,
                NodeTemplate = node.NodeTemplate,
                ConsolidateCompany = node.ConsolidateCompany,
                ParentId = node.ParentId,
                RootId = node.RootId,
                Priority = node.Priority,
                Mappable = node.Mappable,
                IsMapped = isMapped,
                Children = new List<MappingTreeViewModel>()
            };
        }

        #endregion

        #region Mapping rules

        /// <summary>
        /// پیش نمایش سطرهای نگاشت نشده تراز که با قانون نگاشت مطابقت دارند
        /// </summary>
        public RulePreviewOutputModel GetMappingRulePreview(RulePreviewModel model)
        {
            // Codes returned by GetMappedBalanceCodes are excluded from the preview. The rule text
            // is turned into a predicate by ruleTranslator and applied to the sheet's rows.
            var mappedCodes = GetMappedBalanceCodes(model.PeriodId, model.TreeId, model.BalanceSheetId);
            var whereClause = ruleTranslator.TurnRuleToWhereClause(model.Rule);

            var matched = LoadBalanceDataBySheet(model.BalanceSheetId)
                .Where(data => !mappedCodes.Contains(data.Code))
                .Where(whereClause)
                .OrderBy(data => data.Code)
                .ToList();

            // Count and totals are computed over every matched row before paging, so they describe
            // the whole match and not only the current page.
            var result = new RulePreviewOutputModel
            {
                Total = matched.Count,
                TotalCreditor = matched.Sum(data => data.Creditor),
                TotalDebtor = matched.Sum(data => data.Debtor),
                DecimalWithSeparator = !model.ForExcel
            };

            // Excel export gets every row. Otherwise only the requested page is returned, and
            // DecimalWithSeparator is true only for the on-screen result.
            var rows = model.ForExcel ? matched : matched.Paging(model.PageNumber, model.PageSize).ToList();
            result.List = rows.Select(data => new BalanceDataPreviewModel
            {
                Id = data.Id.ToString(),
                Code = data.Code,
                Title = data.Title,
                Creditor = data.Creditor,
                Debtor = data.Debtor,
                DecimalWithSeparator = !model.ForExcel
            }).ToList();

            return result;
        }

        /// <summary>
        /// لغو نگاشت هایی که با اجرای قوانین انتخاب شده ساخته شده اند
        /// </summary>
        public void RollbackMappingRules(RuleApplyModel model)
        {
            // Collects the distinct balance data ids that the selected rules (IdList) mapped
            // without error.
            var appliedBalanceDataIds = FindMappingHistories(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList)
                .Where(history => history.ErrorType == 0)
                .Select(history => history.BalanceDataId).Distinct().ToList();

            // If the rules mapped nothing, it returns before loading mappings, and nothing is
            // committed.
            if (!CollectionHelpers.HasItems(appliedBalanceDataIds))
                return;

            // MappingCodes are loaded eagerly because the loop below reads them in memory, and
            // whole mappings delete their codes too.
            var sheetMappings = mappings.Include(mapping => mapping.MappingCodes)
                .Where(mapping => mapping.PeriodId == model.PeriodId &&
                                  mapping.TreeId == model.TreeId &&
                                  mapping.BalanceSheetId == model.BalanceSheetId)
                .ToList();

            var deletingMappings = new List<Mapping>();
            var deletingMappingCodes = new List<MappingCode>();

            // Example: a mapping with codes for rows 5, 6 and 7, with applied rows {5, 6}, loses
            // only those two codes and stays. If rows {5, 6, 7} were all applied, the whole
            // mapping is deleted.
            foreach (var mapping in sheetMappings)
            {
                var appliedCodes = mapping.MappingCodes.Where(code => appliedBalanceDataIds.Contains(code.BalanceDataId)).ToList();
                if (appliedCodes.Count == 0)
                    continue;

                if (appliedCodes.Count == mapping.MappingCodes.Count)
                    deletingMappings.Add(mapping);
                else
                    deletingMappingCodes.AddRange(appliedCodes);
            }

            if (CollectionHelpers.HasItems(deletingMappingCodes))
                _uow.DeleteThisRange(deletingMappingCodes);

            if (CollectionHelpers.HasItems(deletingMappings))
            {
                // A fully applied mapping's codes are deleted along with the mapping row itself.
                _uow.DeleteThisRange(deletingMappings.SelectMany(mapping => mapping.MappingCodes).ToList());
                _uow.DeleteThisRange(deletingMappings);
            }

            // Both deletions are saved in one bulk commit.
            _uow.BulkCommit();
        }

        /// <summary>
        /// گره هایی که هنگام اجرای قوانین انتخاب شده ساخته شده اند
        /// </summary>
        public List<int> GetGeneratedNodesForMapping(RuleApplyModel model)
        {
            // Takes every history entry with BuiltNode set, whatever its ErrorType, and returns
            // its distinct node ids.
            return FindMappingHistories(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList)
                .Where(history => history.BuiltNode)
                .Select(history => history.NodeId).Distinct().ToList();
        }

        /// <summary>
        /// حذف تاریخچه اجرای قوانین انتخاب شده؛ تاریخچه حذف شده برگردانده می شود
        /// </summary>
        public List<MappingHistory> DeleteApplyMappingRulesHistory(RuleApplyModel model)
        {
            // Reads the histories of the selected rules for this period, tree and sheet.
            var histories = FindMappingHistories(model.PeriodId, model.TreeId, model.BalanceSheetId, model.IdList);

            // When there are histories, they are deleted and committed at once. When there are
            // none, nothing is committed.
            if (CollectionHelpers.HasItems(histories))
            {
                _uow.DeleteThisRange(histories);
                _uow.BulkCommit();
            }

            // The deleted entries are still returned, so the caller can work from them, for
            // example with GetLastApplyStateOfMappingRules.
            return histories;
        }

        /// <summary>
        /// حذف تاریخچه قوانین برای سطرهای تراز که نگاشت آنها لغو شده است
        /// </summary>
        public void DeleteApplyMappingRulesHistory(MappingDataDeleteModel model, List<int> balanceIdList, out bool isBuiltNode)
        {
            // Unlike the other overload, this one does not filter by node: every history of the
            // given rows in this period, tree and sheet is taken.
            var histories = mappingHistories.Where(history => history.PeriodId == model.PeriodId &&
                                                              history.TreeId == model.TreeId &&
                                                              history.BalanceSheetId == model.BalanceSheetId &&
                                                              balanceIdList.Contains(history.BalanceDataId))
                .ToList();

            // isBuiltNode is true only when one of these histories built the node named in the
            // model.
            isBuiltNode = histories.Any(history => history.BuiltNode && history.NodeId == model.NodeId);

            // Deletions are only staged here. The caller's unit of work must commit them.
            if (CollectionHelpers.HasItems(histories))
                _uow.DeleteThisRange(histories);
        }

        /// <summary>
        /// آخرین وضعیت اجرای هر قانون: قانونی که دست کم یک سطر آن خطا داشته ناموفق است
        /// </summary>
        public Dictionary<ApplyState, List<int>> GetLastApplyStateOfMappingRules(List<MappingHistory> mappingHistories)
        {
            // Groups the entries by rule, then classifies each rule. Example: rule 4 with
            // ErrorType 0 and 3 entries becomes HasError, and rule 7 with only 0 entries becomes
            // Successful, giving {HasError: [4], Successful: [7]}. A state no rule reaches has no
            // key.
            return mappingHistories
                .GroupBy(history => history.MappingRuleId)
                .GroupBy(ruleHistories => ruleHistories.Any(history => history.ErrorType != 0) ? ApplyState.HasError : ApplyState.Successful,
                    ruleHistories => ruleHistories.Key)
                .ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// Sets the given apply state for this balance sheet on each listed rule, and commits once.
        /// Ids of rules outside this period and tree are ignored, and an empty list commits
        /// nothing.
        /// </summary>
        public void ResetMappingRulesLastApplyState(int periodId, int treeId, int balanceSheetId, List<int> mappingRuleIdList, ApplyState applyState)
        {
            if (!CollectionHelpers.HasItems(mappingRuleIdList))
                return;

            var rules = mappingRules.Where(rule => rule.PeriodId == periodId && rule.TreeId == treeId && mappingRuleIdList.Contains(rule.Id)).ToList();

            foreach (var rule in rules)
            {
                rule.UpdateLastApplyState(new MappingRuleLastApplyState { BalanceSheetId = balanceSheetId, ApplyState = applyState });
                _uow.MarkAsChanged(rule);
            }

            _uow.Commit();
        }

        /// <summary>
        /// Runs the single-state overload once per dictionary entry, so each state is committed
        /// separately.
        /// </summary>
        public void ResetMappingRulesLastApplyState(int periodId, int treeId, int balanceSheetId, Dictionary<ApplyState, List<int>> lastApplyStates)
        {
            foreach (var lastApplyState in lastApplyStates)
            {
                ResetMappingRulesLastApplyState(periodId, treeId, balanceSheetId, lastApplyState.Value, lastApplyState.Key);
            }
        }

        public void CopyPeriodMappingRules(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedNodes)
        {
            // The copy is done entirely by the stored procedure. The excluded node ids are passed
            // to it unchanged.
            _uow.CallProcedure(SqlStoreProcedures.SpCopyPeriodMappingRules, new SpPeriodCopyUserIdExcludeNodeIdInput(sourcePeriodId, destinationPeriodId, userId, excludedNodes));
        }

        #endregion

        #region Tree mapping

        /// <summary>
        /// گره های مبدا نگاشت شده روی گره مقصد
        /// </summary>
        public List<MappingTreeViewModel> GetNodeMappingsToDisplay(int periodId, int treeId, int nodeId)
        {
            // Every returned source node is marked as mapped, because each came from a mapping
            // into the destination node.
            var sourceNodeIds = GetMappedNodesUnderDestinationNode(periodId, treeId, 0, nodeId);
            if (!CollectionHelpers.HasItems(sourceNodeIds))
                return new List<MappingTreeViewModel>();

            return treeService.GetNodesByIdList(sourceNodeIds, periodId, false, true)
                .Select(node => ToMappingTreeModel(node, true))
                .ToList();
        }

        /// <summary>
        /// گره های مبدا تغییر یافته با وضعیت نگاشت؛ گره های نگاشت شده تنها در صورت نمایش نگاشت شده ها
        /// (یا نگه داشتن گره های شاخه) برگردانده می شوند
        /// </summary>
        public List<MappingTreeViewModel> GetRemainedSourceNodesToDisplay(int periodId, int treeId, List<int> mappedNodes, bool showMapped, bool keepMasters = false)
        {
            if (!CollectionHelpers.HasItems(mappedNodes))
                return new List<MappingTreeViewModel>();

            // Collects the distinct source node ids of every node mapping in the tree, to decide
            // which of the given nodes are mapped.
            var allMappedSources = GetNodeMappings(periodId, treeId, null)
                .SelectMany(nodeMapping => nodeMapping.NodeMappingSources)
                .Select(source => source.SourceNodeId).Distinct().ToList();

            // With showMapped, all nodes are kept. Otherwise only unmapped nodes are kept, plus
            // Branch nodes when keepMasters is set.
            return treeService.GetNodesByIdList(mappedNodes, periodId, false, true)
                .Select(node => ToMappingTreeModel(node, allMappedSources.Contains(node.Id)))
                .Where(node => showMapped || !node.IsMapped || (keepMasters && node.NodeType == NodeType.Branch))
                .ToList();
        }

        #endregion
    }
}
