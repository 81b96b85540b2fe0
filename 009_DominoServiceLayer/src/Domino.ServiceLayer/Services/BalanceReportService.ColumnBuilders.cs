/*
 * Builds trial and total report columns from debit and credit sums, loads balance rows, resolves
 * company details and wraps generated files in result models. The netting builders sum creditor
 * and debtor amounts and take the net against the account's normal side: creditor for passive
 * accounts, debtor otherwise. They then put its absolute value on one side of the output model and
 * leave the other side unset. The group builders return null for a company with no rows or with
 * all-zero sums, so callers must handle null columns. The file helpers return a ReturnModel whose
 * Model is empty and whose Errors holds a code when no file is available.
 */
#region Using Direvtives

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.FileIO.Utility;
using Domino.Security;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.BalanceReport;
using Newtonsoft.Json;
using Domino.ChartHandler;

#endregion

namespace Domino.ServiceLayer
{
    public partial class BalanceReportService : IBalanceReportService
    {
        #region Private Methods
        private List<BalanceReport> GetBalanceReportsByNodes(int treeId, List<int> nodeIdList, List<int> periodIdList)
        {
            // The period and tree conditions are applied to BalanceReports before ToList, so the
            // node-list filter runs afterwards over the materialized rows.
            return BalanceReports.Where(r => periodIdList.Contains(r.PeriodId) && r.TreeId == treeId).ToList().Where(a => nodeIdList.Contains(a.NodeId)).ToList();
        }
        private TrialColumnDataModel BuildTrialColumnFromBase(NodeViewModel node, List<BalanceReportBase> balanceData)
        {
            var sumCreditor = balanceData.Sum(a => a.Creditors());
            var sumDebtor = balanceData.Sum(a => a.Debtors());
            // A positive result means the balance sits on the account's normal side. For example,
            // a passive node with creditors 500 and debtors 200 gives 300 and is stored as
            // Creditor 300, while debtors 700 give -200 and are stored as Debtor 200.
            var result = node.AccountType == AccountType.Passive ? sumCreditor - sumDebtor : sumDebtor - sumCreditor;
            var model = new TrialColumnDataModel
            {
                Code = node.Code,
                Id = node.Id,
                Title = node.Name
            };
            if (node.AccountType == AccountType.Passive)
            {
                // A zero result falls into the else branch, so a passive node with equal sums gets
                // Debtor set to 0.
                if (result > 0)
                    model.Creditor = result;
                else
                    model.Debtor = Math.Abs(result);
            }
            else
            {
                if (result > 0)
                    model.Debtor = result;
                else
                    model.Creditor = Math.Abs(result);
            }
            return model;
        }

        /// <summary>
        /// Applies the same netting as the overload above, but reads the Creditor and Debtor
        /// properties of BalanceData rows instead of calling Creditors() and Debtors().
        /// </summary>
        private TrialColumnDataModel BuildTrialColumnFromBase(NodeViewModel node, List<BalanceData> balanceData)
        {
            var sumCreditor = balanceData.Sum(a => a.Creditor);
            var sumDebtor = balanceData.Sum(a => a.Debtor);
            var result = node.AccountType == AccountType.Passive ? sumCreditor - sumDebtor : sumDebtor - sumCreditor;
            var model = new TrialColumnDataModel
            {
                Code = node.Code,
                Id = node.Id,
                Title = node.Name
            };
            if (node.AccountType == AccountType.Passive)
            {
                if (result > 0)
                    model.Creditor = result;
                else
                    model.Debtor = Math.Abs(result);
            }
            else
            {
                if (result > 0)
                    model.Debtor = result;
                else
                    model.Creditor = Math.Abs(result);
            }
            return model;
        }

        /// <summary>
        /// Unlike the other builders, this one does not net the two sides: it reports both sums as
        /// they are, keyed by the group item's Value and Text.
        /// </summary>
        private TrialColumnDataModel BuildTrialColumnForGroup(SelectItem group, List<GroupBalanceReport> balanceData)
        {
            // Only rows whose CompanyId matches the item's Value are summed, so one call yields
            // one company's column out of the shared data.
            var groupCompanyData = balanceData.Where(a => a.CompanyId == group.Value).ToList();
            if (!groupCompanyData.Any())
                return null;
            var sumCreditor = groupCompanyData.Sum(a => a.Creditors());
            var sumDebtor = groupCompanyData.Sum(a => a.Debtors());
            if (sumCreditor == 0 && sumDebtor == 0)
                return null;
            return new TrialColumnDataModel
            {
                Id = group.Value,
                Code = group.Value.ToString(),
                Title = group.Text,
                Creditor = sumCreditor,
                Debtor = sumDebtor
            };
        }

        private TotalColumnDataModel BuildTotalColumn(SelectItem group, AccountType accountType, List<GroupBalanceReport> balanceData, bool useConfirmedBalance)
        {
            // With useConfirmedBalance set, each row adds its confirmed flow to its total.
            // Otherwise the Creditors() and Debtors() figures are used. Every row passed in is
            // summed, and group supplies only the labels.
            var sumCreditor = useConfirmedBalance ? balanceData.Sum(a => a.TotalCreditor + a.ConfirmedCreditorFlow) : balanceData.Sum(a => a.Creditors());
            var sumDebtor = useConfirmedBalance ? balanceData.Sum(a => a.TotalDebtor + a.ConfirmedDebtorFlow) : balanceData.Sum(a => a.Debtors());

            // Both sums being zero yields null rather than an empty column.
            if (sumCreditor == 0 && sumDebtor == 0)
                return null;

            // For an active account with debtors 100 and creditors 400, the result is -300, which
            // the else branch below stores as Creditor 300.
            var result = accountType == AccountType.Passive ? sumCreditor - sumDebtor : sumDebtor - sumCreditor;
            var model = new TotalColumnDataModel
            {
                CompanyId = group.Value,
                CompanyTitle = group.Text
            };
            if (accountType == AccountType.Passive)
            {
                if (result > 0)
                    model.Creditor = result;
                else
                    model.Debtor = Math.Abs(result);
            }
            else
            {
                if (result > 0)
                    model.Debtor = result;
                else
                    model.Creditor = Math.Abs(result);
            }
            return model;
        }

        private int GetConsolidatedCompanyPeriodId(int periodId, int companyId)
        {
            // Maps a group period to the matching company period. It returns 0 when no
            // consolidated mapping exists for that pair.
            return ConsolidatedPeriods.FirstOrDefault(a => a.GroupPeriodId == periodId && a.CompanyId == companyId)?.CompanyPeriodId ?? 0;
        }
        private CompanyType? GetCompanyType(int companayId)
        {
            return companyService.GetCompanyType(companayId);
        }
        private string GetCompanyName(int companayId,int userCode)
        {
            // Returns only the Text of the SelectItem that companyService returns for this company
            // and user code.
            return companyService.Get<SelectItem>(companayId, userCode).Text;
        }

        /// <summary>
        /// The error code marks an empty PDF load, and Model stays an empty string.
        /// </summary>
        private ReturnModel<string> CreateEmptyFileErrorResult()
        {
            return new ReturnModel<string>
            {
                Model = string.Empty,
                Errors = { new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError } }
            };
        }
        private ReturnModel<string> SaveGeneratedFile(byte[] byteContent, string extension)
        {
            var result = new ReturnModel<string> { Model = string.Empty };
            // The bytes are written under the general temp path with the given extension, and the
            // returned path is passed through RemoveTilde.
            var path = FileUtility.GenerateFile(byteContent, DownloadPaths.GeneralTempFilePath, extension).RemoveTilde();
            // An empty or null path means no file is available, so SaveFileError is reported and
            // Model stays empty.
            if (string.IsNullOrEmpty(path))
            {
                result.Errors.Add(new ErrorMessage { Code = ErrorCodes.SaveFileError });
                return result;
            }
            result.Model = path;
            return result;
        }

        private List<BalanceReportBase> GetLeafBalanceReports(LeafMappingFilterModel queryModel)
        {
            var result = new List<BalanceReportBase>();
            // Non-group companies, and a group viewing its own figures (CompanyId equal to
            // GroupId), use the lookup by period, tree and node alone. A member company within a
            // group is narrowed further by its company id.
            if (queryModel.CompanyType != CompanyType.Group)
            {
                result = FindBalanceReports(queryModel.PeriodId, queryModel.TreeId, queryModel.NodeId).Cast<BalanceReportBase>().ToList();
            }
            else
            {
                if (queryModel.CompanyId == queryModel.GroupId)
                    result = FindBalanceReports(queryModel.PeriodId, queryModel.TreeId, queryModel.NodeId).Cast<BalanceReportBase>().ToList();
                else
                    result = FindBalanceReportsByCompany(queryModel.PeriodId, queryModel.TreeId, queryModel.NodeId,
                        queryModel.CompanyId).Cast<BalanceReportBase>().ToList();
            }
            return result;
        }
        #endregion
    }
}
