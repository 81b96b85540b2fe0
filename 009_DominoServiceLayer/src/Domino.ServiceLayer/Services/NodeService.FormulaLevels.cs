/*
 * Orders formula dependencies between tree nodes into calculation levels, and turns formula tokens
 * into signed amount strings. AddDependencyEdge builds a directed graph. CollectAllPaths lists the
 * paths from chosen start nodes. BuildLevelGroups slices those paths by depth into per-level
 * formula lists. SplitGroupsByLevel, through PartitionFormulas, moves value formulas that clash
 * with another formula on the same target into an extra level. ResolveFormulaValuesAsync,
 * FormatBalanceValues and BuildBalanceValues map tokens to amounts or NO_VALUE from worksheet rows
 * or stored node values, and CalculateNodeAsync saves one node's computed amount.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.ChartHandler;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.BalanceReport;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    ///     Node Service which deal with Node Service Layer
    ///     This service have all related functionalities of Node
    /// </summary>
    public partial class NodeService : INodeService
    {
        /// <summary>
        /// Links parentNode to the node named childName, creating the child if the graph lacks it;
        /// the child stays in the graph even when the edge is refused. Returns false without adding
        /// the edge when g.HasReversePath reports a path between the two, and true once the edge is
        /// added.
        /// </summary>
        private bool AddDependencyEdge(Graph<NodeFormulaModel> g, string childName, GraphNode<NodeFormulaModel> parentNode)
        {
            GraphNode<NodeFormulaModel> childNode = g.GetNode(childName);
            if (childNode == null)
            {
                childNode = new GraphNode<NodeFormulaModel>(childName);
                g.AddNode(childNode);
            }

            if (g.HasReversePath(parentNode, childNode))
            {
                return false;
            }
            g.AddDirectedEdge(parentNode, childNode);
            return true;
        }

        /// <summary>
        /// Gathers every path found by g.FindAllPathsFrom for each start node and concatenates
        /// them, so a node reachable from several start nodes shows up in several paths.
        /// </summary>
        private List<string[]> CollectAllPaths(Graph<NodeFormulaModel> g, List<string> customSourceTree)
        {
            var result = new List<string[]>();
            // A node is a start node when its whole key, or the third underscore-separated segment
            // of its key, is in customSourceTree. The segment is read first, so every key must
            // have at least three segments.
            var startFromCustomNodeCollection = g.GraphNodes.Where(x => customSourceTree.Contains(x.Key.Split('_')[2]) || customSourceTree.Contains(x.Key));
            var filteredGraphNodes = startFromCustomNodeCollection.ToList();
            foreach (var node in filteredGraphNodes)
            {
                var list = g.FindAllPathsFrom(node);
                result.AddRange(list);
            }
            return result;
        }

        /// <summary>
        /// Groups formulas by path depth: layer N holds the keys at index N of the paths, which
        /// skips index 0, the start nodes. The loop runs until a layer matches no graph node, so
        /// the highest key always ends up holding an empty list.
        /// </summary>
        private Dictionary<int, List<NodeFormulaModel>> BuildLevelGroups(Graph<NodeFormulaModel> g, List<string[]> allGarph, CompanyType companyType, int period)
        {
            var layer = 1;
            var sourceNodeList = new List<GraphNode<NodeFormulaModel>>();
            var graphCorrected = new Dictionary<int, List<NodeFormulaModel>>();
            var parentKeyList = new List<string>();
            do
            {
                // Example with paths [A,B,C] and [A,D]: layer 1 takes B and D; layer 2 takes C,
                // since A and D are dropped as members of a length-2 path; layer 3 finds nothing
                // and ends the loop.
                var tempChildKeys = allGarph.Where(x => x.Length > layer).Select(x => x[layer]).Distinct().ToList();
                // Every key of a path whose length equals the current layer is removed from this
                // layer's candidates.
                var parentKeys = allGarph.Where(x => x.Length == layer).SelectMany(x => x).ToList();
                tempChildKeys = tempChildKeys.Except(parentKeys).ToList();
                var filteredGraphNodes = g.GraphNodes.Where(x => tempChildKeys.Contains(x.Key.Split('_')[2]) || tempChildKeys.Contains(x.Key)).ToList();
                // Because the loop only continues while sourceNodeList has items, this branch runs
                // for layer 1, which takes every formula of every node that has data, unfiltered.
                if (layer == 1 || !sourceNodeList.Any())
                {
                    graphCorrected.Add(layer, filteredGraphNodes.Where(x => x.GetData() != null).SelectMany(x => x.GetDataList()).ToList());
                }
                else if (sourceNodeList.Any())
                {
                    // parentKeyLists holds only the previous layer's keys, while parentKeyList
                    // keeps growing with every earlier layer's keys, so the filters can ask about
                    // direct parents or about any ancestor.
                    var parentKeyLists = sourceNodeList.Select(x => x.Key).ToList();
                    parentKeyList.AddRange(parentKeyLists);
                    var formulaModels = new List<NodeFormulaModel>();
                    foreach (var node in filteredGraphNodes)
                    {
                        if (node.GetData() == null)
                        {
                            continue;
                        }
                        var temp = node.GetDataList();
                        // Non-Profit formulas are always kept. Profit formulas are kept only if
                        // they reference a node in the previous layer. The next two filters add
                        // anything that references a previous-layer node or an earlier ancestor.
                        formulaModels.AddRange(temp.Where(x => x.Formula != FormulaValueSource.Profit));
                        formulaModels.AddRange(temp.Where(x => x.Formula == FormulaValueSource.Profit && x.NodesInFormula(companyType).Any(parentKeyLists.Contains)));
                        formulaModels.AddRange(temp.Where(x => x.NodesInFormula(companyType).Any(parentKeyLists.Contains)));
                        formulaModels.AddRange(temp.Where(x => x.NodesInFormula(companyType).Any(parentKeyList.Contains)));
                        // For normal companies, a node whose key contains the period followed by
                        // an underscore keeps all its formulas when a previous-layer TreeNote_ key
                        // is a prefix of its key.
                        if (companyType == CompanyType.Normal && node.Key.Contains(string.Format("{0}_", period)))
                        {
                            var anyChild = parentKeyLists.Where(x => x.StartsWith("TreeNote_")).Any(x => node.Key.StartsWith(x));
                            if (anyChild)
                            {
                                formulaModels.AddRange(temp);
                            }
                        }
                        // Distinct collapses models added by more than one filter above. Sorting
                        // by Formula fixes the order within the level.
                        formulaModels = formulaModels.Distinct().OrderBy(x => x.Formula).ToList();
                    }
                    graphCorrected.Add(layer, formulaModels);
                }
                sourceNodeList.Clear();
                sourceNodeList.AddRange(filteredGraphNodes);
                layer++;
            } while (sourceNodeList.Any());
            return graphCorrected;
        }

        /// <summary>
        /// Renumbers the levels consecutively from 1, inserting after each level an extra one for
        /// its deferred value formulas. Example: {1:[x,v], 2:[y]}, where v clashes with x, becomes
        /// {1:[x], 2:[v], 3:[y]}. An empty input is returned as the same instance.
        /// </summary>
        private Dictionary<int, List<NodeFormulaModel>> SplitGroupsByLevel(Dictionary<int, List<NodeFormulaModel>> graphCorrected)
        {
            if (!graphCorrected.Any())
            {
                return graphCorrected;
            }
            var expectedResult = new Dictionary<int, List<NodeFormulaModel>>();
            var layer = 1;
            foreach (var val in graphCorrected)
            {
                var correctList = PartitionFormulas(val.Value);
                expectedResult.Add(layer, correctList.Item1);
                if (correctList.Item2.Any())
                {
                    // The assignment inside Add moves layer onto the inserted level, so the
                    // increment below still yields the next free number.
                    expectedResult.Add(layer = layer + 1, correctList.Item2);
                }
                layer++;
            }
            return expectedResult;
        }

        /// <summary>
        /// Returns the formulas safe to run in this level (Item1) and the value formulas to defer
        /// (Item2). A value formula is deferred when a formula already in Item1 has the same
        /// TargetNode and TargetCompany.
        /// </summary>
        private Tuple<List<NodeFormulaModel>, List<NodeFormulaModel>> PartitionFormulas(List<NodeFormulaModel> formulaModels)
        {
            var valueNodeCollection = formulaModels.Where(x => x.FormulaType == FormulaType.ValueFormula).ToList();
            var nonValueNodeCollection = formulaModels.Where(x => x.FormulaType != FormulaType.ValueFormula).ToList();
            var cyclicNode = new List<NodeFormulaModel>();
            foreach (var node in valueNodeCollection)
            {
                if (nonValueNodeCollection.Any(x => x.TargetNode == node.TargetNode && x.TargetCompany == node.TargetCompany))
                {
                    cyclicNode.Add(node);
                }
                else
                {
                    // Accepted value formulas join the list being checked, so a second value
                    // formula on the same target as an earlier one is deferred too.
                    nonValueNodeCollection.Add(node);
                }
            }
            return new Tuple<List<NodeFormulaModel>, List<NodeFormulaModel>>(nonValueNodeCollection, cyclicNode);
        }

        /// <summary>
        /// Computes the node's amount from its formula and account type and saves it as Calculated.
        /// The node's existing entry for the period in the shared nodeValues collection is passed
        /// along as the previous value.
        /// </summary>
        private async Task CalculateNodeAsync(NodeViewModel node, InfoToCalculateModel calculationModel)
        {
            var amount = await ComputeAccountBalanceAsync(node.Formula, node.AccountType, calculationModel);
            var previousValue = nodeValues.FirstOrDefault(n => n.NodeId == node.Id && n.PeriodId == calculationModel.PeriodId);
            SaveNodeValue(node, calculationModel.PeriodId, node.Formula, amount, ValueState.Calculated, previousValue);
        }

        /// <summary>
        ///     Gets the node return value.
        /// </summary>
        /// <param name="calculationModel">The calculation model.</param>
        /// <param name="nodeFormulaAllowNull">The node formulas.</param>
        /// <param name="targetAccount">The target account type.</param>
        /// <returns></returns>
        private async Task<Dictionary<string, string>> ResolveFormulaValuesAsync(InfoToCalculateModel calculationModel, List<KeyValuePair<string, string[]>> nodeFormulaAllowNull, AccountType targetAccount)
        {
            // Each token's array holds a node code at [0], then at [1] either a company id or
            // TreeNote_{periodId}_ meaning all companies, then at [2] the value source. The first
            // entry for a key wins. Codes not found for the period are skipped and get no entry,
            // unlike the NO_VALUE given when no worksheet rows match.
            var finalResult = new Dictionary<string, string>();
            var nodeRange = await GetNodesAsync(nodeFormulaAllowNull.Select(x => x.Value[0]).Distinct().ToList(), calculationModel.PeriodId);
            var nodeIdList = nodeRange.Select(x => x.Id).ToList();
            var balanceReportList = GetBalanceReportBasicByFilterBy(calculationModel.PeriodId, calculationModel.CompanyType, nodeIdList);
            foreach (var node in nodeFormulaAllowNull)
            {
                var splitFormula = node.Value;
                if (finalResult.ContainsKey(node.Key))
                {
                    continue;
                }
                var nodeMatch = nodeRange.FirstOrDefault(x => x.Code == splitFormula[0]);
                if (nodeMatch == null)
                {
                    continue;
                }
                // Any part other than the TreeNote marker must be a numeric company id, or
                // int.Parse throws.
                var nodeNotePeriod = splitFormula[1] == string.Format("TreeNote_{0}_", calculationModel.PeriodId) ? 0 : int.Parse(splitFormula[1]);
                var groupedBalanceReportList = nodeNotePeriod == 0
                    ? balanceReportList.Where(x => x.NodeId == nodeMatch.Id).ToList()
                    : balanceReportList.Where(x => x.NodeId == nodeMatch.Id && x.CompanyId == nodeNotePeriod).ToList();

                if (!groupedBalanceReportList.Any())
                {
                    finalResult.Add(node.Key, "NO_VALUE");
                    continue;
                }
                // With AccountType.Both, BaseValue gives total debtor minus total creditor, and
                // other sources give the summed FinalBalance. Either way only the magnitude is
                // kept.
                if (targetAccount == AccountType.Both)
                {
                    var amount = splitFormula[2] == FormulaValueSource.BaseValue
                        ? groupedBalanceReportList.Sum(x => x.TotalDebtor) - groupedBalanceReportList.Sum(x => x.TotalCreditor)
                        : groupedBalanceReportList.Sum(x => x.FinalBalance);
                    var absAmount = Math.Abs(amount);
                    var resultSet = absAmount.ToString();
                    finalResult.Add(node.Key, resultSet);
                }
                else
                {
                    // Otherwise the amount is taken on the node's own side: Debit nodes get debtor
                    // minus creditor, and other nodes get creditor minus debtor. BaseValue uses
                    // the totals and other sources use the balances. The node is read as
                    // NodeAddModel for its AccountType.
                    var amount = splitFormula[2] == FormulaValueSource.BaseValue
                        ? ((nodeMatch as NodeAddModel).AccountType == AccountType.Debit)
                        ? groupedBalanceReportList.Sum(x => x.TotalDebtor) - groupedBalanceReportList.Sum(x => x.TotalCreditor)
                        : groupedBalanceReportList.Sum(x => x.TotalCreditor) - groupedBalanceReportList.Sum(x => x.TotalDebtor)
                        : (nodeMatch as NodeAddModel).AccountType == AccountType.Debit
                        ? groupedBalanceReportList.Sum(x => x.DebtorBalance) - groupedBalanceReportList.Sum(x => x.CreditorBalance)
                        : groupedBalanceReportList.Sum(x => x.CreditorBalance) - groupedBalanceReportList.Sum(x => x.DebtorBalance);
                    string resultSet;
                    // The sign flips when the requested side differs from the node's. Example: a
                    // Credit node with TotalCreditor 500 and TotalDebtor 200 under BaseValue gives
                    // 300, which is reported as -300 for a Debit target.
                    if (targetAccount == (nodeMatch as NodeAddModel).AccountType)
                    {
                        resultSet = amount.ToString();
                    }
                    else
                    {
                        var final = decimal.MinusOne * amount;
                        resultSet = final.ToString();
                    }
                    finalResult.Add(node.Key, resultSet);
                }
            }
            return finalResult;
        }

        /// <summary>
        ///     Gets the worksheet rows of the given nodes in a period, from cache or from db.
        /// </summary>
        private List<BalanceReportBasic> GetBalanceReportBasicByFilterBy(int periodId, CompanyType companyType, List<int> nodeIdList)
        {
            // The cache key is built from the period alone, so a cached list is returned whatever
            // the company type. On a miss the stored procedure is called and its result is not put
            // in the cache here.
            var report = cacheProvider.GetFromCache<List<BalanceReportBasic>>(FormatPeriodKey(periodId))
                ?? unitOfWork.CallProcedure<BalanceReportBasic>(SqlStoreProcedures.SpGetWorksheetValuesToCache,
                    new SpPeriodIdCompanyTypeInput { PeriodId = periodId, CompanyType = companyType }).ToList();
            // Only rows whose NodeId is among the requested nodes are returned.
            return report.Where(x => nodeIdList.Contains(x.NodeId)).ToList();
        }

        /// <summary>
        ///     Gets the balance report values of the formula nodes.
        /// </summary>
        /// <param name="nodeFormulaAllowNull">The node formulas.</param>
        /// <param name="period">The period of the balance reports.</param>
        /// <param name="notePeriod">The period used in the note key.</param>
        /// <param name="nodes">all tree nodes</param>
        /// <param name="targetAccount">The target account type.</param>
        /// <returns></returns>
        private Dictionary<string, string> FormatBalanceValues(List<KeyValuePair<string, string[]>> nodeFormulaAllowNull, int period, int notePeriod, List<NodeViewModel> nodes, AccountType targetAccount)
        {
            // Uses the same rules as ResolveFormulaValuesAsync, but takes nodes from the caller
            // and reads worksheet rows for normal companies only. notePeriod, not period, decides
            // which TreeNote_ marker means all companies.
            var finalResult = new Dictionary<string, string>();
            var nodeIdList = nodes.Select(x => x.Id).ToList();
            var balanceReportList = GetBalanceReportBasicByFilterBy(period, CompanyType.Normal, nodeIdList);
            foreach (var node in nodeFormulaAllowNull)
            {
                if (finalResult.ContainsKey(node.Key))
                {
                    continue;
                }
                var splitFormula = node.Value;
                var nodeMatch = nodes.FirstOrDefault(x => x.Code == splitFormula[0]);
                if (nodeMatch == null)
                {
                    continue;
                }
                // companyId 0 stands for all companies. A non-numeric value that is not the marker
                // makes int.Parse throw.
                var companyId = splitFormula[1] == string.Format("TreeNote_{0}_", notePeriod) ? 0 : int.Parse(splitFormula[1]);
                var groupedBalanceReportList = companyId == 0
                    ? balanceReportList.Where(x => x.NodeId == nodeMatch.Id).ToList()
                    : balanceReportList.Where(x => x.NodeId == nodeMatch.Id && x.CompanyId == companyId).ToList();

                if (!groupedBalanceReportList.Any())
                {
                    finalResult.Add(node.Key, "NO_VALUE");
                    continue;
                }
                if (targetAccount != AccountType.Both)
                {
                    var nodeAccountType = (nodeMatch as NodeAddModel).AccountType;
                    var amount = splitFormula[2] == FormulaValueSource.BaseValue
                        ? nodeAccountType == AccountType.Debit
                        ? groupedBalanceReportList.Sum(x => x.TotalDebtor) - groupedBalanceReportList.Sum(x => x.TotalCreditor)
                        : groupedBalanceReportList.Sum(x => x.TotalCreditor) - groupedBalanceReportList.Sum(x => x.TotalDebtor)
                        : nodeAccountType == AccountType.Debit
                        ? groupedBalanceReportList.Sum(x => x.DebtorBalance) - groupedBalanceReportList.Sum(x => x.CreditorBalance)
                        : groupedBalanceReportList.Sum(x => x.CreditorBalance) - groupedBalanceReportList.Sum(x => x.DebtorBalance);
                    // Example: a Debit node whose DebtorBalance sums to 80 and CreditorBalance to
                    // 30 gives 50, reported as -50 for a Credit target.
                    var resultSet = targetAccount == nodeAccountType
                        ? amount.ToString()
                        : (decimal.MinusOne * amount).ToString();
                    finalResult.Add(node.Key, resultSet);
                }
                else
                {
                    var amount = splitFormula[2] == FormulaValueSource.BaseValue
                        ? groupedBalanceReportList.Sum(x => x.TotalDebtor) - groupedBalanceReportList.Sum(x => x.TotalCreditor)
                        : groupedBalanceReportList.Sum(x => x.FinalBalance);
                    finalResult.Add(node.Key, Math.Abs(amount).ToString());
                }
            }
            return finalResult;
        }

        /// <summary>
        ///     Gets the stored values of the formula nodes.
        /// </summary>
        /// <param name="nodeFormulaAllowNull">The node formulas.</param>
        /// <param name="period">The period.</param>
        /// <param name="nodes">all tree nodes</param>
        /// <param name="targetAccount">The target account type.</param>
        /// <returns></returns>
        private Dictionary<string, string> BuildBalanceValues(List<KeyValuePair<string, string[]>> nodeFormulaAllowNull, int period, List<NodeViewModel> nodes, AccountType targetAccount)
        {
            // Reads saved node values for normal companies instead of worksheet rows. Unlike the
            // other two resolvers, an unknown node code here yields NO_VALUE instead of being
            // skipped.
            var finalResult = new Dictionary<string, string>();
            var nodeIdList = nodes.Select(x => x.Id).ToList();
            var nodeValue = GetNodeValues(period, CompanyType.Normal, nodeIdList, null);
            foreach (var node in nodeFormulaAllowNull)
            {
                if (finalResult.ContainsKey(node.Key))
                {
                    continue;
                }
                var nodeMatch = nodes.FirstOrDefault(x => x.Code == node.Value[0]);
                if (nodeMatch == null)
                {
                    finalResult.Add(node.Key, "NO_VALUE");
                    continue;
                }
                // Only the first stored value for the node is used. A missing value, or one with
                // empty text, counts as NO_VALUE.
                var matchNodeValue = nodeValue.FirstOrDefault(x => x.NodeId == nodeMatch.Id);
                if (string.IsNullOrEmpty(matchNodeValue?.Value))
                {
                    finalResult.Add(node.Key, "NO_VALUE");
                    continue;
                }
                // NetIncome nodes take their amount from the Debtor and Creditor fields. A Debit
                // node gets creditor minus debtor, the reverse of the balance-based resolvers.
                // Other nodes parse the stored Value text as a decimal.
                var value = (nodeMatch as NodeAddModel).TreeType == TreeType.NetIncome
                    ? (nodeMatch as NodeAddModel).AccountType == AccountType.Debit
                    ? matchNodeValue.Creditor - matchNodeValue.Debtor
                    : matchNodeValue.Debtor - matchNodeValue.Creditor
                    : decimal.Parse(matchNodeValue.Value);
                var resultSet = string.Empty;
                // The sign is kept or flipped only when neither the target nor the node is Both.
                // Otherwise the absolute value is returned, so a Both node's amount loses its sign
                // even for a Debit or Credit target.
                if (targetAccount != AccountType.Both && (nodeMatch as NodeAddModel).AccountType != AccountType.Both)
                {
                    if (targetAccount == (nodeMatch as NodeAddModel).AccountType)
                    {
                        resultSet = value.ToString();
                    }
                    else
                    {
                        var final = decimal.MinusOne * value;
                        resultSet = final.ToString();
                    }
                }
                else
                {
                    var absAmount = Math.Abs(value);
                    resultSet = absAmount.ToString();
                }
                finalResult.Add(node.Key, resultSet);
            }
            return finalResult;
        }
    }
}
