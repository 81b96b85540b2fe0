/*
 * Computes formula values for tree nodes and checks whether a node may change type or be deleted.
 * EvaluateFormula maps each code in an expression to a string value chosen by that node's
 * AssignmentType, then hands the map to FormulaCalculator. CheckBeforeChangeNodeType loads the
 * node and its tree, then picks one path: non-leaf nodes go to a consolidation and children check,
 * and leaf nodes go to tree-type-specific checks chosen by company type. Each check asks
 * BuildDependencyReport about one NodeUseType and turns the first reported item into an
 * ErrorMessage; null means nothing blocks. ChangeNodeType and CheckNodesToDelete then apply or vet
 * the change.
 */
using System.Linq;
using System.Collections.Generic;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// Returns 0 when the calculator yields null. A code with no matching node, or whose node
        /// has an AssignmentType outside Account, Value and Formula, is still sent to the
        /// calculator, as "0".
        /// </summary>
        private decimal EvaluateFormula(string mathExpression, List<NodeViewModel> allCodesOfCurrentTreeBasedOnPeriod, List<NodeValueForFormulaModel> nodesValuesBeforeChart, AccountType companyAccountType)
        {
            // Each extracted element is a pair: its Key names the placeholder in codeValues, and
            // its Value is the node code looked up in the tree.
            var mathExpressionElement = FormulaExtractor.ExtractCodes(mathExpression);
            var codeValues = new Dictionary<string, string>();
            foreach (var element in mathExpressionElement)
            {
                var code = element.Value;
                // Only the first node with this code is used if the list holds several.
                var theNode = allCodesOfCurrentTreeBasedOnPeriod.FirstOrDefault(p => p.Code == code);

                var value = "0";
                if (theNode != null)
                    switch (theNode.AssignmentType)
                    {
                        case AssignmentType.Account:
                            value = ComputeAccountAmount(companyAccountType, theNode, nodesValuesBeforeChart);
                            break;
                        case AssignmentType.Value:
                            value = ResolveNodeValue(theNode, nodesValuesBeforeChart);
                            break;
                        case AssignmentType.Formula:
                            value = FormatSignedValue(companyAccountType, theNode, nodesValuesBeforeChart);
                            break;
                    }

                // The first value for a key wins; the guard avoids the exception Dictionary.Add
                // throws on a duplicate key.
                if (!codeValues.ContainsKey(element.Key))
                    codeValues.Add(element.Key, value);
            }

            var result = FormulaCalculator.Calculate(mathExpression, codeValues, false);
            return result ?? 0;
        }

        /// <summary>
        /// Sums every row for the node, not just the first, and returns the result as a string; a
        /// node with no rows gives "0".
        /// </summary>
        private string ComputeAccountAmount(AccountType companyAccountType, NodeViewModel currentNode, List<NodeValueForFormulaModel> nodesValuesBeforeChart)
        {
            var value = "0";
            var currentNodeValues = nodesValuesBeforeChart.Where(p => p.NodeId == currentNode.Id).ToList();
            if (!currentNodeValues.Any()) return value;
            // For a non-General company the sign follows the node's own account type and is then
            // flipped when the company's type differs. Example: node Debtor with Creditor 100 and
            // Debtor 30 gives 70; a Debtor company gets "70", any other non-General company gets
            // "-70".
            if (companyAccountType != AccountType.General)
            {
                decimal result;
                if (currentNode.AccountType == AccountType.Debtor)
                    result = currentNodeValues.Sum(p => p.Creditor) - currentNodeValues.Sum(p => p.Debtor);
                else
                    result = currentNodeValues.Sum(p => p.Debtor) - currentNodeValues.Sum(p => p.Creditor);
                value = companyAccountType == currentNode.AccountType ? result.ToString() : ((-1) * result).ToString();
                return value;
            }
            else
            {
                // A General company drops the sign: Debtor 30 and Creditor 100 sum to -70,
                // returned as "70".
                var result = currentNodeValues.Sum(p => p.Debtor - p.Creditor);
                value = System.Math.Abs(result).ToString();
                return value;
            }
        }

        /// <summary>
        /// Uses only the first row for the node and returns its Value text unparsed; no row, or a
        /// null or empty Value, gives "0".
        /// </summary>
        private string ResolveNodeValue(NodeViewModel currentNode, List<NodeValueForFormulaModel> nodesValuesBeforeChart)
        {
            var value = "0";
            var currentNodeValues = nodesValuesBeforeChart.FirstOrDefault(p => p.NodeId == currentNode.Id);
            if (currentNodeValues == null) return value;
            value = string.IsNullOrEmpty(currentNodeValues?.Value) ? "0" : currentNodeValues.Value;
            return value;
        }

        /// <summary>
        /// Returns "0" when the node has no row or its Value is empty, even for Treasury trees
        /// whose result is built from Debtor and Creditor instead of Value.
        /// </summary>
        private string FormatSignedValue(AccountType companyAccountType, NodeViewModel currentNode, List<NodeValueForFormulaModel> nodesValuesBeforeChart)
        {
            var value = "0";
            var currentNodeValues = nodesValuesBeforeChart.FirstOrDefault(p => p.NodeId == currentNode.Id);
            if (string.IsNullOrEmpty(currentNodeValues?.Value)) return value;
            // Treasury nodes take Creditor minus Debtor for Debtor nodes and Debtor minus Creditor
            // otherwise; all other tree types need Value to parse as a decimal.
            var decimalValue = currentNode.TreeType == TreeType.Treasury ? currentNode.AccountType == AccountType.Debtor ? (currentNodeValues.Creditor - currentNodeValues.Debtor) : (currentNodeValues.Debtor - currentNodeValues.Creditor) : decimal.Parse(currentNodeValues.Value);
            if (companyAccountType == AccountType.General)
            {
                // Under a General company a General node keeps its sign and any other node gets
                // the absolute value.
                value = currentNode.AccountType == AccountType.General ? decimalValue.ToString() : System.Math.Abs(decimalValue).ToString();
            }
            else
            {
                // Otherwise General nodes and nodes matching the company's account type keep the
                // sign, and the rest are negated. Example: Creditor company, Debtor node, value 50
                // gives "-50".
                value = currentNode.AccountType == AccountType.General ? decimalValue.ToString() : companyAccountType == currentNode.AccountType ? decimalValue.ToString() : ((-1) * decimalValue).ToString();
            }
            return value;
        }

        /// <summary>
        /// Returns null when the change is allowed, otherwise the first blocking error found.
        /// </summary>
        public ErrorMessage CheckBeforeChangeNodeType(int nodeId, int periodId, CompanyType companyType, int companyId)
        {
            var node = GetNode(nodeId, periodId);
            // The node must exist in the requested period before its tree can be loaded.
            if (node == null)
                return new ErrorMessage { Code = ErrorCodes.NodeNotFoundInPeriod };
            var theTree = GetTree<TreeViewModel>((int)node.RootId, periodId);
            // Any non-leaf node is checked with the checks used for turning a node into a leaf:
            // consolidation and existing children.
            if (node.NodeType != NodeType.Leaf)
            {
                return CheckAccountTypeChangeErrors(new List<NodeViewModel> { node }, theTree.Id, periodId, companyType);
            }
            // Leaf nodes are checked by company type: Multiperson companies take the branch rules,
            // every other company type takes the single-company rules.
            if (companyType != CompanyType.Multiperson)
            {
                return ValidateLeafTypeChange(new List<NodeViewModel> { node }, theTree, periodId, companyId);
            }
            return ValidateBranchTypeChange(new List<NodeViewModel> { node }, theTree, periodId, companyId);
        }

        /// <summary>
        /// Checks always run with CompanyType.Single. Within each tree type they run in order and
        /// stop at the first error. Tree types not listed return null, so nothing blocks the change
        /// for them.
        /// </summary>
        private ErrorMessage ValidateLeafTypeChange(List<NodeViewModel> nodes, TreeViewModel theTree, int periodId, int companyId)
        {
            var compType = CompanyType.Single;
            var nodeIds = nodes.Select(p => p.Id).ToList();
            switch (theTree.TreeType)
            {
                // Expense trees run the longest chain: consolidation, adjustment items, mapping
                // rule subdivisions, mapping rules, then node mappings.
                case TreeType.Expense:
                    if (nodes.Any(p => p.IsConsolidation))
                        return new ErrorMessage { Code = ErrorCodes.UnableToChangeToBranchDueToConsolidation };

                    var chckForAdjustment = CheckAdjustmentItemUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForAdjustment != null)
                        return chckForAdjustment;
                    var chckForMappingRule = CheckMappingRuleUsage(theTree.Id, periodId, nodeIds);
                    if (chckForMappingRule != null)
                        return chckForMappingRule;
                    var chckForMapping = CheckMappingUsage(theTree.Id, periodId, nodeIds);
                    if (chckForMapping != null)
                        return chckForMapping;
                    return CheckNodeMappingUsage(theTree.Id, periodId, nodeIds, compType, companyId);
                case TreeType.Income:
                    var chckForAdjustment2 = CheckAdjustmentItemUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForAdjustment2 != null)
                        return chckForAdjustment2;
                    return CheckFormulaUsage(theTree.Id, periodId, nodeIds, compType);
                case TreeType.Balance:
                case TreeType.ProfitAndLoss:
                    var chckForValue = CheckValueUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForValue != null)
                        return chckForValue;
                    return CheckNodeMappingUsage(theTree.Id, periodId, nodeIds, compType, companyId);
                case TreeType.Treasury:
                // OrginialCurrency is the enum member's own spelling.
                case TreeType.OrginialCurrency:
                    return CheckFormulaUsage(theTree.Id, periodId, nodeIds, compType);
                case TreeType.Currency:
                case TreeType.Tafli:
                case TreeType.Project:
                    return CheckValueUsage(theTree.Id, periodId, nodeIds, compType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Multiperson counterpart of ValidateLeafTypeChange, with checks run as
        /// CompanyType.Multiperson. It differs for three tree types: Expense skips both mapping
        /// rule checks, Balance and ProfitAndLoss skip the value check, and Treasury adds a node
        /// mapping check after the formula check.
        /// </summary>
        private ErrorMessage ValidateBranchTypeChange(List<NodeViewModel> nodes, TreeViewModel theTree, int periodId, int companyId)
        {
            var compType = CompanyType.Multiperson;
            var nodeIds = nodes.Select(p => p.Id).ToList();
            switch (theTree.TreeType)
            {
                case TreeType.Expense:
                    if (nodes.Any(p => p.IsConsolidation))
                        return new ErrorMessage { Code = ErrorCodes.UnableToChangeToBranchDueToConsolidation };

                    var chckForAdjustment = CheckAdjustmentItemUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForAdjustment != null)
                        return chckForAdjustment;
                    return CheckNodeMappingUsage(theTree.Id, periodId, nodeIds, compType, companyId);
                case TreeType.Balance:
                case TreeType.ProfitAndLoss:
                    return CheckNodeMappingUsage(theTree.Id, periodId, nodeIds, compType, companyId);
                case TreeType.Income:
                    var chckForAdjustment2 = CheckAdjustmentItemUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForAdjustment2 != null)
                        return chckForAdjustment2;
                    return CheckFormulaUsage(theTree.Id, periodId, nodeIds, compType);
                case TreeType.Treasury:
                case TreeType.OrginialCurrency:
                    var chckForFormula = CheckFormulaUsage(theTree.Id, periodId, nodeIds, compType);
                    if (chckForFormula != null)
                        return chckForFormula;
                    return CheckNodeMappingUsage(theTree.Id, periodId, nodeIds, compType, companyId);
                case TreeType.Currency:
                case TreeType.Tafli:
                case TreeType.Project:
                    return CheckValueUsage(theTree.Id, periodId, nodeIds, compType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reports only the first adjustment item using any of the nodes, giving its item name and
        /// the node as name(code). The trailing 0 passes no company to the report.
        /// </summary>
        private ErrorMessage CheckAdjustmentItemUsage(int treeId, int periodId, List<int> nodeIds, CompanyType companyType)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, companyType, NodeUseType.AdjustmentItem, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToBranchDueToAdjustmentItem,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Value",Value = item.ItemName },
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// Always queries as a single company for the NodeMappingRule use type; only the first
        /// reported node is named.
        /// </summary>
        private ErrorMessage CheckMappingUsage(int treeId, int periodId, List<int> nodeIds)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, CompanyType.Single, NodeUseType.NodeMappingRule, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToBranchDueToMapping,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// Same shape as CheckMappingUsage but for the NodeMappingRuleSubdivision use type.
        /// </summary>
        private ErrorMessage CheckMappingRuleUsage(int treeId, int periodId, List<int> nodeIds)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, CompanyType.Single, NodeUseType.NodeMappingRuleSubdivision, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToBranchDueToMappingRule,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// Blocks the change when any formula uses the nodes; the error names the first node
        /// reported.
        /// </summary>
        private ErrorMessage CheckFormulaUsage(int treeId, int periodId, List<int> nodeIds, CompanyType companyType)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, companyType, NodeUseType.Formula, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToBranchDueToFormula,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// Blocks the change when any node has stored values of the Value use type.
        /// </summary>
        private ErrorMessage CheckValueUsage(int treeId, int periodId, List<int> nodeIds, CompanyType companyType)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, companyType, NodeUseType.Value, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToBranchDueToValue,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// The only check that passes a real company id to the report. The report is asked for
        /// MultipersonNodeMappingDestination, yet its first item may carry either mapping use type,
        /// so the error is shaped by that item's UseType.
        /// </summary>
        private ErrorMessage CheckNodeMappingUsage(int treeId, int periodId, List<int> nodeIds, CompanyType companyType, int deleteNodeMappingCompanyId)
        {
            var authorizedUsage = BuildDependencyReport(treeId, periodId, companyType, NodeUseType.MultipersonNodeMappingDestination, nodeIds, deleteNodeMappingCompanyId);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                var result = new ErrorMessage();
                result.KeyValues.Add(new KeyValuePair { Key = "Value", Value = item.ItemName });
                // Destination hits add company, period and node keys; source hits add only the
                // node key. Any other UseType returns the error with only the Value key and Code
                // at its default.
                if (item.UseType == NodeUseType.MultipersonNodeMappingDestination)
                {
                    result.Code = ErrorCodes.UnableToChangeToBranchDueToNodeMappingDestination;
                    result.KeyValues.Add(new KeyValuePair { Key = "Company", Value = item.CompanyName });
                    result.KeyValues.Add(new KeyValuePair { Key = "Period", Value = item.PeriodName });
                    result.KeyValues.Add(new KeyValuePair { Key = "Node", Value = item.NodeName + "(" + item.NodeCode + ")" });
                }
                else if (item.UseType == NodeUseType.MultipersonNodeMappingSource)
                {
                    result.Code = ErrorCodes.UnableToChangeToBranchDueToNodeMappingSource;
                    result.KeyValues.Add(new KeyValuePair { Key = "Node", Value = item.NodeName + "(" + item.NodeCode + ")" });
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Consolidation is checked first, without a database call, before the children report.
        /// </summary>
        private ErrorMessage CheckAccountTypeChangeErrors(List<NodeViewModel> nodes, int treeId, int periodId, CompanyType companyType)
        {
            if (nodes.Any(p => p.IsConsolidation))
                return new ErrorMessage { Code = ErrorCodes.UnableToChangeToLeafDueToConsolidation };

            var nodeIds = nodes.Select(p => p.Id).ToList();
            // Uses the Children use type, so a node that still has children is reported through
            // its first reported item.
            var authorizedUsage = BuildDependencyReport(treeId, periodId, companyType, NodeUseType.Children, nodeIds, 0);
            if (authorizedUsage != null && authorizedUsage.ReportItems.Any())
            {
                var item = authorizedUsage.ReportItems.First();
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnableToChangeToLeafDueToChildren,
                    KeyValues =
                    {
                      new KeyValuePair{Key = "Node",Value = item.NodeName + "(" + item.NodeCode+ ")" },
                    },
                };
            }
            return null;
        }

        /// <summary>
        /// Packs the node id and the target type, cast to int, into a single ValueConnection pair;
        /// it performs no validation, so CheckBeforeChangeNodeType is meant to be called first.
        /// </summary>
        public List<int> ChangeNodeType(int nodeId, NodeType nodeType, int periodId)
        {
            var valueConnections = new List<ValueConnection> { new ValueConnection { FirstItem = nodeId, SecondItem = (int)nodeType } };
            var ids = CheckDeletedNodes(valueConnections, periodId);
            return ids;
        }

        private List<int> CheckDeletedNodes(List<ValueConnection> valueConnections, int periodId)
        {
            // Runs the node CRUD procedure with the ChangeNodeType action and materialises the
            // returned ids with ToList.
            var ids = unitOfWork.CallProcedure<int>(SqlStoreProcedures.SpNodeCrud, new SpNodeCrudInput
            {
                ActionType = NodeActionType.ChangeNodeType,
                PeriodId = periodId,
                NodeSpecialInfo = valueConnections.Select(p => new DbValueConnection(p)).ToList()
            }, false).ToList();
            return ids;
        }

        /// <summary>
        /// Returns null when deletion may proceed.
        /// </summary>
        public ErrorMessage CheckNodesToDelete(NodeDeleteModel model, List<NodeViewModel> candidateNodes)
        {
            // Fewer candidates than requested ids means at least one id was not found in the
            // period. Example: 3 ids but 2 candidates returns NodeNotFoundInPeriod.
            if (candidateNodes.Count < model.IdList.Count)
            {
                return new ErrorMessage
                { Code = ErrorCodes.NodeNotFoundInPeriod };
            }

            var checkResult = this.ValidateNodeDelete(model, candidateNodes);

            if (checkResult != null)
            {
                return checkResult;
            }

            // Sets the flag on the caller's model, so it stays true after this call.
            // FirstOrDefault returns null when BuildDependencyErrors yields no errors.
            model.JustFirstError = true;
            var deletedIds = this.BuildDependencyErrors(model).FirstOrDefault();

            return deletedIds;
        }
    }
}
