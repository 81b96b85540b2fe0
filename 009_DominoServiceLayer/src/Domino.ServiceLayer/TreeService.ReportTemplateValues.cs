/*
 * Builds the value data behind tree reports and report templates, either by summing stored node
 * values and balance reports held in service fields or by calling a stored procedure.
 * GetNodeValueParts produces a searchable, sorted, paged list of per-company totals for cash-flow
 * trees. GetNodeValuesForReportTemplate fills each calculation option in place with the
 * procedure's rows. GetNodesValueByCodes resolves node codes to string values by sending
 * balance-sheet and profit-and-loss nodes down a balance-report or group path and cash-flow nodes
 * down a company path.
 */
using Domino.DataLayer.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.DataLayer;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        public NodeValuePageModel GetNodeValueParts(NodeValueFilterModel filterModel, List<ConsolidatedPeriod> periods)
        {
            // The root id is read with .Value, so a node without a RootId throws here, before the
            // null-conditional name reads below.
            var tree = GetTree<TreeViewModel>(filterModel.Node.RootId.Value, filterModel.GroupPeriodId);
            var nodeValueParts = new List<NodeValuePart>();
            var result = new NodeValuePageModel
            {
                Tree = tree?.Name,
                Node = filterModel.Node?.Name
            };

            // With no periods the result carries only the tree and node names, and Total, List and
            // Sum stay unset.
            if (!CollectionHelpers.HasItems(periods)) return result;

            var treeType = filterModel.Node.TreeType;
            // Only cash-flow trees and their mappings are totalled; every other tree type returns
            // the names-only result.
            if (treeType != TreeType.CashFlow && treeType != TreeType.CashFlowMapping)
                return result;

            var companyIds = periods.Select(s => s.CompanyId).ToList();
            // Company names are fetched once for all periods and then matched per period by id, so
            // a company that is not found leaves Company null.
            var companies = companyService.GetByIdList<SelectItem>(companyIds, filterModel.ReferencePeriod);
            foreach (var period in periods)
            {
                var filteredNodes = filterModel.LeavesUnderNode[period.CompanyPeriodId];
                if (!CollectionHelpers.HasItems(filteredNodes)) continue;
                // The stored leaf ids are reloaded for this period and reduced to nodes that are
                // still leaves, so only leaf values are summed.
                filteredNodes = GetNodesByIdList(filteredNodes, period.CompanyPeriodId, false, false).Where(w => w.IsLeaf).Select(s => s.Id).ToList();

                var companyId = period.CompanyId;
                var company = companies.FirstOrDefault(w => w.Value == companyId)?.Text;

                var periodId = period.CompanyPeriodId;
                var nodeValuesOnThatPeriodAndAccLeaves =
                    nodeValues.Where(w => w.PeriodId == periodId && filteredNodes.Contains(w.NodeId)).ToList();
                // A period with no matching node values adds no row, which is why Total can be
                // smaller than the number of periods.
                if (!CollectionHelpers.HasItems(nodeValuesOnThatPeriodAndAccLeaves)) continue;

                // ValueType comes from the first matching value. The sum skips empty strings and
                // any value whose state is not Normal, so values 10, "" and 5 give 15.
                var nodeValuePart = new NodeValuePart
                {
                    Company = company,
                    ValueType = nodeValuesOnThatPeriodAndAccLeaves.FirstOrDefault().ValueType,
                    DecimalValue = nodeValuesOnThatPeriodAndAccLeaves.Where(q => !string.IsNullOrEmpty(q.Value) && q.ValueState == ValueState.Normal).Sum(s => Convert.ToDecimal(s.Value))
                };
                nodeValueParts.Add(nodeValuePart);
            }

            // The search key is a case-sensitive substring match on the company name or the value
            // text.
            if (!string.IsNullOrEmpty(filterModel.SimpleSearchKey))
                nodeValueParts = nodeValueParts.Where(w => (w.Company ?? string.Empty).Contains(filterModel.SimpleSearchKey) || (w.Value ?? string.Empty).Contains(filterModel.SimpleSearchKey)).ToList();

            // Total is counted after the search filter but before paging, so it reports all
            // matching rows, not just the current page.
            result.Total = nodeValueParts.Count;
            result.List = nodeValueParts
                .OrderBy(filterModel.SortProperty, (int)filterModel.SortDirection)
                .Paging(filterModel.PageNumber, filterModel.PageSize)
                .ToList();
            // The sum covers every filtered row, not only the page. It is formatted with 0
            // decimals when the tree's value type is Number and with 2 decimals otherwise.
            result.Sum = nodeValueParts.Sum(x => x.DecimalValue)
                    .DecimalToShowFormat(tree?.ValueType == Domino.CommonResource.Enums.ValueType.Number ? 0 : 2, true);

            return result;
        }


        /// <summary>
        /// Maps the node for the period and attaches the first Normal-state stored value that
        /// matches the tree, period and node, or an empty balance when none matches.
        /// </summary>
        public LeafMappingDataModel GetCashFlowNodeValue(int treeId, int nodeId, int periodId)
        {
            var node = GetNode(nodeId, periodId);
            var nodeValue = nodeValues.FirstOrDefault(w => w.TreeId == treeId && w.PeriodId == periodId && w.NodeId == nodeId && w.ValueState == ValueState.Normal);

            var result = mapper.Map<LeafMappingDataModel>(node);
            result.Balance = nodeValue?.Value ?? "";
            return result;
        }

        /// <summary>
        /// Mutates each option in place. An option whose procedure call returns no rows keeps its
        /// previous TreeType, NodesWithValue and HasAccountType.
        /// </summary>
        public void GetNodeValuesForReportTemplate(List<NodeCalculationOption> calculationModels, CompanyType currentCompanyType)
        {
            foreach (var item in calculationModels)
            {
                var nodeValues = CallReportTemplateProcedure(item, currentCompanyType, accountingValue: true, signed: false);
                if (CollectionHelpers.HasItems(nodeValues))
                {
                    // Only leaf rows get a computed DecimalValue, using the option's display case
                    // and decimal count.
                    nodeValues.Where(w => w.IsLeaf).ToList().ForEach(e => e.DecimalValue = e.GetDecimalValue(item.DisplayCaseType, item.DecimalCount));
                    // The tree type is taken from the first returned row, which assumes all rows
                    // belong to one tree.
                    item.TreeType = nodeValues.FirstOrDefault().TreeType;
                    item.NodesWithValue = nodeValues;
                    item.HasAccountType = item.TreeType == TreeType.BalanceSheet || item.TreeType == TreeType.BalanceSheetMapping || item.TreeType == TreeType.ProfitAndLoss;
                }
            }
        }

        /// <summary>
        /// Null consolidated company and period ids are sent as 0, and the option's node ids are
        /// passed as a list of id rows.
        /// </summary>
        private List<NodeViewModel> CallReportTemplateProcedure(NodeCalculationOption item, CompanyType currentCompanyType, bool accountingValue, bool signed)
        {
            return unitOfWork
                .CallProcedure<NodeViewModel>(SqlStoreProcedures.SpGetNodeValuesForReportTemplate, new SpGetNodeValuesForReportTemplateInput
                {
                    PeriodId = item.PeriodId,
                    CompanyType = currentCompanyType,
                    ValueSource = item.ValueSource,
                    ConsolidatedCompany = item.ConsolidatedCompany.GetValueOrDefault(),
                    ConsolidatedCompanyPeriod = item.ConsolidatedCompanyPeriod.GetValueOrDefault(),
                    AccountingValue = accountingValue,
                    Signed = signed,
                    ValueAccountType = item.ValueAccountType,
                    NodeIdList = item.Nodes.Select(s => new DbIdListModel() { Id = s }).ToList()
                }, false)
                .ToList();
        }
        /// <summary>
        /// Each pair's Key becomes the output key and its Value is the node code looked up.
        /// Dictionary.Add throws if two returned nodes map to the same key.
        /// </summary>
        public Dictionary<string, string> GetNodesValueByCodes(List<KeyValuePair<string, string>> codes, int periodId, CompanyType companyType, bool accountingValue = false, int consolidatedPeriod = 0, bool signed = false)
        {
            var keyValue = new Dictionary<string, string>();
            var nodes = GetNodesByCodeList(codes.Select(s => s.Value).ToList(), periodId);
            foreach (var item in SplitNodeValues(nodes, periodId, companyType, accountingValue, consolidatedPeriod, signed))
            {
                // The first pair whose code matches wins, so repeating a code under several keys
                // returns the value under the first key only.
                var codeValue = codes.FirstOrDefault(w => w.Value == item.Key.Code);
                keyValue.Add(codeValue.Key, item.Value);
            }
            return keyValue;
        }

        /// <summary>
        /// Nodes of any tree type other than BalanceSheet, ProfitAndLoss or CashFlow are dropped
        /// and produce no entry.
        /// </summary>
        private Dictionary<NodeViewModel, string> SplitNodeValues(List<NodeViewModel> nodes, int periodId, CompanyType companyType, bool accountingValue, int consolidatedCompanyPeriod, bool signed)
        {
            var keyValue = new Dictionary<NodeViewModel, string>();

            var treeTypeNodes = nodes.Where(w => w.TreeType == TreeType.BalanceSheet || w.TreeType == TreeType.ProfitAndLoss).ToList();
            var cashFlowTypeNodes = nodes.Where(w => w.TreeType == TreeType.CashFlow).ToList();

            if (treeTypeNodes.Count > 0)
                foreach (var item in GetNodeValuesBySource(treeTypeNodes, periodId, companyType, accountingValue, consolidatedCompanyPeriod, signed, ValueSource.Amount))
                    keyValue.Add(item.Key, item.Value);

            if (cashFlowTypeNodes.Count > 0)
                foreach (var item in BuildCompanyNodeValues(cashFlowTypeNodes, periodId))
                    keyValue.Add(item.Key, item.Value);

            return keyValue;
        }

        private Dictionary<NodeViewModel, string> GetNodeValuesBySource(List<NodeViewModel> nodes, int periodId, CompanyType companyType, bool accountingValue, int consolidatedCompanyPeriod, bool signed, ValueSource valueSource)
        {
            // Non-group companies read balance reports directly. Only the group path uses the
            // consolidated period and the value source.
            if (companyType != CompanyType.Group)
                return GetBalanceReportValues(nodes, periodId, accountingValue, signed);
            return BuildGroupNodeValues(nodes, periodId, accountingValue, consolidatedCompanyPeriod, signed, valueSource);
        }

        private Dictionary<NodeViewModel, string> GetBalanceReportValues(List<NodeViewModel> nodes, int periodId, bool accountingValue, bool signed)
        {
            var keyValue = new Dictionary<NodeViewModel, string>();

            var nodesIds = nodes.Select(s => s.Id).ToList();
            // All reports for the requested nodes and period are loaded once and then split per
            // node, so a node without reports yields "0".
            var balanceReportsWithNodesOnThatPeriod = balanceReports.Where(q => nodesIds.Contains(q.NodeId) && q.PeriodId == periodId).ToList();
            foreach (var node in nodes)
            {
                if (accountingValue)
                {
                    var balanceReportsOnNode = balanceReportsWithNodesOnThatPeriod.Where(w => w.NodeId == node.Id).ToList();
                    // Asset nodes take debtors minus creditors and all other nodes take creditors
                    // minus debtors, keeping the sign. For example, debtors 150 and creditors 40
                    // give 110 for an asset node and -110 otherwise.
                    var balance = node.AccountType == AccountType.Assets ?
                            Convert.ToDecimal(balanceReportsOnNode.Sum(s => s.Debtors()) - balanceReportsOnNode.Sum(s => s.Creditors())) :
                            Convert.ToDecimal(balanceReportsOnNode.Sum(s => s.Creditors()) - balanceReportsOnNode.Sum(s => s.Debtors()));

                    keyValue.Add(node, balance.ToString());
                }
                else
                {
                    var balance = balanceReportsWithNodesOnThatPeriod.Where(w => w.NodeId == node.Id).Sum(s => s.Balance());
                    // Without signed, the sign is dropped, so -250 and 250 both become "250".
                    var balanceStr = signed ? balance.ToString() : Math.Abs(balance).ToString();

                    keyValue.Add(node, balanceStr);
                }
            }

            return keyValue;
        }
    }
}
