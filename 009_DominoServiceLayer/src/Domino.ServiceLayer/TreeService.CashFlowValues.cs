/*
 * Validates, stores and recalculates node values of a tree for one period. SetNodeValue checks the
 * user's text against the node's value type, then adds or updates the matching entity in the
 * shared nodeValues set and commits. AddNodeValue, UpdateNodeValue and SaveNodeValue change that
 * set but do not commit, so their caller must call unitOfWork.Commit. The cash-flow helpers
 * combine a comparative period's calculated value with adjustment totals, and stored procedures
 * refresh cash-flow values in the database for the current period and for connected periods.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.DomainClasses;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.ViewModels;
using System;
using ValueType = Domino.CommonResource.Enums.ValueType;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Data;
using Domino.ActionLogger;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Methods

        /// <summary>
        /// Returns false only when an Int or Decimal node's text fails its pattern; nodes of any
        /// other value type skip validation and store the text as given.
        /// </summary>
        public bool SetNodeValue(NodeSetValue model)
        {
            var node = GetNode(model.Id, model.PeriodId);

            switch (node.ValueType)
            {
                case ValueType.Int:
                    // Blank input becomes "0" before the regex check, so clearing a field stores
                    // zero instead of being rejected.
                    model.Value = string.IsNullOrEmpty(model.Value) ? "0" : model.Value;
                    if (!Regex.IsMatch(model.Value, GeneralPatterns.IntNumberPattern))
                    {
                        return false;
                    }
                    // Parsing and re-printing normalizes the accepted text, for example "007" is
                    // stored as "7".
                    model.Value = string.IsNullOrEmpty(model.Value) ? "0" : decimal.Parse(model.Value).ToString();
                    break;

                case ValueType.Decimal:
                    model.Value = string.IsNullOrEmpty(model.Value) ? "0" : model.Value;
                    if (!Regex.IsMatch(model.Value, GeneralPatterns.NumberPattern))
                    {
                        return false;
                    }
                    model.Value = string.IsNullOrEmpty(model.Value) ? "0" : decimal.Parse(model.Value).ToString();
                    break;
            }

            // Finds the existing value for this node and period; if there is more than one match,
            // the first is updated.
            var nodeVal = nodeValues.FirstOrDefault(n => n.NodeId == model.Id && n.PeriodId == model.PeriodId);

            if (nodeVal == null)
            {
                AddNodeValue(model.Id, model.PeriodId, string.Empty, model.Value, ValueState.None, node);
            }
            else
            {
                UpdateNodeValue(nodeVal, string.Empty, model.Value, node);
            }
            // One commit persists either the added entity or the one marked as changed.
            unitOfWork.Commit();

            return true;
        }

        private void AddNodeValue(int nodeId, int periodId, string formula, string value, ValueState valueState, NodeViewModel node)
        {
            // Planned trees never get a stored value here, so the call quietly does nothing.
            node = node ?? GetNode(nodeId, periodId);
            if (node.TreeType == TreeType.Planned)
            {
                return;
            }

            var newNodeValue = new NodeValue
            {
                TreeId = node.RootId.GetValueOrDefault(nodeId),
                NodeId = nodeId,
                PeriodId = periodId,
                Formula = formula,
                ValueType = node.ValueType,
                ValueState = valueState
            };
            newNodeValue.SetValue(node.TreeType, node.AccountType, value);

            nodeValues.Add(newNodeValue);
        }

        private void UpdateNodeValue(NodeValue nodeValue, string formula, string value, NodeViewModel node)
        {
            nodeValue.Formula = formula;
            nodeValue.SetValue(node.TreeType, node.AccountType, value);

            // Flags the tracked entity so the next commit writes it; nothing is saved at this
            // point.
            unitOfWork.MarkAsChanged(nodeValue);
        }

        /// <summary>
        /// A null turnover means there is no comparative value, so the result is a plain sum.
        /// Example with oldBalance 100, turnover 30, currentValue 5: Mincus gives 100 - 30 + 5 =
        /// 75, and Down gives 30 - 100 + 5 = -65.
        /// </summary>
        private decimal CalculateCashFlow(decimal oldBalance, decimal? turnover, decimal currentValue, CashFlowCalculation cashFlowCalculation)
        {
            if (!turnover.HasValue)
            {
                return oldBalance + currentValue;
            }

            switch (cashFlowCalculation)
            {
                case CashFlowCalculation.Activ:
                case CashFlowCalculation.Manual:
                    return oldBalance + currentValue;

                case CashFlowCalculation.PasivMincus:
                case CashFlowCalculation.ActivMincus:
                    return oldBalance - turnover.Value + currentValue;

                case CashFlowCalculation.PasivDoWn:
                case CashFlowCalculation.ActivDown:
                    return turnover.Value - oldBalance + currentValue;

                default:
                    return oldBalance + currentValue;
            }
        }

        /// <summary>
        /// Returns null for Manual, for any calculation without a comparative rule, or when the
        /// needed comparative period is missing. Pasiv variants read the comparative period with
        /// Order 1, and Activ variants read the one with Order 2.
        /// </summary>
        private decimal? GetComparativeValue(int periodId, int nodeId, CashFlowCalculation cashFlowCalculation)
        {
            if (cashFlowCalculation == CashFlowCalculation.Manual)
            {
                return null;
            }
            var comparativePeriods = periodService.GetFirstAndSecondComparatives(periodId);
            var comparativePeriodId = 0;

            switch (cashFlowCalculation)
            {
                case CashFlowCalculation.PasivMincus:
                case CashFlowCalculation.PasivDoWn:
                    comparativePeriodId = comparativePeriods.FirstOrDefault(x => x.Order == 1)?.Id ?? 0;
                    break;

                case CashFlowCalculation.ActivMincus:
                case CashFlowCalculation.ActivDown:
                    comparativePeriodId = comparativePeriods.FirstOrDefault(x => x.Order == 2)?.Id ?? 0;
                    break;

                default:
                    break;
            }

            if (comparativePeriodId == 0)
            {
                return null;
            }
            var value = comparativePeriodId == 0
                ? "0"
                : nodeValues.FirstOrDefault(x => x.PeriodId == comparativePeriodId && x.NodeId == nodeId && x.ValueState == ValueState.Calculated)?.Value ?? "0";
            return decimal.Parse(value);
        }

        /// <summary>
        /// Only adjustments and items that are both Active and not Ineffective count. Example:
        /// creditor 50 and debtor 20 give 30 for a Passive account and -30 otherwise; no matching
        /// items give 0.
        /// </summary>
        private decimal CalculateAdjustmentBalance(int nodeId, int treeId, int periodId, AccountType accountType)
        {
            var valueList = (from adjustment in adjustments
                            join items in adjustmentItems on adjustment.Id equals items.AdjustmentId
                            where adjustment.PeriodId == periodId && adjustment.TreeId == treeId && adjustment.StateType == StateType.Active &&
                            !adjustment.Ineffective && items.NodeId == nodeId && items.StateType == StateType.Active && !items.Ineffective
                            select new
                            {
                                items.Creditor,
                                items.Debtor
                            }).ToList();

            if (accountType == AccountType.Passive)
            {
                return valueList.Sum(v => v.Creditor) - valueList.Sum(v => v.Debtor);
            }
            else
            {
                return valueList.Sum(v => v.Debtor) - valueList.Sum(v => v.Creditor);
            }
        }

        /// <summary>
        /// Update or add new node value
        /// </summary>
        /// <param name="id"> Node id </param>
        /// <param name="periodId">Period id</param>
        /// <param name="formula">formula</param>
        /// <param name="value">Value</param>
        /// <param name="valueState">Value state</param>
        /// <param name="node">Node view model</param>
        /// <param name="nodeVal">Node value</param>
        private void SaveNodeValue(int id, int periodId, string formula, decimal value, ValueState valueState, NodeViewModel node, NodeValue nodeVal)
        {
            node = node ?? GetNode(id, periodId);
            // Only manually assigned nodes are written, and all other nodes are left untouched.
            if (node.AssignmentType != AssignmentType.Manually)
            {
                return;
            }

            if (nodeVal == null)
            {
                // Avoids creating a row for a zero value with no formula; an existing row is still
                // updated to zero.
                if (value == 0m && string.IsNullOrEmpty(formula))
                {
                    return;
                }
            }
            // Int values are formatted with group separators, for example 1234567 becomes
            // "1,234,567" under a culture whose separator is a comma; decimals use the default
            // format.
            var stringValue = node.ValueType == ValueType.Int ? value.ToString("#,#0") : value.ToString();
            if (nodeVal == null)
            {
                AddNodeValue(id, periodId, formula, stringValue, valueState, node);
            }
            else
            {
                UpdateNodeValue(nodeVal, formula, stringValue, node);
            }
        }

        public void RefreshCashFlowNodeValue(int periodId, int treeId, List<int> nodeIdList)
        {
            // Node ids are sent as a table of ids, and the refresh itself runs in the database.
            unitOfWork.CallProcedure(SqlStoreProcedures.SpRefreshCashFlowNodeValues,
                new SpRefreshCashFlowNodeValuesInput
                {
                    PeriodId = periodId,
                    TreeId = treeId,
                    NodeIdList = nodeIdList.Select(id => new DbIdListModel { Id = id }).ToList()
                });
        }

        public List<ValueConnection> RecalculateAllCashFlowNodes(int periodId)
        {
            // Returns the value connections produced by the recalculation procedure for the
            // period.
            return unitOfWork.CallProcedure<ValueConnection>(SqlStoreProcedures.SpRecalculateCashFlowTrees,
                new SpPeriodIdInput
                {
                    PeriodId = periodId
                }, false).ToList();
        }

        public Dictionary<int, List<int>> RefreshCashFlowNodeValueInOtherPeriods(List<int> nodeIdList, int treeId, int periodId,
            int companyId, CompanyType companyType)
        {
            var nodesInOtherPeriods = new Dictionary<int, List<int>>();

            // Each connection pairs a period id (FirstItem) with a node id (SecondItem).
            var connectedPeriods = GetValueConnections(periodId, nodeIdList);

            if (!CollectionHelpers.HasItems(connectedPeriods))
            {
                // With no connections, an empty dictionary is returned and no procedure is called.
                return nodesInOtherPeriods;
            }

            // Grouping by period lets the procedure run once per connected period with all of that
            // period's nodes.
            foreach (var groupByPeriodId in connectedPeriods.GroupBy(p => p.FirstItem).ToList())
            {
                var connectPeriodId = groupByPeriodId.Key;
                var connectedNodeIdList = groupByPeriodId.Select(n => n.SecondItem).ToList();

                RefreshCashFlowNodeValue(connectPeriodId, treeId, connectedNodeIdList);
                // GroupBy keys are distinct, so Add cannot meet a duplicate key.
                nodesInOtherPeriods.Add(connectPeriodId, connectedNodeIdList);
            }

            return nodesInOtherPeriods;
        }

        #endregion Methods
    }
}
