/*
 * Finds the balance rows of a sheet that are not yet mapped, checks rows against a tree node's
 * account type, and gathers sheet ids and rows by code. FindMappedBalanceData takes the
 * search-filtered query from BuildBalanceDataQuery, sorts it in the database, and then in memory
 * drops every row whose code appears among the codes that GetMappedBalanceCodes collects for the
 * same period, tree and sheet. The other helpers query the same mapping and balance sets on their
 * own.
 */
using AutoMapper;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels;
using Domino.Utility.Helper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using System.Data.Entity;
using Domino.Utility;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        private List<BalanceData> FindMappedBalanceData(MappingDataCollectionModel model)
        {
            List<string> mappedLedger = GetMappedBalanceCodes(model.PeriodId, model.TreeId, model.SheetId);
            // The GroupJoin, DefaultIfEmpty and null check form a left anti-join that keeps rows
            // whose code has no match in mappedLedger. For example, sheet codes A, B, C with
            // mapped codes [B, B] return A and C in sorted order.
            var result = BuildBalanceDataQuery(model.SheetId, model)
                             .OrderBy(model.SortProperty, (int)model.SortDirection).ToList()
                                            .GroupJoin(mappedLedger, item => item.Code, r => r, (lef, r) => new { balanceData = lef, blockGroup = r })
                                            .SelectMany(x => x.blockGroup.DefaultIfEmpty(), (x, r) => new { x.balanceData, code = r })
                                            .Where(r => r.code == null)
                                            .Select(s => s.balanceData).ToList();

            return result;
        }
        private List<string> GetMappedBalanceCodes(int periodId, int treeId, int balanceSheetId)
        {
            // Flattens the codes of every mapping that matches all three ids. The list can hold
            // duplicates and is empty when nothing matches.
            return mappings.Include(r=>r.MappingCodes).Where(r => r.TreeId == treeId
                                                                && r.PeriodId == periodId
                                                                && r.BalanceSheetId == balanceSheetId)
                                                                    .SelectMany(r => r.MappingCodes)
                                                                        .Select(r => r.BalanceDataCode).ToList();
        }
        private IQueryable<BalanceData> BuildBalanceDataQuery(int balanceSheetId, SearchingModel model)
        {
            var result = balanceDataSet.Where(r => r.BalanceSheetId == balanceSheetId);

            // With no search key, only the sheet filter applies.
            if (string.IsNullOrEmpty(model.SimpleSearchKey))
                return result;

            if (model.IsPatternSearch)
            {
                var regexPattern = model.LikePattern;

                if (!string.IsNullOrEmpty(regexPattern))
                {
                    // The pattern goes to SQL LIKE, so its wildcards are LIKE ones such as % and
                    // _.
                    result = result.Where(r => DbFunctions.Like(r.Code, regexPattern));
                }

                if (CollectionHelpers.HasItems(model.ForbiddenMatches))
                {
                    // Listed codes are removed even when they match the pattern.
                    result = result.Where(r => !model.ForbiddenMatches.Contains(r.Code));
                }
            }
            else
            {
                // Code and Title match case-insensitively, while Creditor and Debtor match against
                // their text form as given.
                result = result.Where(r => r.Code.ToLower().Contains(model.SimpleSearchKey.ToLower())
                            || r.Title.ToLower().Contains(model.SimpleSearchKey.ToLower())
                            || r.Creditor.ToString().Contains(model.SimpleSearchKey)
                            || r.Debtor.ToString().Contains(model.SimpleSearchKey));
            }

            return result;
        }

        private ErrorMessage CheckAccountTypeMismatch(int periodId, int treeId, List<BalanceData> selectedBalanceData)
        {
            ErrorMessage error = new ErrorMessage();
            NodeViewModel node = this.treeService.GetNode(periodId, treeId);

            // An Asset node counts rows with a nonzero Creditor, and any other type counts rows
            // with a nonzero Debtor. For example, an asset node with creditors 0, 5, 0 gives 1,
            // and 0 returns null.
            int invalidCount = node.AccountType == AccountType.Asset ? selectedBalanceData.Count(r => r.Creditor != 0) : selectedBalanceData.Count(r => r.Debtor != 0);
            if (invalidCount == 0) return null;

            error.Code = ErrorCodes.AccountTypesOfNodeAndDataAreDifferent;
            error.KeyValues.Add(new KeyValuePair { Key = "InvalidCount", Value = $"{invalidCount} " });
            // ValidCount carries the total number of selected rows, invalid ones included.
            error.KeyValues.Add(new KeyValuePair { Key = "ValidCount", Value = $"{selectedBalanceData.Count} " });
            error.KeyValues.Add(new KeyValuePair { Key = "NodeTitle", Value = node.Name ?? string.Empty });

            return error;
        }
        private List<BalanceData> ApplyMatchGroupsToNodes(List<int> balanceIds, List<string> codes)
        {
            // Each row whose code is in codes and whose sheet is in balanceIds is returned. A
            // repeated code in codes returns that row once per repeat.
            var balances = balanceDataSet.Join(codes, r => r.Code, code => code, (balance, code) => new { balanceData = balance, code = code })
                                .Where(r => balanceIds.Contains(r.balanceData.BalanceSheetId))
                                .Select(r => r.balanceData).ToList();

            return balances;
        }
        private List<int> GetBalanceSheetIds(int treeId, int periodId)
        {
            // These are the distinct sheet ids across all mappings of the tree and period.
            return mappings.Where(r => r.TreeId == treeId
                                     && r.PeriodId == periodId)
                                     .Select(r => r.BalanceSheetId).Distinct().ToList();
        }
    }
}
