/*
 * Recomputes and stores the values of nodes that were added or edited in a tree. ApplyNodeUpdates
 * gathers the formula inputs, loads reference-period ownership percentages for financial-report
 * companies, and sets the template comparative periods on the shared NodeEditModel. For each node
 * it then evaluates the formula, derives comparative amounts and saves them through add or update,
 * and commits once at the end. Formula evaluation resolves each referenced code by the referenced
 * node's assignment type, merges in ownership percentages and passes the map to FormulaCalculator.
 * Template trees keep two value states per node; all other trees keep only Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Domino.ViewModels;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        #region Private Methods

        private void ApplyNodeUpdates(List<NodeUpdateModel> addedOrUpdatedNodes, NodeEditModel activeNodeModel, List<NodeViewModel> nodes)
        {
            var nodeValuesForFormula = BuildFormulaValues(addedOrUpdatedNodes, activeNodeModel, nodes);

            #region Set reference period data
            var referencePeriodData = new Dictionary<string, string>();

            // Stays an empty dictionary for other company types, so the formula overload that
            // reads it is never reached for them.
            if (activeNodeModel.CompanyType == CompanyType.FinancialReport)
                referencePeriodData = SetReferencePeriodData(addedOrUpdatedNodes, activeNodeModel.PeriodId, activeNodeModel.CompanyId, activeNodeModel.ReferencePeriod);
            #endregion

            #region Set Template Comparative Periods
            // Must run before the loop below, because SetComparativeValues reads FirstPeriodId and
            // SecondPeriodId from the same activeNodeModel instance.
            if (activeNodeModel.Root.TreeType == TreeType.Template)
            {
                var comparatives = periodService.GetFirstAndSecondComparatives(activeNodeModel.PeriodId);
                // The comparative with Order 1 becomes FirstPeriodId and Order 2 becomes
                // SecondPeriodId. A missing one yields 0, which CalculateBaseValue treats as no
                // period and turns into zero.
                activeNodeModel.FirstPeriodId = comparatives.FirstOrDefault(c => c.Order == 1)?.Id ?? 0;
                activeNodeModel.SecondPeriodId = comparatives.FirstOrDefault(c => c.Order == 2)?.Id ?? 0;
            }
            #endregion

            var nodeIds = addedOrUpdatedNodes.Select(c => c.Id).ToList();
            // Existing rows are loaded once, limited to the active period, the tree and the
            // updated ids, so the loop below matches them by node id in memory.
            var nodeValues = this.nodeValues.Where(c => c.PeriodId == activeNodeModel.PeriodId && c.TreeId == activeNodeModel.TreeId && nodeIds.Contains(c.NodeId)).ToList();

            foreach (var addedOrUpdatedNode in addedOrUpdatedNodes)
            {
                // All stored states of this node are passed on, so SetComparativeValues can choose
                // between the Previous and Default rows.
                var nodeValue = nodeValues.Where(c => c.NodeId == addedOrUpdatedNode.Id).ToList();
                var calculatedValue = CalculateNodeAmount(addedOrUpdatedNode, activeNodeModel.CompanyId, activeNodeModel.PeriodId, activeNodeModel.CompanyType, nodes, nodeValuesForFormula, referencePeriodData);
                SetComparativeValues(addedOrUpdatedNode, activeNodeModel, calculatedValue, nodeValuesForFormula, nodeValue);
            }

            // Rows added to nodeValues and rows marked as changed stay pending until this single
            // commit, so no node is saved while the loop is still running.
            unitOfWork.Commit();
        }

        /// <summary>
        /// این متد برای ایجاد یا بروز کردن مقدار داده در تنظیمات ارزیابی استفاده می شود
        /// </summary>
        private void SetComparativeValues(NodeUpdateModel updatedNode, NodeEditModel activeNodeModel, decimal calculatedValue, List<NodeValueForFormulaModel> nodeValuesForFormula, List<NodeValue> nodeValue)
        {

            // On templates, the Previous-state row receives the formula result, and the
            // Default-state row receives the amount that CalculateCashFlow derives from the
            // formula result, a comparative-period value and the node's current-period
            // debit/credit difference.
            if (activeNodeModel.Root.TreeType == TreeType.Template)
            {
                var currentValue = nodeValue.FirstOrDefault(c => c.ValueState == ValueState.Previous);
                var previousValue = nodeValue.FirstOrDefault(c => c.ValueState == ValueState.Default);

                var calculatedCashFlow = CalculateBaseValue(updatedNode, nodeValuesForFormula, activeNodeModel.FirstPeriodId, activeNodeModel.SecondPeriodId);
                var calculatedBaseValue = CalculateSumDifference(updatedNode, activeNodeModel.PeriodId, nodeValuesForFormula);
                var previousPeriodValue = CalculateCashFlow(calculatedValue, calculatedCashFlow, calculatedBaseValue, updatedNode.CashFlowCalculation);

                SaveValue(updatedNode, activeNodeModel.Root, activeNodeModel.PeriodId, calculatedValue, ValueState.Previous, currentValue);
                SaveValue(updatedNode, activeNodeModel.Root, activeNodeModel.PeriodId, previousPeriodValue, ValueState.Default, previousValue);
            }
            else
            {
                var defaultNodeValue = nodeValue.FirstOrDefault(c => c.ValueState == ValueState.Default);

                SaveValue(updatedNode, activeNodeModel.Root, activeNodeModel.PeriodId, calculatedValue, ValueState.Default, defaultNodeValue);
            }
        }

        /// <summary>
        /// این متد برای محاسبه مقدار دوره قبل استفاده می شود
        /// </summary>
        private decimal CalculateBaseValue(NodeUpdateModel updatedNode, List<NodeValueForFormulaModel> nodeValuesForFormula, int firstPeriodId, int secondPeriodId)
        {
            // new decimal() is zero, so any CashFlowCalculation value that no case below handles
            // also returns zero.
            var calculatedCashflow = new decimal();

            switch (updatedNode.CashFlowCalculation)
            {
                case CashFlowCalculation.Null:
                case CashFlowCalculation.SumWithSecondPeriodValue:
                    return decimal.Zero;
                case CashFlowCalculation.PreviousValue:
                case CashFlowCalculation.BuySell:
                    // PreviousValue and BuySell read this node's value in the Order 1 comparative
                    // period. A missing entry or a null Value parses as "0".
                    calculatedCashflow = firstPeriodId == 0 ? decimal.Zero : decimal.Parse(nodeValuesForFormula.FirstOrDefault(c => c.NodeId == updatedNode.Id && c.PeriodId == firstPeriodId)?.Value ?? "0");
                    break;
                case CashFlowCalculation.FirstPeriodValue:
                case CashFlowCalculation.SumWithFirstPeriodValue:
                    // FirstPeriodValue and SumWithFirstPeriodValue read the Order 2 comparative
                    // period instead.
                    calculatedCashflow = secondPeriodId == 0 ? decimal.Zero : decimal.Parse(nodeValuesForFormula.FirstOrDefault(c => c.NodeId == updatedNode.Id && c.PeriodId == secondPeriodId)?.Value ?? "0");
                    break;
            }

            return calculatedCashflow;
        }

        /// <summary>
        /// این متد برای محاسبه مقدار فرمول دهی شده استفاده می شود
        /// </summary>
        private decimal CalculateSumDifference(NodeUpdateModel updatedNode, int periodId, List<NodeValueForFormulaModel> nodeValues)
        {
            var childrenNodeValues = nodeValues.Where(c => c.NodeId == updatedNode.Id && c.PeriodId == periodId).ToList();

            // Every account type except Creditor, including Null, gives debit minus credit. For
            // example, debtor 500 and creditor 200 give 300, and the same sums on a Creditor node
            // give -300.
            if (updatedNode.AccountType != AccountType.Creditor)
                return childrenNodeValues.Sum(c => c.Debtor) - childrenNodeValues.Sum(c => c.Creditor);

            return childrenNodeValues.Sum(c => c.Creditor) - childrenNodeValues.Sum(c => c.Debtor);
        }

        /// <summary>
        /// این متد برای ایجاد و یا ویرایش مقدار داده استفاده می شود
        /// </summary>
        private void SaveValue(NodeUpdateModel updatedNode, TreeViewModel root, int periodId, decimal calculatedValue, ValueState valueState, NodeValue nodeValue)
        {
            // Trees whose root is not formula-assigned are left untouched, even for nodes that
            // have a formula.
            if (root.AssignmentType != AssignmentType.Formula)
                return;

            // Leaves out a new row when it would carry only a zero value and no formula. Existing
            // rows are still updated to zero.
            if (nodeValue is null && calculatedValue == decimal.Zero && string.IsNullOrEmpty(updatedNode.Formula))
                return;

            // Currency values use "N0", which rounds to whole units with group separators in the
            // current culture. For example, 1234567.6 becomes "1,234,568" under en-US. Other value
            // types keep full precision.
            var calculatedValueString = root.ValueType == ValueType.Currency ? calculatedValue.ToString("N0") : calculatedValue.ToString();

            if (nodeValue is null)
                AddNodeValue(updatedNode, root, periodId, calculatedValueString, valueState);
            else
                UpdateNodeValue(updatedNode, nodeValue, updatedNode.Formula, calculatedValueString, root.TreeType);
        }

        /// <summary>
        /// این متد برای ایجاد مقدار داده استفاده می شود
        /// </summary>
        private void AddNodeValue(NodeUpdateModel updatedNode, TreeViewModel root, int periodId, string calculatedValue, ValueState valueState)
        {
            // Catalogue trees never get new rows here, although their existing rows can still
            // change through UpdateNodeValue.
            if (root.TreeType == TreeType.Catalogue)
                return;

            var nodeValue = new NodeValue()
            {
                TreeId = root.Id,
                NodeId = updatedNode.Id,
                PeriodId = periodId,
                Formula = updatedNode.Formula,
                ValueType = root.ValueType,
                ValueState = valueState
            };
            nodeValue.SetValue(root.TreeType, updatedNode.AccountType, calculatedValue);
            // The new entity is only registered at this point. It is written by the Commit in
            // ApplyNodeUpdates.
            nodeValues.Add(nodeValue);
        }

        /// <summary>
        /// این متد برای بروز کردن مقدار داده استفاده می شود
        /// </summary>
        private void UpdateNodeValue(NodeUpdateModel updatedNode, NodeValue nodeValue, string currentFormula, string nodeValue2, TreeType treeType)
        {
            // The stored formula is overwritten with the node's current one, so clearing the
            // formula on the node also clears it on the row.
            nodeValue.Formula = currentFormula;
            nodeValue.SetValue(treeType, updatedNode.AccountType, nodeValue2);
            unitOfWork.MarkAsChanged(nodeValue);
        }

        /// <summary>
        /// این متد برای محاسبه مقدار فرمول استفاده می شود
        /// </summary>
        private decimal CalculateNodeAmount(NodeUpdateModel updatedNode, int companyId, int periodId, CompanyType companyType, List<NodeViewModel> nodes, List<NodeValueForFormulaModel> nodeValuesForFormula, Dictionary<string, string> referencePeriodData)
        {
            // A node without a formula evaluates to zero, and SaveValue then decides whether a row
            // is still written.
            if (string.IsNullOrEmpty(updatedNode.Formula))
                return decimal.Zero;

            // Only financial-report companies use the overload that receives company, period and
            // reference-period ownership data.
            if (companyType != CompanyType.FinancialReport)
            {
                return EvaluateFormula(updatedNode.Formula, nodes, nodeValuesForFormula, updatedNode.AccountType);
            }

            return EvaluateFormula(updatedNode.Formula, nodes, companyId, periodId, nodeValuesForFormula, referencePeriodData, updatedNode.AccountType);
        }


        /// <summary>
        /// این متد برای محاسبه مقدار فرمول در مکان هایی که گزارش محض دارند استفاده می شود
        /// </summary>
        /// <summary>
        /// درصدهای مالکیت دوره مرجع برای کدهای مالکیت فرمول گره ها، به کلید شرکت مالک
        /// </summary>
        private Dictionary<string, string> SetReferencePeriodData(List<NodeUpdateModel> nodes, int periodId, int companyId, int referencePeriod)
        {
            // Collects ownership references from every updated formula. The first entry for each
            // distinct key is kept.
            var ownershipCodes = nodes.Where(n => !string.IsNullOrEmpty(n.Formula))
                .SelectMany(n => FormulaExtractor.ExtractOwnerships(n.Formula))
                .GroupBy(o => o.Key).Select(g => g.First()).ToList();

            var result = new Dictionary<string, string>();
            // With no ownership references, the ownership service is not called and an empty map
            // is returned.
            if (!CollectionHelpers.HasItems(ownershipCodes))
                return result;

            // A null reply is treated as "no percentages", so the lookups below simply find
            // nothing.
            var percentages = ownershipService.GetPercentages(companyId, periodId, ownershipCodes, referencePeriod) ?? new Dictionary<string, string>();
            foreach (var ownershipCode in ownershipCodes)
            {
                // The result is keyed by the owner part of the reference (Item1), not by the
                // ownership key. When two codes share an owner, the first code that has a
                // percentage wins, and codes without a percentage are skipped.
                var ownerKey = ownershipCode.Value.Item1.ToString();
                if (!result.ContainsKey(ownerKey) && percentages.TryGetValue(ownershipCode.Key, out var percentage))
                    result.Add(ownerKey, percentage);
            }

            return result;
        }

        private decimal EvaluateFormula(string formula, List<NodeViewModel> nodes, int currentCompanyId, int periodId, List<NodeValueForFormulaModel> nodeValues, Dictionary<string, string> referencePeriodData, AccountType accountType)
        {
            var formulaValues = new Dictionary<string, string>();

            #region Extract Code References

            var extractCodes = FormulaExtractor.ExtractCodeDetails(formula);
            foreach (var extractCode in extractCodes)
            {
                // The first element of each extracted code is matched against node codes. An
                // unmatched code or an assignment type not listed below contributes "0".
                var codeDetail = nodes.FirstOrDefault(c => c.Code == extractCode.Value[0]);
                var firstPeriodValue = "0";

                if (codeDetail != null)
                {
                    switch (codeDetail.AssignmentType)
                    {
                        case AssignmentType.ReferenceValue:
                            firstPeriodValue = FormatFormulaValue(extractCode.Value, currentCompanyId, accountType, codeDetail, nodeValues);
                            break;
                        case AssignmentType.Subtotal:
                            firstPeriodValue = GetFormulaText(extractCode.Value, codeDetail, nodeValues);
                            break;
                        case AssignmentType.Written:
                            firstPeriodValue = FormatAmount(accountType, periodId, codeDetail, nodeValues);
                            break;
                    }
                }

                // When a code key appears more than once, the value resolved first is kept.
                if (!formulaValues.ContainsKey(extractCode.Key))
                {
                    formulaValues.Add(extractCode.Key, firstPeriodValue);
                }
            }

            #endregion Extract Code References

            #region Extract Ownership References

            var extractOwnerships = FormulaExtractor.ExtractOwnerships(formula);
            if (CollectionHelpers.HasItems(extractOwnerships) && referencePeriodData != null)
            {
                // Ownership values are looked up by owner id, which matches the way
                // SetReferencePeriodData keys referencePeriodData.
                var referenceCompanyIds = extractOwnerships.Select(c => c.Value.Item1.ToString()).ToList();
                var ownershipValues = referencePeriodData.Where(c => referenceCompanyIds.Contains(c.Key)).ToDictionary(c => c.Key, c => c.Value);
                formulaValues = formulaValues.Concat(ownershipValues).ToDictionary(c => c.Key, c => c.Value);
            }

            #endregion Extract Ownership References


            var calculatedValue = FormulaCalculator.Calculate(formula, formulaValues, true);
            // A null result from the calculator becomes zero.
            return calculatedValue ?? decimal.Zero;

        }

        private string FormatFormulaValue(string[] extractCode, int currentCompanyId, AccountType accountType, NodeViewModel node, List<NodeValueForFormulaModel> nodeValues)
        {
            var firstPeriodValue = "0";

            // When the company part equals the lookup-formatted marker built from the current
            // company id, companyId is 0 and rows of all companies count. Otherwise the company
            // part is parsed as an int and only that company's rows count.
            var companyId = extractCode[1] == string.Format(StringLookup.GetString(-737411326), currentCompanyId) ? 0 : int.Parse(extractCode[1]);
            var flatPeriodNodeValues = nodeValues.Where(c => c.NodeId == node.Id).ToList();

            var periodNodeValue = companyId == 0 ? flatPeriodNodeValues.Where(c => c.NodeId == node.Id).ToList() : flatPeriodNodeValues.Where(c => c.NodeId == node.Id && c.CompanyId == companyId).ToList();
            if (!CollectionHelpers.HasItems(periodNodeValue))
                return firstPeriodValue;

            // When the formula's node has an account type, the amount is signed. The third code
            // part selects Creditor/Debtor when it equals FormulaValueSource.BaseValue, and
            // Creditors/Debtors otherwise. The referenced node's account type sets the direction
            // of the difference.
            if (accountType != AccountType.Null)
            {
                var baseValue = extractCode[2] == FormulaValueSource.BaseValue ? (node.AccountType == AccountType.Creditor ? periodNodeValue.Sum(c => c.Creditor) - periodNodeValue.Sum(c => c.Debtor) : periodNodeValue.Sum(c => c.Debtor) - periodNodeValue.Sum(c => c.Creditor)) : (node.AccountType == AccountType.Creditor ? periodNodeValue.Sum(c => c.Creditors) - periodNodeValue.Sum(c => c.Debtors) : periodNodeValue.Sum(c => c.Debtors) - periodNodeValue.Sum(c => c.Creditors));

                // The amount is negated when the two nodes' account types differ. For example, a
                // Debtor reference with debtor 800 and creditor 300 gives 500, and inside a
                // Creditor formula it becomes "-500".
                firstPeriodValue = accountType != node.AccountType ? (-1 * baseValue).ToString() : baseValue.ToString();

                return firstPeriodValue;
            }

            // Without an account type, BaseValue always uses credit minus debit and other sources
            // use summed Balance. The absolute value is returned, so the sign is lost.
            var remainedValue = extractCode[2] == FormulaValueSource.BaseValue ? periodNodeValue.Sum(c => c.Creditor) - periodNodeValue.Sum(c => c.Debtor) : periodNodeValue.Sum(c => c.Balance);

            firstPeriodValue = Math.Abs(remainedValue).ToString();

            return firstPeriodValue;
        }

        private string GetFormulaText(string[] extractCode, NodeViewModel node, List<NodeValueForFormulaModel> nodeValues)
        {
            var firstPeriodValue = "0";

            // No period filter is applied here. The value comes from the first row of the node
            // whose company matches the parsed company part.
            var flatPeriodNodeValues = nodeValues.Where(c => c.NodeId == node.Id).ToList();
            if (!CollectionHelpers.HasItems(flatPeriodNodeValues))
                return firstPeriodValue;

            var companyId = int.Parse(extractCode[1]);

            // The stored string is passed to the formula as it is, without re-parsing or sign
            // handling.
            var defaultOrPreviousValue = flatPeriodNodeValues.FirstOrDefault(c => c.CompanyId == companyId)?.Value;

            if (string.IsNullOrEmpty(defaultOrPreviousValue))
                return firstPeriodValue;

            firstPeriodValue = string.IsNullOrEmpty(defaultOrPreviousValue) ? "0" : defaultOrPreviousValue;

            return firstPeriodValue;
        }

        private string FormatAmount(AccountType accountType, int periodId, NodeViewModel node, List<NodeValueForFormulaModel> nodeValues)
        {
            var firstPeriodValue = "0";

            // A row that has debit/credit amounts but an empty Value still yields "0".
            var nodeValue = nodeValues.FirstOrDefault(c => c.PeriodId == periodId && c.NodeId == node.Id);

            if (string.IsNullOrEmpty(nodeValue?.Value))
                return firstPeriodValue;

            // LeftBalance trees take the debit/credit difference in the referenced node's
            // direction. Other trees parse the stored Value string.
            var calculatedValue = node.TreeType == TreeType.LeftBalance ? (node.AccountType == AccountType.Creditor ? nodeValue.Creditor - nodeValue.Debtor : nodeValue.Debtor - nodeValue.Creditor) : decimal.Parse(nodeValue.Value);

            // If either account type is Null, the absolute value is used. If the types differ, the
            // amount is negated. For example, creditor 1000 and debtor 400 on a Creditor
            // LeftBalance node give 600, which becomes "-600" for a Debtor formula.
            firstPeriodValue = accountType == AccountType.Null || node.AccountType == AccountType.Null ? Math.Abs(calculatedValue).ToString() : accountType != node.AccountType ? (-1 * calculatedValue).ToString() : calculatedValue.ToString();

            return firstPeriodValue;
        }

        #endregion Private Methods
    }
}
