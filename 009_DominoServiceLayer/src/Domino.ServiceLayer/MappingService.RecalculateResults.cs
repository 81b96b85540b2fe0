/*
 * Recalculates stored debtor and creditor totals for one period, balance sheet and tree.
 * ResetMappingResultToZero zeroes the existing mapping results and balance reports, then re-pairs
 * mapping templates when a mapping rule is selected. RecalculateMappingResult first checks that
 * balance counts match, returning an error if they do not. Otherwise it syncs mapping nodes from
 * templates, sums balance data into one mapping result per node, and builds branch balance reports
 * from those results. Each BulkCommit is followed by a reload, so every later step reads the rows
 * the earlier step wrote.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Web;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {

        #region iMappingService
        /// <summary>
        /// Loads the templates of one period and tree with their MappingTemplateCodes eagerly
        /// included, so the codes are already populated on the returned list.
        /// </summary>
        private List<MappingTemplate> FindMappingTemplates(int periodId, int treeId)
        {
            return mappingTemplates
                .Include(x => x.MappingTemplateCodes)
                .Where(x => x.PeriodId == periodId && x.TreeId == treeId)
                .ToList();
        }
        public void ResetMappingResultToZero(int periodId, int sheetId, int treeId)
        {
            // Zeroing runs before the rule check, so totals are cleared even when the method
            // returns early below.
            ZeroMappingResults(periodId, sheetId, treeId);
            ZeroBalanceReports(periodId, sheetId, treeId);

            // With no selected mapping rule the method stops after zeroing and pairs no templates.
            if (!CheckSelectedMappingRuleForMappingTemplate(treeId, periodId))
            {
                return;
            }

            var flatMappingTemplates = GetMappingTemplates(treeId, periodId);
            // Only templates with a nonzero SubstituteNodeId are passed as pairs; the full list
            // goes along as well.
            var mappingTemplates = flatMappingTemplates.Where(c => c.SubstituteNodeId != 0).ToList();

            MapTemplatePairs(mappingTemplates, flatMappingTemplates, periodId, treeId, sheetId);
        }

        private void ZeroMappingResults(int periodId, int sheetId, int treeId)
        {
            // Matches every MappingResult for the period, tree and sheet and sets only the two
            // totals to 0; other columns are left as they are.
            _uow.UpdateFromQuery<MappingResult>
                (
                                x => x.PeriodId == periodId
                                 && x.TreeId == treeId
                                 && x.BalancSheetId == sheetId,
                                x => new MappingResult
                                {
                                    TotalDebtor = 0,
                                    TotalCreditor = 0
                                }
                );
        }

        private void ZeroBalanceReports(int periodId, int sheetId, int treeId)
        {
            _uow.UpdateFromQuery<BalanceReport>
                (
                                x => x.TreeId == treeId
                                  && x.BalancSheetId == sheetId
                                  && x.PeriodId == periodId,
                                x => new BalanceReport
                                {
                                    TotalDebtor = 0,
                                    TotalCreditor = 0
                                }
                );
        }

        public ErrorMessage RecalculateMappingResult(int periodId, int sheetId, int treeId, CompanyType companyType)
        {
            // Returns an error when the counts do not match; missMatchedCodesCount feeds the
            // message text.
            if (!CompareBalanceCounts(treeId, sheetId, periodId, out var missMatchedCodesCount))
            {
                var errorModel = new ErrorMessage
                {
                    Code = ErrorCodes.MappingIsNotCompleteOnTree,
                    KeyValues=
                    {
                        new KeyValuePair {Key = "1", Value = treeService.GetTree<TreeViewModel>(treeId, periodId).Name },
                        new KeyValuePair {Key = "2", Value = string.Format(ErrorMessages.MissMatchedNodeNumbers,missMatchedCodesCount) },
                    }
                };
                return errorModel;
            }

            var allMappings = GetMappings(treeId, sheetId, periodId, null);
            var balanceData = balanceDataSet.Where(x => x.BalanceSheetId == sheetId).ToList();
            var mappingResult = GetMappingResults(treeId, periodId, sheetId);
            var mappingTemplates = GetMappingTemplates2(periodId, treeId);
            // Template sync runs only when templates exist; mappings are then committed and
            // reloaded, so the upsert sees any mapping nodes the sync added.
            if (CollectionHelpers.HasItems(mappingTemplates))
            {
                SyncMappingNodes(allMappings, balanceData, mappingTemplates, periodId);
                _uow.BulkCommit();
                allMappings = GetMappings(treeId, sheetId, periodId, null);
            }
            UpsertMappingResults(allMappings, balanceData, mappingResult);
            _uow.BulkCommit();
            // Results are reloaded after the commit so that newly inserted rows are included in
            // the branch reports.
            mappingResult = GetMappingResults(treeId, periodId, sheetId);
            var balanceReports = FindBalanceReports(periodId, treeId, sheetId);
            UpdateBranchReports(treeId, periodId, companyType, mappingResult, balanceReports);
            _uow.BulkCommit();

            // Null signals success; callers get an ErrorMessage only on a count mismatch.
            return null;
        }

        private List<BalanceReport> FindBalanceReports(int periodId, int treeId, int sheetId)
        {
            return BalanceReports
                .Where(x => x.PeriodId == periodId && x.TreeId == treeId && x.BalancSheetId == sheetId)
                .ToList();
        }

        private void UpsertMappingResults(List<Mapping> allMappings, List<BalanceData> balanceData, List<MappingResult> allMappingResult)
        {
            var calculatedMappingResult = new List<MappingResult>();
            foreach (var mapping in allMappings)
            {
                // Picks the balance rows whose Id is referenced by one of this mapping's codes.
                // For example, if the codes point to rows with Creditor 100 and 50, TotalCreditor
                // is 150. With no codes, both sums are 0.
                var validDatas = balanceData.Where(x => mapping.MappingCodes.Any(c => c.BalanceDataId == x.Id)).ToList();
                // An existing result is matched on sheet, period, tree and node, giving one result
                // per mapping node.
                var mappingMappingResult = allMappingResult.FirstOrDefault(x => x.BalancSheetId == mapping.BalanceSheetId && x.PeriodId == mapping.PeriodId && x.TreeId == mapping.TreeId && x.NodeId == mapping.NodeId);
                if (mappingMappingResult == null)
                {
                    var mappingResultAddModel = new MappingResultAddModel
                    {
                        TreeId = mapping.TreeId,
                        Periodid = mapping.PeriodId,
                        BalancSheetId = mapping.BalanceSheetId,
                        NodeId = mapping.NodeId,
                        CreatedByCategoryId = mapping.CreatedByCategoryId,
                        CreatedByUserId = mapping.CreatedByUserId,
                        TotalCreditor = validDatas.Sum(x => x.Creditor),
                        TotalDebtor = validDatas.Sum(x => x.Debtor),
                    };
                    // New results are collected here and added in a single AddThisRange after the
                    // loop.
                    calculatedMappingResult.Add(_mapper.Map<MappingResult>(mappingResultAddModel));
                    continue;
                }
                // Existing totals are overwritten rather than accumulated, so running the
                // recalculation again gives the same values.
                mappingMappingResult.TotalCreditor = validDatas.Sum(x => x.Creditor);
                mappingMappingResult.TotalDebtor = validDatas.Sum(x => x.Debtor);
                _uow.MarkAsChanged(mappingMappingResult);
            }
            // The created date is stamped on the new rows only, since updated rows are never put
            // in this list.
            calculatedMappingResult.SetCreatedDate();
            if (CollectionHelpers.HasItems(calculatedMappingResult))
            {
                _uow.AddThisRange(calculatedMappingResult);
            }
        }

        /// <summary>
        /// محسابه درصت مانده  مپينگ ها و گزارش مانده تراز
        /// </summary>
        private void UpdateBranchReports(int treeId, int periodId, CompanyType companyType, List<MappingResult> mappingResult, List<BalanceReport> balanceReports)
        {
            var searchTreeParams = new SearchTreeViewModel()
            {
                Id = treeId,
                CompanyType = companyType,
                CompanyId = CollectionHelpers.GetFirstItem(mappingResult).CreatedByCategoryId,
                PeriodId = periodId,
                BranchSelectable = true,
            };

            var nodes = treeService.GetMasterBranches<NodeViewModel>(searchTreeParams);

            // If there are no master branches, no balance reports are produced.
            if (!CollectionHelpers.HasItems(nodes))
            {
                return;
            }

            var calcedBalanceReports = new List<BalanceReport>();

            foreach (var node in nodes)
            {
                // Each master branch node contributes the reports computed from the mapping
                // results and existing balance reports, and these are concatenated.
                var calced = GetParentNodesMappingResult(node, mappingResult, balanceReports);
                calcedBalanceReports.AddRange(calced);
            }

            if (CollectionHelpers.HasItems(calcedBalanceReports))
            {
                calcedBalanceReports.SetCreatedDate();
                // The computed reports are added as new rows and written by the caller's following
                // BulkCommit.
                _uow.AddThisRange(calcedBalanceReports);
            }
        }

        #endregion

    }
}
