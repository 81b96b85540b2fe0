/*
 * Evaluates adjustment formulas by mapping each node code a formula names to a value string, then
 * passing that name-to-value map to FormulaCalculator. For a group, CalculateGroupFormula merges
 * ownership percentages with node values from GetGroupNodesValueByCodes. That method sorts the
 * referenced nodes by tree type and sends each set to its own reader: Iran financial statement
 * nodes go to group balance records, local system nodes to company node values, and free-tree
 * nodes to per-period consolidated values. Each reader loads its rows with one GetNodeValueRecords
 * call over SpGetNodeValues and writes "0" for codes it cannot resolve to a value.
 * CalculateCompanyFormula is the single-company counterpart, and both calculations return null
 * when the calculator yields no value.
 */
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.Utility.Helper;
using Domino.DomainClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {

        #region Calculation

        /// <summary>
        /// Builds one lookup for the calculator, with ownership percentages first and node values
        /// after. The two key sets must not overlap, because ToDictionary throws on a repeated key.
        /// allPeriodIds maps each consolidated company's id to its own period id, so free-tree
        /// codes can be read from the company's period instead of the group's.
        /// </summary>
        public decimal? CalculateGroupFormula(string formula, int periodId, int groupId,int referencePeriod ,AccountType destAccountType = AccountType.None)
        {
            var ownershipPercentages = new Dictionary<string, string>();

            var nodeDetails = FormulaExtractor.ExtractCodeDetails(formula);

            var allPeriodIds = periodService.GetConsolidatedPeriods(periodId).ToDictionary(x => x.CompanyId, x => x.CompanyPeriodId);
            var ownershipDetails = FormulaExtractor.ExtractOwnerships(formula);
            var ownershipPercentagebyCode = ownershipService.GetPercentages(groupId, periodId, ownershipDetails , referencePeriod);
            // A null result from GetPercentages leaves the map empty, so a formula without
            // ownership terms still evaluates.
            if (ownershipPercentagebyCode != null)
            {
                ownershipPercentages = ownershipPercentagebyCode;
            }
            var nodesValueList = GetGroupNodesValueByCodes(nodeDetails, periodId, groupId, allPeriodIds, destAccountType);
            ownershipPercentages = ownershipPercentages.Concat(nodesValueList).ToDictionary(x => x.Key, x => x.Value);

            var result = FormulaCalculator.Calculate(formula, ownershipPercentages, true);


            if (!result.HasValue)
            {
                return null;
            }

            return result.Value;

        }

        /// <summary>
        /// Each detail pairs a formula token (the key) with its parts, and part 0 is the node code
        /// used for lookup. Nodes are fetched once for all codes and split by tree type. A code
        /// whose node is not found, or has none of the three types handled here, gets no entry at
        /// all. Each branch passes on only the details whose node code is in its own node list, and
        /// the partial maps are merged.
        /// </summary>
        public Dictionary<string, string> GetGroupNodesValueByCodes(List<KeyValuePair<string, string[]>> nodeDetails, int periodId, int groupId, Dictionary<int, int> consolidationInfo, AccountType destAccountType = AccountType.None)
        {
            var nodesValueList = new Dictionary<string, string>();
            var treeCodes = nodeDetails.Select(x => x.Value).Select(x => x[0]).ToList();
            var nodes = GetNodesByCodeList(treeCodes, periodId);

            var iranFsNodeList = nodes.Where(x => x.TreeType == TreeType.IranFinancialStatement).ToList();
            var localSystemNodes = nodes.Where(x => x.TreeType == TreeType.LocalSystem).ToList();
            var freeTreeNodes = nodes.Where(x => x.TreeType == TreeType.FreeTree).ToList();

            if (iranFsNodeList.Any())
            {
                var iranFsCodes = nodeDetails.Where(x => iranFsNodeList.Select(y => y.Code).Contains(x.Value[0])).ToList();
                nodesValueList = nodesValueList
                   .Concat(GetGroupBalanceValues(iranFsCodes, periodId, groupId, iranFsNodeList, destAccountType))
                   .ToDictionary(x => x.Key, x => x.Value);

            }

            if (localSystemNodes.Any())
            {
                var localSystemCodes = nodeDetails.Where(x => localSystemNodes.Select(y => y.Code).Contains(x.Value[0])).ToList();
                nodesValueList = nodesValueList
                   .Concat(GetCompanyNodeValues(localSystemCodes, periodId, localSystemNodes, destAccountType))
                   .ToDictionary(x => x.Key, x => x.Value);

            }

            if (freeTreeNodes.Any())
            {
                var freeTreeCodes = nodeDetails.Where(x => freeTreeNodes.Select(y => y.Code).Contains(x.Value[0])).ToList();
                nodesValueList = nodesValueList
                   .Concat(GetConsolidatedNodeValues(freeTreeCodes, periodId, groupId, consolidationInfo, freeTreeNodes))
                   .ToDictionary(x => x.Key, x => x.Value);

            }

            return nodesValueList;
        }

        /// <summary>
        /// Reads GroupBalanceReport rows in mapping mode for all listed nodes in one call. Part 1
        /// of a code chooses whose rows count: "~" followed by the group id means every company's
        /// rows, and anything else is parsed as a company id, so it must be an integer. Part 2
        /// chooses between the base totals and totals that include confirmed flows. A token seen
        /// twice is computed only once, and the first occurrence is kept.
        /// </summary>
        private Dictionary<string, string> GetGroupBalanceValues(List<KeyValuePair<string, string[]>> codes, int periodId, int groupId, List<NodeViewModel> iranFsNodeList, AccountType destAccountType)
        {

            var nodesValueList = new Dictionary<string, string>();
            var nodeIdList = iranFsNodeList.Select(x => x.Id).ToList();

            var records = GetNodeValueRecords<GroupBalanceReport>(periodId, CompanyType.None, true, nodeIdList);
            foreach (var code in codes)
            {
                if (!nodesValueList.ContainsKey(code.Key))
                {
                    var formulaCodes = code.Value;
                    var nodeModel = iranFsNodeList.FirstOrDefault(x => x.Code == formulaCodes[0]);
                    var visibleAlgorithm = formulaCodes[1] == string.Format("~{0}", groupId) ? 0 : int.Parse(formulaCodes[1]);

                    var companyRecords = visibleAlgorithm == 0 ? records.Where(x => x.NodeId == nodeModel.Id).ToList() : records.Where(x => x.NodeId == nodeModel.Id && x.CompanyId == visibleAlgorithm).ToList();
                    if (!companyRecords.Any())
                    {
                        nodesValueList.Add(code.Key, "0");
                        continue;
                    }
                    else if (destAccountType != AccountType.None)
                    {
                        // With a destination side, the balance is taken on the node's own side and
                        // flipped when the two sides differ. Example: a debtor node with base
                        // debits of 6000 and credits of 1000 gives 5000, and for a Creditor
                        // destination the stored string is "-5000".
                        var nodeValue = formulaCodes[2] == FormulaValueSource.BaseValue ? (nodeModel.AccountType == AccountType.Debtor ? companyRecords.Sum(x => x.TotalDebtor) - companyRecords.Sum(x => x.TotalCreditor) : companyRecords.Sum(x => x.TotalCreditor) - companyRecords.Sum(x => x.TotalDebtor)) : (nodeModel.AccountType == AccountType.Debtor ? companyRecords.Sum(x => (x.TotalDebtor + x.ConfirmedDebtorFlow)) - companyRecords.Sum(x => (x.TotalCreditor + x.ConfirmedCreditorFlow)) : companyRecords.Sum(x => (x.TotalCreditor + x.ConfirmedCreditorFlow)) - companyRecords.Sum(x => (x.TotalDebtor + x.ConfirmedDebtorFlow)));
                        var nodeValueStr = destAccountType == nodeModel.AccountType ? nodeValue.ToString() : (-1 * nodeValue).ToString();
                        nodesValueList.Add(code.Key, nodeValueStr);
                        continue;
                    }
                    else
                    {
                        // Without a destination side only the size counts: debit minus credit,
                        // made positive. The example above therefore yields "5000" whichever side
                        // the node sits on.
                        var nodeValue = Math.Abs(formulaCodes[2] == FormulaValueSource.BaseValue ? companyRecords.Sum(x => x.TotalDebtor) - companyRecords.Sum(x => x.TotalCreditor) : companyRecords.Sum(x => (x.TotalDebtor + x.ConfirmedDebtorFlow) - (x.TotalCreditor + x.ConfirmedCreditorFlow)));
                        nodesValueList.Add(code.Key, nodeValue.ToString());
                        continue;
                    }

                }
            }

            return nodesValueList;
        }

        /// <summary>
        /// Reads NodeValue rows in non-mapping mode for the given period and maps each token to one
        /// value string. A token with no matching node, no row or an empty Value becomes "0", and
        /// only the first row found for a node is used.
        /// </summary>
        private Dictionary<string, string> GetCompanyNodeValues(List<KeyValuePair<string, string[]>> codes, int periodId, List<NodeViewModel> groupNodeList, AccountType destAccountType)
        {

            Dictionary<string, string> nodesValueList = new Dictionary<string, string>();
            var nodeIdList = groupNodeList.Select(x => x.Id).ToList();
            var records = GetNodeValueRecords<NodeValue>(periodId, CompanyType.None, false, nodeIdList);

            foreach (var code in codes)
            {
                if (nodesValueList.ContainsKey(code.Key))
                {
                    continue;
                }
                var nodeModel = groupNodeList.FirstOrDefault(x => x.Code == code.Value[0]);
                if (nodeModel == null)
                {
                    nodesValueList.Add(code.Key, "0");
                    continue;
                }
                var nodeValue = records.FirstOrDefault(x => x.NodeId == nodeModel.Id);
                if (string.IsNullOrEmpty(nodeValue?.Value))
                {
                    nodesValueList.Add(code.Key, "0");
                    continue;
                }
                // Free-tree nodes take their value from the Debtor and Creditor columns. All other
                // nodes use the stored Value string, parsed with the current culture.
                var originalValue = nodeModel.TreeType == TreeType.FreeTree ? nodeModel.AccountType == AccountType.Debtor ? nodeValue.Creditor - nodeValue.Debtor : nodeValue.Debtor - nodeValue.Creditor : decimal.Parse(nodeValue.Value);
                // If either the destination or the node has no side, the magnitude is returned.
                // Otherwise the value is kept when the sides match and negated when they differ;
                // for example, 300 on a Debtor node read for a Creditor destination gives "-300".
                var nodeValueStr = destAccountType == AccountType.None || nodeModel.AccountType == AccountType.None ? Math.Abs(originalValue).ToString() : destAccountType == nodeModel.AccountType ? originalValue.ToString() : (-1 * originalValue).ToString();

                nodesValueList.Add(code.Key, nodeValueStr);
                continue;

            }


            return nodesValueList;
        }

        /// <summary>
        /// Loads values for the group's period and every consolidated company period in one call,
        /// passing periodId 0 with an explicit period list. For each token it then picks the row of
        /// the period its company selector points to. Values pass through unchanged, with no
        /// handling of sides.
        /// </summary>
        private Dictionary<string, string> GetConsolidatedNodeValues(List<KeyValuePair<string, string[]>> codes, int periodId, int groupId, Dictionary<int, int> consolidationInfo, List<NodeViewModel> groupNodeList)
        {
            var nodesValueList = new Dictionary<string, string>();


            var nodeIdList = groupNodeList.Select(x => x.Id).ToList();
            var periodIdList = consolidationInfo.Select(x => x.Value).ToList();
            periodIdList.Add(periodId);
            var records = GetNodeValueRecords<NodeValue>(0, CompanyType.None, false, nodeIdList, periodIdList);


            foreach (var code in codes)
            {
                if (nodesValueList.ContainsKey(code.Key))
                {
                    continue;
                }
                var nodeModel = groupNodeList.FirstOrDefault(x => x.Code == code.Value[0]);
                var visibleAlgorithm = code.Value[1] == string.Format("~{0}", groupId) ? 0 : int.Parse(code.Value[1]);
                // Example: selector "41" with consolidationInfo {41: 17} reads period 17, while
                // "~" followed by the group id reads the group's own period. A company missing
                // from the map gets period 0, which matches only a row stored under period 0;
                // otherwise the token becomes "0".
                var period = visibleAlgorithm == 0 ? periodId : consolidationInfo.ContainsKey(visibleAlgorithm) ? consolidationInfo[visibleAlgorithm] : 0;
                if (nodeModel == null)
                {
                    nodesValueList.Add(code.Key, "0");
                    continue;
                }
                var nodeValue = records.FirstOrDefault(x => x.PeriodId == period && x.NodeId == nodeModel.Id);
                nodesValueList.Add(code.Key, string.IsNullOrEmpty(nodeValue?.Value) ? "0" : nodeValue.Value);
                continue;

            }

            return nodesValueList;
        }

        /// <summary>
        /// Wraps SpGetNodeValues. A null period list is sent as an empty list, so the list
        /// parameter is never null.
        /// </summary>
        public List<T> GetNodeValueRecords<T>(int periodId, CompanyType companyType, bool isMapping, List<int> nodeIdList, List<int> periodIdList = null)
        {
            return unitOfWork.CallProcedure<T>(Domino.DataLayer.Constants.SqlStoreProcedures.SpGetNodeValues, new SpGetNodeValuesInput()
            {
                IsMapping = isMapping,
                PeriodId = periodId,
                CompanyType = companyType,
                NodeIdList = nodeIdList.Select(x => new DbIdListModel(x)).ToList(),
                PeriodIdList = (periodIdList ?? new List<int>()).Select(x => new DbIdListModel(x)).ToList()
            }, false).ToList();
        }
        #endregion

        #region CompanyFormula

        /// <summary>
        /// Company counterpart of CalculateGroupFormula: it has no ownership terms or
        /// consolidation, just code values for the one period. The result is evaluated with the
        /// calculator's flag set to false.
        /// </summary>
        public decimal? CalculateCompanyFormula(string formula, int periodId, AccountType destAccountType = AccountType.None)
        {

            var nodeDetails = FormulaExtractor.ExtractCodes(formula);
            var nodesValueList = GetCompanyNodesValueByCodes(nodeDetails, periodId, destAccountType);

            var result = FormulaCalculator.Calculate(formula, nodesValueList, false);

            if (!result.HasValue)
            {
                return null;
            }

            return result.Value;
        }
        #endregion
    }
}
