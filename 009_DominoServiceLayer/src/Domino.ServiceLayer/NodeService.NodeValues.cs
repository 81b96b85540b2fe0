/*
 * Reads stored node values into a string lookup for formulas, derives cash-flow amounts and
 * adjustment balances, combines them, and writes results back as NodeValue rows. BuildValueLookup
 * resolves each formula key to a node code and a period, then fetches values once through
 * GetNodeValues. The decimal helpers share the nodeValues, adjustments and adjustmentItems sets
 * with the rest of NodeService. SaveNodeValue either adds a new row to nodeValues or edits a
 * tracked row and marks it changed on the unit of work; nothing here commits.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Utility;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        /// <summary>
        /// Each entry's Value[0] is a node code and Value[1] is either "table_{tableId}" or a
        /// numeric key into periodIds. For example, with tableId 5, "table_5" gives periodId 0, so
        /// the target period is read. An unknown node, an unmapped period or an empty stored value
        /// all yield "0".
        /// </summary>
        private Dictionary<string, string> BuildValueLookup(List<KeyValuePair<string, string[]>> servicesCalculateId, int targetPeriodId, int tableId, Dictionary<int, int> periodIds, List<NodeViewModel> nodes)
        {

            var result = new Dictionary<string, string>();

            var servicesId = nodes.Select(e => e.Id).ToList();

            var artboardPeriods = periodIds.Select(e => e.Key).ToList();
            // The keys of periodIds plus the target period form the period filter for the single
            // value fetch.
            artboardPeriods.Add(targetPeriodId);

            var thisPeriodNodeValues = GetNodeValues(targetPeriodId, CompanyType.Normal, servicesId, artboardPeriods);

            foreach (var item in servicesCalculateId)
            {
                // Only the first entry for a key is used; a second Add with the same key would
                // throw.
                if (result.ContainsKey(item.Key))
                {
                    continue;
                }

                var service = nodes.FirstOrDefault(e => e.Code == item.Value[0]);

                // Any text other than the table marker must parse as an integer, or int.Parse
                // throws.
                var periodId = item.Value[1] == $"table_{tableId}" ? 0 : int.Parse(item.Value[1]);

                // A period key missing from periodIds maps to 0, which only matches values stored
                // with PeriodId 0.
                var sourcePeriodId = periodId == 0 ? targetPeriodId : periodIds.ContainsKey(periodId) ? periodIds[periodId] : 0;

                if (service == null)
                {
                    result.Add(item.Key, "0");
                    continue;
                }

                var thisPeriodNodeValue = thisPeriodNodeValues.FirstOrDefault(e => e.PeriodId == sourcePeriodId && e.NodeId == service.Id);

                result.Add(item.Key, string.IsNullOrEmpty(thisPeriodNodeValue?.Value) ? "0" : thisPeriodNodeValue.Value);
            }

            return result;
        }

        /// <summary>
        /// Positive-diff kinds read the dynamic value at targetPeriodId, negative-diff kinds at
        /// sourcePeriodId. A period id of 0 or no matching row gives 0, while a non-numeric stored
        /// value makes decimal.Parse throw.
        /// </summary>
        private decimal GetCashFlowAmount(NodeViewModel service, int targetPeriodId, int sourcePeriodId)
        {
            switch (service.CashFlowCalculation)
            {
                case CashFlowCalculation.None:
                case CashFlowCalculation.Accumulate:
                    return 0;

                case CashFlowCalculation.PositiveDiffGrossFlow:
                case CashFlowCalculation.PositiveDiffNetFlow:
                    return targetPeriodId == 0
                        ? 0
                        : decimal.Parse(nodeValues.FirstOrDefault(e =>
                            e.PeriodId == targetPeriodId && e.NodeId == service.Id && e.ValueState == ValueState.Dynamic)?.Value ?? "0");

                case CashFlowCalculation.NegativeDiffGrossFlow:
                case CashFlowCalculation.NegativeDiffNetFlow:
                    return sourcePeriodId == 0
                        ? 0
                        : decimal.Parse(nodeValues.FirstOrDefault(e =>
                            e.PeriodId == sourcePeriodId && e.NodeId == service.Id && e.ValueState == ValueState.Dynamic)?.Value ?? "0");
            }

            return 0.00m;
        }

        /// <summary>
        /// Only active, effective items of active, effective adjustments for this node, tree and
        /// period count. With Creditor 100 and Debtor 30 the result is 70, or -70 for
        /// off-balance-sheet accounts.
        /// </summary>
        private decimal GetAdjustmentBalance(int nodeId, int treeId, int periodId, AccountType accountType)
        {
            var adjustments = this.adjustments.Join(adjustmentItems, a => a.Id, b => b.AdjustmentId, (adjustment, item) => new { adjustment, item })
                .Where(e => e.adjustment.PeriodId == periodId && e.adjustment.TreeId == treeId && e.adjustment.StateType == StateType.Active && e.adjustment.Ineffective == false
                            && e.item.NodeId == nodeId && e.item.StateType == StateType.Active && e.item.Ineffective == false).Select(e => new { e.item.Creditor, e.item.Debtor })
                .ToList();

            return accountType == AccountType.OffBalanceSheet
                ? adjustments.Sum(e => e.Debtor) - adjustments.Sum(e => e.Creditor)
                : adjustments.Sum(e => e.Creditor) - adjustments.Sum(e => e.Debtor);
        }

        private decimal ApplyCashFlow(decimal accumulateValue, decimal? previousAccountNodeValue, decimal currentValue, CashFlowCalculation cashFlowCalculation)
        {
            // Without a previous value every kind falls back to a plain sum.
            if (previousAccountNodeValue == null)
            {
                return accumulateValue + currentValue;
            }

            // Example with accumulate 50, previous 20, current 10: gross-flow kinds give 50 - 20 +
            // 10 = 40, net-flow kinds give 20 - 50 + 10 = -20.
            switch (cashFlowCalculation)
            {
                case CashFlowCalculation.None:
                case CashFlowCalculation.Accumulate:
                    return accumulateValue + currentValue;

                case CashFlowCalculation.PositiveDiffGrossFlow:
                case CashFlowCalculation.NegativeDiffGrossFlow:
                    return accumulateValue - (decimal)previousAccountNodeValue + currentValue;

                case CashFlowCalculation.PositiveDiffNetFlow:
                case CashFlowCalculation.NegativeDiffNetFlow:
                    return (decimal)previousAccountNodeValue - accumulateValue + currentValue;

                default:
                    return accumulateValue + currentValue;
            }
        }

        private void SaveNodeValue(NodeViewModel service, int targetPeriodId, string formula, decimal credit, ValueState state, NodeValue previousValue)
        {
            // Only calculation fields are written here.
            if (service.AssignmentType != AssignmentType.CalculationField)
            {
                return;
            }

            // A zero value with no formula creates no new row, though an existing row is still
            // updated.
            if (previousValue == null && credit == 0 && string.IsNullOrEmpty(formula))
            {
                return;
            }

            // Boolean values keep at least two decimals, so 1 becomes "1.00"; other types use the
            // default decimal text.
            var strValue = service.ValueType == ValueType.Boolean ? credit.ToString("0.00#") : credit.ToString();
            if (previousValue == null)
            {
                InsertNodeValue(service, targetPeriodId, formula, strValue, state);
                return;
            }

            UpdateNodeValue(service, previousValue, formula, strValue);
        }

        private void InsertNodeValue(NodeViewModel service, int targetPeriodId, string formula, string credit, ValueState state)
        {
            // Actuality trees never receive new rows from this path.
            if (service.TreeType == TreeType.Actuality)
            {
                return;
            }
            // A node without a RootId is treated as its own tree.
            var newValue = new NodeValue
            {
                TreeId = service.RootId ?? service.Id,
                NodeId = service.Id,
                PeriodId = targetPeriodId,
                Formula = formula,
                ValueType = service.ValueType,
                ValueState = state
            };
            newValue.SetValue(service.TreeType, service.AccountType, credit);
            nodeValues.Add(newValue);
        }

        private void UpdateNodeValue(NodeViewModel service, NodeValue previousValue, string formula, string credit)
        {
            // Find returns the tracked entity by key, so the edits below and MarkAsChanged apply
            // to the row the context will save.
            var nodeValue = nodeValues.Find(previousValue.Id);
            nodeValue.Formula = formula;
            nodeValue.SetValue(service.TreeType, service.AccountType, credit);
            unitOfWork.MarkAsChanged(nodeValue);
        }
    }
}
