/*
 * Computes display values for tree nodes, evaluates automatic adjustment item amounts, and pushes
 * changed balance amounts into the worksheet-flow stored procedures. Node values come either from
 * group balance reports or from stored node values. Auto amounts start with GetRequirements, which
 * builds an AutoItemValueRequirement; CalculateAutoAdjustmentItemValue then picks a plain formula,
 * a threshold test or a conditional branch, and each ends in CalculateCompanyFormula or
 * CalculateGroupFormula, chosen by CompanyType. Worksheet refresh filters out unchanged change
 * models, groups the rest by tree, and sends one WorksheetUpdateModel per tree through
 * RefreshMappingNodeFlows to either the group or the company procedure via unitOfWork.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using System;
using ValueType = Domino.CommonResource.Enums.ValueType;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {

        #region Private Methods

        /// <summary>
        /// Returns one string value per node view model, read from GroupBalanceReports for a single
        /// period. When isCompany is true, the value is the node's remaining balance, taken debit
        /// minus credit or credit minus debit by its AccountType. Otherwise it is the summed
        /// confirmed final balance. Keys are the view model instances, so a view model listed twice
        /// makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<NodeViewModel, string> BuildGroupNodeValues(
                                                List<NodeViewModel> nodeViewModels,
                                                int periodId,
                                                bool isCompany,
                                                int companyId,
                                                bool isIncome,
                                                ValueSource companyValueSource)
        {
            // The reports for all requested nodes are loaded in one query up front, so the
            // per-node loop below only filters the in-memory list.
            var nodeIds = nodeViewModels.Select(n => n.Id).ToList();
            var result = new Dictionary<NodeViewModel, string>();
            List<GroupBalanceReport> balanceReports;

            // A companyId of 0 means no company filter: reports of every company for the period
            // are loaded and summed together per node.
            if (companyId != 0)
            {
                balanceReports = GroupBalanceReports
                    .Where(gbr => nodeIds.Contains(gbr.NodeId) && gbr.PeriodId == periodId && gbr.CompanyId == companyId)
                    .ToList();
            }
            else
            {
                balanceReports = GroupBalanceReports
                    .Where(gbr => nodeIds.Contains(gbr.NodeId) && gbr.PeriodId == periodId)
                    .ToList();
            }

            foreach (var nodeViewModel in nodeViewModels)
            {
                // The company branch ignores ConfirmedFinalBalance and rebuilds the balance from
                // the debtor and creditor totals instead.
                if (isCompany)
                {
                    var balanceReportsOfNode = balanceReports
                        .Where(gbr => gbr.NodeId == nodeViewModel.Id).ToList();

                    // With ValueSource.OriginalValue only the report totals count; any other
                    // source adds the confirmed flows. For example, TotalDebtor 100 plus
                    // ConfirmedDebtorFlow 20 gives a debit of 120, and TotalCreditor 50 plus
                    // ConfirmedCreditorFlow 10 gives a credit of 60.
                    var totalDebit = balanceReportsOfNode.Sum(b =>
                            companyValueSource == ValueSource.OriginalValue
                                ? b.TotalDebtor
                                : b.TotalDebtor + b.ConfirmedDebtorFlow);
                    var totalCredit = balanceReportsOfNode.Sum(b =>
                        companyValueSource == ValueSource.OriginalValue
                            ? b.TotalCreditor
                            : b.TotalCreditor + b.ConfirmedCreditorFlow);

                    // Continuing the example, a Debit node gets 120 - 60 = 60, and a node of any
                    // other account type gets 60 - 120 = -60. A node with no reports gets 0.
                    var remaining = nodeViewModel.AccountType == AccountType.Debit
                        ? totalDebit - totalCredit
                        : totalCredit - totalDebit;

                    result.Add(nodeViewModel, remaining.ToString());

                    // Skips the group final-balance path below, so each node is added exactly
                    // once.
                    continue;
                }

                // Sums every matching report, which may span several companies when companyId was
                // 0; a node with no reports sums to 0.
                var value = balanceReports.Where(b => b.NodeId == nodeViewModel.Id).Sum(b => b.ConfirmedFinalBalance);

                // Only income nodes keep their sign. For example, -40 becomes "40" unless isIncome
                // is true, in which case it stays "-40".
                var stringValue = isIncome ? value.ToString() : Math.Abs(value).ToString();

                result.Add(nodeViewModel, stringValue);
            }

            return result;
        }



        /// <summary>
        /// Returns the stored value of each node from nodeValues, filtered by PeriodId equal to
        /// valueId. Unlike the group builder, nothing is computed here; values pass through as
        /// strings.
        /// </summary>
        private Dictionary<NodeViewModel, string> BuildCompanyNodeValues(
                            List<NodeViewModel> nodeViewModels,
                            int valueId)
        {
            var nodeIds = nodeViewModels.Select(n => n.Id).ToList();
            var result = new Dictionary<NodeViewModel, string>();

            var values = nodeValues
                .Where(nv => nodeIds.Contains(nv.NodeId) && nv.PeriodId == valueId).ToList();

            foreach (var nodeViewModel in nodeViewModels)
            {
                // If several rows match a node, only the first one found is used; a node with no
                // row gets null.
                var value = values.FirstOrDefault(v => v.NodeId == nodeViewModel.Id)?.Value;
                // Missing or empty values become "0" so the caller has a number, except for
                // Formula nodes. Their null or empty value is kept as is.
                if (string.IsNullOrEmpty(value) && nodeViewModel.ValueType != ValueType.Formula)
                {
                    value = "0";
                }

                result.Add(nodeViewModel, value);
            }

            return result;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get info about an <see cref="AdjustmentItem"/> and put them into an <see cref="AutoItemValueRequirement"/>
        /// </summary>
        /// <param name="adjustmentItemId">the amendment Id</param>
        /// <param name="companyType">Group or company amendment</param>
        /// <param name="referencePeriod">the amendment reference period</param>
        /// <param name="item">if not null then use this instance instead of fetching from database by Id</param>
        public AutoItemValueRequirement GetRequirements(int adjustmentItemId,
                                                        CompanyType companyType,
                                                        int referencePeriod,
                                                        AdjustmentItem item = null)
        {
            // When the caller already holds the item, no query is made. Otherwise the item is
            // loaded with its AdjustmentAutoItem, because the mapping below reads that navigation
            // property.
            item = item
                   ?? adjustmentItems.Include(a => a.AdjustmentAutoItem)
                                     .FirstOrDefault(a => a.Id == adjustmentItemId);

            // The mapped auto-item settings, such as formulas and operators, are then enriched
            // with the context that the auto item itself does not carry.
            var itemInfo = mapper.Map<AutoItemValueRequirement>(item.AdjustmentAutoItem);
            itemInfo.AutoAmendmentId = item.AdjustmentId;
            itemInfo.CompanyType = companyType;
            itemInfo.ReferencePeriod = referencePeriod;
            itemInfo.CreatedByCategoryId = item.CreatedByCategoryId;
            // CompanyId is only assigned when it differs from the creating category; when the two
            // match, the mapped value of CompanyId is left untouched.
            if (item.CompanyId.HasValue)
            {
                if (item.CompanyId.Value != item.CreatedByCategoryId)
                {
                    itemInfo.CompanyId = item.CompanyId.Value;
                }
            }

            return itemInfo;
        }

        /// <summary>
        /// Used when auto submitting amendment to manual
        /// </summary>
        /// <param name="item">auto item requirements</param>
        /// <param name="periodId">period id of auto value</param>
        public decimal CalculateAutoAdjustmentItemValue(AutoItemValueRequirement item,
                                                        int periodId,
                                                        AccountType destinationAccountType)
        {

            // Non-conditional items evaluate BaseFormula. Equal and NotEqual operators go through
            // the sign-based threshold test, and every other operator goes through the full
            // left/right comparison. A null result from any path is returned as 0.
            return item.IsConditional
                ? item.ConditionalOperator == ConditionalOperator.Equal
                  || item.ConditionalOperator == ConditionalOperator.NotEqual
                    ? CalculateThresholdValue(item, periodId, destinationAccountType) ?? default(decimal)
                    : CalculateConditionalValue(item, periodId, destinationAccountType) ?? default(decimal)
                : CalculateFormulaValue(item.BaseFormula, periodId, item, destinationAccountType, item.ReferencePeriod) ?? default(decimal);
        }

        private decimal? CalculateFormulaValue(string formula,
                                               int periodId,
                                               AutoItemValueRequirement item,
                                               AccountType destinationAccountType,
                                               int referencePeriod)
        {
            // Group items also pass the creating category and the reference period to the group
            // formula. Company items need only the formula, the period and the account type.
            return item.CompanyType != CompanyType.Group
            // calculate this amendment for a company in company tree
                  ? CalculateCompanyFormula(formula,
                                            periodId,
                                            destinationAccountType)
            // calculate this amendment for a group in group tree
                  : CalculateGroupFormula(formula,
                                          periodId,
                                          item.CreatedByCategoryId,
                                          referencePeriod,
                                          destinationAccountType);
        }

        private decimal? CalculateConditionalValue(AutoItemValueRequirement item,
                                                   int periodId,
                                                   AccountType destinationAccountType)
        {
            // Both sides are evaluated with the default AccountType, not the destination one, so
            // the comparison uses values that the destination account does not influence.
            var leftSide = CalculateFormulaValue(item.LeftSidePhrase,
                                                 periodId,
                                                 item,
                                                 default(AccountType),
                                                 item.ReferencePeriod);

            var rightSide = CalculateFormulaValue(item.RightSidePhrase,
                                                  periodId,
                                                  item,
                                                  default(AccountType),
                                                  item.ReferencePeriod);
            // The comparison works on strings; a null side becomes an empty string, because
            // Nullable<decimal>.ToString returns "" when there is no value. The operator is passed
            // by its resource field name.
            var condition = FormulaCalculator.IsConditionTrue(leftSide.ToString(),
                                    rightSide.ToString(),
                                                     item.ConditionalOperator
                                                         .GetResourceField()
                                                         .Name);
            // An undecidable comparison yields null, which CalculateAutoAdjustmentItemValue turns
            // into 0.
            if (!condition.HasValue) return null;

            // Only the chosen branch formula is evaluated, and it uses the real destination
            // account type.
            return !condition.Value
                       ? CalculateFormulaValue(item.IfFalseFormula, periodId, item, destinationAccountType, item.ReferencePeriod)
                       : CalculateFormulaValue(item.IfTrueFormula, periodId, item, destinationAccountType, item.ReferencePeriod);
        }

        private decimal? CalculateThresholdValue(
                            AutoItemValueRequirement item,
                            int periodId,
                            AccountType destinationAccountType)
        {
            // The left phrase is evaluated as Debit for NotEqual and as Credit for Equal; the
            // operator chooses the account orientation, not a comparison.
            var leftSide = CalculateFormulaValue(item.LeftSidePhrase,
                                                 periodId,
                                                 item,
                                                 item.ConditionalOperator == ConditionalOperator.NotEqual
                                                     ? AccountType.Debit
                                                     : AccountType.Credit,
                                                 item.ReferencePeriod);

            // A missing left value stops the calculation, and the caller later treats it as 0.
            if (leftSide == null) return null;

            // The sign of the left value picks the branch. For example, 0 or 15 evaluates
            // IfTrueFormula, while -5 evaluates IfFalseFormula.
            return leftSide >= 0
                 ? CalculateFormulaValue(item.IfTrueFormula, periodId, item, destinationAccountType, item.ReferencePeriod)
                 : CalculateFormulaValue(item.IfFalseFormula, periodId, item, destinationAccountType, item.ReferencePeriod);
        }

        /// <summary>
        /// Sends changed balance amounts to the worksheet-flow procedures, one procedure call for
        /// each tree that has changes. The caller's companyId becomes CreatedByCategoryId on every
        /// update model.
        /// </summary>
        public void RefreshWorksheetFlow(
                        List<BalanceReportChangeModel> changeModels,
                        int companyId,
                        int periodId,
                        string userId,
                        CompanyType companyType)
        {
            // Returns without touching the database when the list is null or no row differs in
            // debit, credit, obligation or adjustments.
            if (changeModels == null ||
                    !changeModels.Any(
                        c =>
                            c.OldDebit != c.NewDebit
                            || c.OldCredit != c.NewCredit
                            || c.OldObligation != c.NewObligation
                            || c.OldAdjustments != c.NewAdjustments
                    )) return;

            // just refresh flows when one of amounts is changed
            changeModels.RemoveAll(
                c =>
                    c.OldDebit == c.NewDebit
                    && c.OldCredit == c.NewCredit
                    && c.OldObligation == c.NewObligation
                    && c.OldAdjustments == c.NewAdjustments
                   );

            // Rows are grouped by TreeId because each procedure call takes a single tree.
            var groupByTrees = changeModels.GroupBy(c => c.TreeId).ToList();
            foreach (var tree in groupByTrees)
            {
                var requiredList = new WorksheetUpdateModel()
                {
                    CompanyType = companyType,
                    CreatedByCategoryId = companyId,
                    CreatedByUserId = userId,
                    PeriodId = periodId,
                    TreeId = tree.Key,
                };
                // Only the update list that matches companyType is filled; the other list is not
                // set here, and RefreshMappingNodeFlows reads only the matching one.
                if (companyType == CompanyType.Group)
                {
                    // Old and new values are both sent for every amount, including the
                    // obligation-item adjustments. Those were not part of the change filter above,
                    // so a change only there is dropped.
                    requiredList.GroupNodeUpdates = tree.ToList().Select(c => new SpGroupNodeUpdate()
                    {
                        NewDebitAmount = c.NewDebit,
                        NewCreditAmount = c.NewCredit,
                        NewObligationAmount = c.NewObligation,
                        OldDebitAmount = c.OldDebit,
                        OldCreditAmount = c.OldCredit,
                        OldObligationAmount = c.OldObligation,
                        NodeId = c.NodeId,
                        OldAdjustedAmount = c.OldAdjustments,
                        NewAdjustedAmount = c.NewAdjustments,
                        OldAdjustedObligationItemsAmount = c.OldAdjustmentObligationItems,
                        NewAdjustedObligationItemsAmount = c.NewAdjustmentObligationItems,
                    }).ToList();
                }
                else
                {
                    requiredList.CompanyNodeUpdates = tree.ToList().Select(c => new SpCompanyNodeUpdate()
                    {
                        NewDebitAmount = c.NewDebit,
                        NewCreditAmount = c.NewCredit,
                        NewObligationAmount = c.NewObligation,
                        OldDebitAmount = c.OldDebit,
                        OldCreditAmount = c.OldCredit,
                        OldObligationAmount = c.OldObligation,
                        NodeId = c.NodeId,
                        OldAdjustedAmount = c.OldAdjustments,
                        NewAdjustedAmount = c.NewAdjustments,
                        OldAdjustedObligationItemsAmount = c.OldAdjustmentObligationItems,
                        NewAdjustedObligationItemsAmount = c.NewAdjustmentObligationItems,
                    }).ToList();
                }

                // Runs synchronously and in tree order; if one call throws, the trees after it are
                // not refreshed.
                RefreshMappingNodeFlows(requiredList);

            }
        }

        /// <summary>
        /// Dispatches by CompanyType, so the model's CompanyType must match the update list that
        /// was filled: GroupNodeUpdates for groups, CompanyNodeUpdates otherwise.
        /// </summary>
        public void RefreshMappingNodeFlows(WorksheetUpdateModel model)
        {
            if (model.CompanyType == CompanyType.Group)
            {
                CallGroupWorksheetProcedure(model);
            }
            else
            {
                CallCompanyWorksheetProcedure(model);
            }
        }

        /// <summary>
        /// Async counterpart of RefreshMappingNodeFlows, with the same dispatch rule; the procedure
        /// call is awaited before the task completes.
        /// </summary>
        public async Task RefreshMappingNodeFlowsAsync(WorksheetUpdateModel model)
        {
            if (model.CompanyType == CompanyType.Group)
            {
                await CallGroupWorksheetProcedureAsync(model);
            }
            else
            {
                await CallCompanyWorksheetProcedureAsync(model);
            }
        }


        /// <summary>
        /// Builds the group procedure input from the model and runs it through the shared
        /// unitOfWork. CreatedByCategoryId is passed as CompanyId and CreatedByUserId as UserId.
        /// </summary>
        private void CallGroupWorksheetProcedure(WorksheetUpdateModel model)
        {
            var uow = unitOfWork;
            const string procedureName = SqlStoreProcedures.SpRefreshGroupWorksheetFlow;

            var procedureInput = new SpRefreshGroupWorksheetFlowInput()
            {
                PeriodId = model.PeriodId,
                CompanyId = model.CreatedByCategoryId,
                UserId = model.CreatedByUserId,
                TreeId = model.TreeId,
                NodeUpdates = model.GroupNodeUpdates.Distinct().Select(g => new DbGroupNodeUpdate()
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
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount,
                }).ToList(),
            };

            // The procedure receives the entire tree's node list in one call.
            uow.CallProcedure(procedureName, procedureInput);
        }

        /// <summary>
        /// Same input as CallGroupWorksheetProcedure, but the procedure call is awaited rather than
        /// blocking.
        /// </summary>
        private async Task CallGroupWorksheetProcedureAsync(WorksheetUpdateModel model)
        {
            var uow = unitOfWork;
            const string procedureName = SqlStoreProcedures.SpRefreshGroupWorksheetFlow;

            var procedureInput = new SpRefreshGroupWorksheetFlowInput()
            {
                PeriodId = model.PeriodId,
                CompanyId = model.CreatedByCategoryId,
                UserId = model.CreatedByUserId,
                TreeId = model.TreeId,
                NodeUpdates = model.GroupNodeUpdates.Distinct().Select(g => new DbGroupNodeUpdate()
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
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount,
                }).ToList(),
            };

            await uow.CallProcedureAsync(procedureName, procedureInput);
        }

        /// <summary>
        /// Company counterpart of CallGroupWorksheetProcedure. It reads CompanyNodeUpdates and runs
        /// the company worksheet-flow procedure with the same period, category, user and tree
        /// fields.
        /// </summary>
        private void CallCompanyWorksheetProcedure(WorksheetUpdateModel model)
        {
            var uow = unitOfWork;
            const string procedureName = SqlStoreProcedures.SpRefreshCompanyWorksheetFlow;

            var procedureInput = new SpRefreshCompanyWorksheetFlowInput()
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
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount,

                }).ToList(),
            };

            uow.CallProcedure(procedureName, procedureInput);
        }

        /// <summary>
        /// Async form of CallCompanyWorksheetProcedure with identical input; the procedure call is
        /// awaited.
        /// </summary>
        private async Task CallCompanyWorksheetProcedureAsync(WorksheetUpdateModel model)
        {
            var uow = unitOfWork;
            const string procedureName = SqlStoreProcedures.SpRefreshCompanyWorksheetFlow;

            var procedureInput = new SpRefreshCompanyWorksheetFlowInput()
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
                    NewAdjustedObligationItemsAmount = g.NewAdjustedObligationItemsAmount,

                }).ToList(),
            };

            await uow.CallProcedureAsync(procedureName, procedureInput);
        }

        /// <summary>
        /// Seeds the consolidated tree setting for periodId from the Actual setting of
        /// sourcePeriodId. With shouldUpdate true, an existing Consolidated setting for the period
        /// is first removed from treeSettingSet.
        /// </summary>
        public void InitializeTreeSetting(int periodId, int sourcePeriodId, bool shouldUpdate = false)
        {
            var setting = GetTreeSetting(periodId, TreeSettingType.Consolidated);
            if (shouldUpdate && setting != null)
            {
                // Without shouldUpdate, an existing setting is kept, and SaveConsolidationSetting
                // is still called for the period.
                treeSettingSet.Remove(setting);
            }

            // Takes the first Actual setting of the source period and copies only its
            // ConsolidatedSetting into the target period.
            var sourceSetting = GetTreeSettingsByPeriod(sourcePeriodId).FirstOrDefault(s => s.TreeSettingType == TreeSettingType.Actual);
            SaveConsolidationSetting(periodId, sourceSetting.ConsolidatedSetting);
        }


        #endregion
    }
}
