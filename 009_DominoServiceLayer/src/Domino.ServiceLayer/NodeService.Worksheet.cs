/*
 * Holds the worksheet part of NodeService. It works out adjustment-item amounts from debit/credit
 * totals and hands company or group worksheet node changes to stored procedures. It also turns
 * key/node-code pairs into key-to-string maps of node amounts. Node amounts come either from
 * cached NodeValue lists keyed by period or from the node-values stored procedure, and most reads
 * and writes go through the shared unitOfWork, cacheProvider and treeSet members.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.Cache;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.FileStorage;
using Domino.ViewModels.ViewModels.BalanceReport;
using MongoDB.Bson;
using MongoDB.Driver.Core.Operations;
using Utility = Domino.Utility.Utility;
using Newtonsoft.Json;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.Constants;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        /// <summary>
        /// Nets the list's Creditor amounts (creditor-typed items only) against its Debtor amounts
        /// (debtor-typed items only). Items of any other account type are ignored. A positive or
        /// zero net stays on the debtor side. A negative net flips to creditor and its absolute
        /// value is stored, so the amount is never negative. Example: creditors 500 and debtors 800
        /// give -300, so the item becomes Creditor with 300. Creditors 800 and debtors 500 give
        /// Debtor with 300.
        /// </summary>
        public void RecalculateVarianceAdjustmentItem(AdjustmentItem targetItem,
            List<AdjustmentItem> adjustmentItems, NodeViewModel node)
        {
            var creditor = adjustmentItems
                .Where(g => g.AccountType == AccountType.Creditor)
                .Sum(g => g.Creditor);

            var debtor = adjustmentItems
                .Where(g => g.AccountType == AccountType.Debtor)
                .Sum(g => g.Debtor);

            var amount = creditor - debtor;
            var accountType = AccountType.Debtor;

            if (amount < 0)
            {
                accountType = AccountType.Creditor;
                amount = Math.Abs(amount);
            }

            targetItem.AccountType = accountType;
            targetItem.SetAmount(amount, node.CurrencyType);

            // Only flags the item as modified in the unit of work; nothing is written to the
            // database until that unit of work is saved.
            unitOfWork.MarkAsChanged(targetItem);
        }

        /// <summary>
        /// Sets the item to the gap between the node's reported totals and the item's own
        /// credit/debit, oriented by the node's account type. Only Balance and Income trees are
        /// computed; for any other tree type the variance stays 0.
        /// </summary>
        private void ApplyBalanceVariance(AdjustmentItem adjustmentItem,
            NodeViewModel node, CompanyType companyType, int userCompanyId)
        {
            decimal variance = 0;

            if (node.TreeType == TreeType.Balance)
            {
                var nodeValues = GetBalanceReportBasicByFilterBy(adjustmentItem.PeriodId, companyType, new List<int>() {node.Id});

                // Non-cumulative case: when the item belongs to the user's own company, rows of
                // every company for the node are summed. For another company only that company's
                // rows are summed. Cumulative: all rows for the node are summed.
                var nodeValuesResult = companyType != CompanyType.Cumulative ?
                    adjustmentItem.CompanyId == userCompanyId ?
                        nodeValues
                            .Where(p => p.NodeId == adjustmentItem.NodeId)
                            .ToList() :
                        nodeValues
                            .Where(p => p.NodeId == adjustmentItem.NodeId && p.CompanyId == adjustmentItem.CompanyId)
                            .ToList() :
                    nodeValues
                        .Where(p => p.NodeId == adjustmentItem.NodeId)
                        .ToList();

                if (!nodeValuesResult.Any())
                    variance = 0;
                else
                {
                    // The item's own amounts are removed from the totals so the variance excludes
                    // the item being adjusted. Example: Creditor node, totals 1000 credit / 400
                    // debit, item 100 credit / 0 debit, giving 900 - 400 = 500.
                    var value = nodeValuesResult.Sum(p => p.TotalCreditor) - adjustmentItem.Creditor;
                    var value2 = nodeValuesResult.Sum(p => p.TotalDebtor) - adjustmentItem.Debtor;
                    variance = node.AccountType == AccountType.Creditor ? value - value2 : value2 - value;
                }
            }
            else if (node.TreeType == TreeType.Income)
            {
                // Income trees read a single NodeValue row for the node instead of summing
                // balance-report rows.
                var nodeValues = CollectionHelpers.GetFirstItem(
                    GetNodeValues(adjustmentItem.PeriodId, companyType, new List<int> {node.Id}, null));

                var value = nodeValues.Creditor - adjustmentItem.Creditor;
                var value2 = nodeValues.Debtor - adjustmentItem.Debtor;
                variance = node.AccountType == AccountType.Creditor ? value - value2 : value2 - value;
            }

            // A positive variance is booked on the side opposite the node's account type; zero or
            // negative keeps the node's own side. The signed variance is passed to SetAmount as
            // is, unlike RecalculateVarianceAdjustmentItem, which passes an absolute amount.
            var accountType = variance > 0
                ? node.AccountType == AccountType.Creditor ? AccountType.Debtor : AccountType.Creditor
                : node.AccountType;

            adjustmentItem.AccountType = accountType;
            adjustmentItem.SetAmount(variance, node.CurrencyType);

            unitOfWork.MarkAsChanged(adjustmentItem);
        }

        /// <summary>
        /// Sends the company-level node changes to the company worksheet refresh procedure.
        /// CreatedByCategoryId is passed as the company id. Distinct uses the update type's default
        /// equality, so only entries equal under that comparer are dropped.
        /// </summary>
        private async Task SaveWorksheetAsync(WorksheetUpdateModel model)
        {
            await unitOfWork.CallProcedureAsync(SqlStoreProcedures.SpRefreshCompanyWorksheetFlow, new SpRefreshCompanyWorksheetFlowInput
            {
                PeriodId = model.PeriodId,
                CompanyId = model.CreatedByCategoryId,
                UserId = model.CreatedByUserId,
                TreeId = model.TreeId,
                NodeUpdates = model.CompanyNodeUpdates.Distinct().Select(g => new DbCompanyNodeUpdate
                {
                    NodeId = g.NodeId,
                    OldAdjustedAmount = g.OldAdjustedAmount,
                    NewAdjustedAmount = g.NewAdjustedAmount,
                    OldCreditAmount = g.OldCreditAmount,
                    NewCreditAmount = g.NewCreditAmount,
                    OldDebitAmount = g.OldDebitAmount,
                    NewDebitAmount = g.NewDebitAmount,
                    OldObligationAmount = g.OldObligationAmount,
                    NewObligationAmount = g.NewObligationAmount,
                    OldAdjustedObligationItemsAmount = g.OldAdjustedObligationItemsAmount,
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount
                }).ToList()
            });
        }

        /// <summary>
        /// Same mapping as SaveWorksheetAsync, but it sends GroupNodeUpdates to the group worksheet
        /// refresh procedure.
        /// </summary>
        private async Task UpdateWorksheetAsync(WorksheetUpdateModel model)
        {
            await unitOfWork.CallProcedureAsync(SqlStoreProcedures.SpRefreshGroupWorksheetFlow, new SpRefreshGroupWorksheetFlowInput
            {
                PeriodId = model.PeriodId,
                CompanyId = model.CreatedByCategoryId,
                UserId = model.CreatedByUserId,
                TreeId = model.TreeId,
                NodeUpdates = model.GroupNodeUpdates.Distinct().Select(g => new DbGroupNodeUpdate
                {
                    NodeId = g.NodeId,
                    OldAdjustedAmount = g.OldAdjustedAmount,
                    NewAdjustedAmount = g.NewAdjustedAmount,
                    OldCreditAmount = g.OldCreditAmount,
                    NewCreditAmount = g.NewCreditAmount,
                    OldDebitAmount = g.OldDebitAmount,
                    NewDebitAmount = g.NewDebitAmount,
                    OldObligationAmount = g.OldObligationAmount,
                    NewObligationAmount = g.NewObligationAmount,
                    OldAdjustedObligationItemsAmount = g.OldAdjustedObligationItemsAmount,
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount
                }).ToList()
            });
        }

        /// <summary>
        /// Maps each key to the cumulative balance of the node whose Code equals the pair's value.
        /// All nodes are fetched in one query. For a repeated key only the first pair is used.
        /// </summary>
        private Dictionary<string, string> BuildBalanceValues(List<KeyValuePair<string, string>> keyValueList,
            int periodId, List<NodeViewModel> nodes, AccountType reportVarianceAccountType)
        {
            var result = new Dictionary<string, string>();
            var nodeIds = nodes.Select(x => x.Id).ToList();
            var nodeValues = GetBalanceReportBasicByFilterBy(periodId, CompanyType.Cumulative, nodeIds);

            foreach (var item in keyValueList)
            {
                if (!result.ContainsKey(item.Key))
                {
                    var node = nodes.FirstOrDefault(p => p.Code == item.Value);
                    // When no node has the code, node?.Id is null, no row matches, and the key
                    // gets NO_VALUE.
                    var nodevalue = nodeValues.Where(p => p.NodeId == node?.Id).ToList();
                    if (!nodevalue.Any())
                    {
                        result.Add(item.Key, "NO_VALUE");
                        continue;
                    }

                    var fixedValue = node.AccountType == AccountType.Creditor
                        ? nodevalue.Sum(x => x.TotalCreditor) - nodevalue.Sum(x => x.TotalDebtor)
                        : nodevalue.Sum(x => x.TotalDebtor) - nodevalue.Sum(x => x.TotalCreditor);


                    // With no report side (None), the absolute sum of FinalBalance is used instead
                    // of fixedValue. Otherwise fixedValue is kept when the report side matches the
                    // node and negated when it does not. Example: Debtor node, 700 debit / 200
                    // credit gives 500; a Creditor report gives -500.
                    var res = reportVarianceAccountType == AccountType.None
                        ? Math.Abs(nodevalue.Sum(x => x.FinalBalance))
                        : reportVarianceAccountType == node.AccountType
                            ? fixedValue
                            : -1 * fixedValue;
                    // decimal.ToString() formats with the current culture, so the decimal
                    // separator depends on the thread culture.
                    result.Add(item.Key, res.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Like BuildBalanceValues, but it reads self-company NodeValue rows. A key gets NO_VALUE
        /// when no node has the code or the node's Value is null or empty.
        /// </summary>
        private Dictionary<string, string> BuildNodeValueStrings(List<KeyValuePair<string, string>> keyValueList,
            int periodId, List<NodeViewModel> nodes, AccountType reportVarianceAccountType)
        {
            var result = new Dictionary<string, string>();
            var nodeIds = nodes.Select(x => x.Id).ToList();
            var nodeValues = GetNodeValues(periodId, CompanyType.Self, nodeIds, null);

            foreach (var item in keyValueList)
            {
                if (!result.ContainsKey(item.Key))
                {
                    var node = nodes.FirstOrDefault(p => p.Code == item.Value);
                    if (node == null)
                    {
                        result.Add(item.Key, "NO_VALUE");
                        continue;
                    }

                    var nodevalue = nodeValues.FirstOrDefault(p => p.NodeId == node.Id);
                    if (string.IsNullOrEmpty(nodevalue?.Value))
                    {
                        result.Add(item.Key, "NO_VALUE");
                        continue;
                    }

                    // CashFlow nodes net Creditor and Debtor toward the node's account type. Other
                    // tree types parse the stored Value string, and decimal.Parse throws when that
                    // text is not a number in the current culture.
                    var fixedValue = node.TreeType == TreeType.CashFlow
                        ? node.AccountType == AccountType.Creditor
                            ? nodevalue.Creditor - nodevalue.Debtor
                            : nodevalue.Debtor - nodevalue.Creditor
                        : decimal.Parse(nodevalue.Value);

                    // Here None takes the absolute value of fixedValue itself, whereas
                    // BuildBalanceValues uses FinalBalance.
                    var res = reportVarianceAccountType == AccountType.None
                        ? Math.Abs(fixedValue)
                        : reportVarianceAccountType == node.AccountType
                            ? fixedValue
                            : -1 * fixedValue;
                    result.Add(item.Key, res.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns each node's stored Value string unchanged, with no parsing or sign handling.
        /// Missing nodes or empty values give NO_VALUE, and for a repeated key the first pair wins.
        /// </summary>
        private Dictionary<string, string> BuildNodeValues(List<KeyValuePair<string, string>> keyValueList,
            int periodId, List<NodeViewModel> nodes)
        {
            var result = new Dictionary<string, string>();
            var nodeIds = nodes.Select(x => x.Id).ToList();
            var nodeValues = GetNodeValues(periodId, CompanyType.Self, nodeIds, null);

            foreach (var item in keyValueList)
            {
                if (!result.ContainsKey(item.Key))
                {
                    var node = nodes.FirstOrDefault(p => p.Code == item.Value);
                    if (node == null)
                    {
                        result.Add(item.Key, "NO_VALUE");
                        continue;
                    }

                    var nodevalue = nodeValues.FirstOrDefault(p => p.NodeId == node?.Id);

                    var value = string.IsNullOrEmpty(nodevalue?.Value) ? "NO_VALUE" : nodevalue.Value;

                    result.Add(item.Key, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Serves node values from the per-period cache when present. Self with a non-empty
        /// periodIdList filters by those periods and ignores periodId. Self without it, and
        /// Cumulative, filter by periodId. A cache miss or any other company type falls through to
        /// the stored procedure, whose result is not cached here.
        /// </summary>
        private List<NodeValue> GetNodeValues(int periodId, CompanyType companyType, List<int> nodeIdList, List<int> periodIdList = null)
        {
            var cacheKey = FormatItemKey(periodId);

            var values = cacheProvider.GetFromCache<List<NodeValue>>(cacheKey);

            if (values != null)
            {
                switch (companyType)
                {
                    case CompanyType.Self:
                        return periodIdList != null && periodIdList.Any() ? values
                            .Where(p => nodeIdList.Contains(p.NodeId) && periodIdList.Contains(p.PeriodId))
                            .ToList() : values
                                .Where(p => nodeIdList.Contains(p.NodeId) && p.PeriodId == periodId).ToList();
                    case CompanyType.Cumulative:
                        return values.Where(p => nodeIdList.Contains(p.NodeId) && p.PeriodId == periodId).ToList();
                }
            }

            return CallNodeValuesProcedure<NodeValue>(periodId, companyType, false, nodeIdList, periodIdList);
        }

        /// <summary>
        /// Builds the procedure input: node ids become id-list rows, and a null periodIdList
        /// becomes an empty list. isMapping is forwarded unchanged.
        /// </summary>
        private List<T> CallNodeValuesProcedure<T>(int periodId, CompanyType companyType, bool isMapping,
            List<int> nodeIdList, List<int> periodIdList)
        {
            return unitOfWork.CallProcedure<T>(SqlStoreProcedures.SpGetNodeValues,
                new SpGetNodeValuesInput
                {
                    IsMapping = isMapping,
                    PeriodId = periodId,
                    CompanyType = companyType,
                    NodeIdList = nodeIdList.Select(x => new DbIdListModel { Id = x }).ToList(),
                    PeriodIdList = (periodIdList ?? new List<int>()).Select(x => new DbIdListModel { Id = x }).ToList()
                }, false).ToList();
        }

        /// <summary>
        /// Returns id/tree-type pairs for treeSet rows of the period whose Id is in the list; ids
        /// with no row are simply absent. The anonymous projection runs in the query, and the
        /// KeyValuePair is built in memory after the first ToList, because LINQ to Entities cannot
        /// call a parameterized constructor.
        /// </summary>
        private List<KeyValuePair<int, TreeType>> GetTreeTypes(List<int> nodeIdList, int periodId)
        {
            return treeSet.Where(p => p.PeriodId == periodId &&
                                             nodeIdList.Contains(p.Id))
                .Select(p => new
                {
                    p.Id,
                    p.TreeType
                }).ToList()
                .Select(p => new KeyValuePair<int, TreeType>(p.Id, p.TreeType))
                .ToList();
        }

        /// <summary>
        /// Returns the path rows produced by the node-path procedure for the given nodes and
        /// period. withRoot is passed straight to the procedure.
        /// </summary>
        public async Task<List<NodePathViewModel>> GetPathOfNodesAsync(List<int> nodeIdList, bool withRoot, int periodId)
        {
            return (await unitOfWork.CallProcedureAsync<NodePathViewModel>(SqlStoreProcedures.SpGetNodePath,
                new SpGetPathNodesInput
                {
                    PeriodId = periodId,
                    WithRoot = withRoot,
                    NodeIdList = nodeIdList.Select(n => new DbIdListModel { Id = n }).ToList()
                })).ToList();
        }
    }
}
