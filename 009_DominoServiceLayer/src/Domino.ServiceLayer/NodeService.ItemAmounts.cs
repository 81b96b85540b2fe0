using AutoMapper;
using AutoMapper.Internal;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.FileStorage;
using Domino.Utility.Helper;
using Domino.ViewModels;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static Domino.Utility.Helper.FormulaExtractor;
using Domino.CommonResource;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Service Methods for Node
    /// </summary>
    public partial class NodeService : INodeService
    {
        #region Methods

        /// <summary>
        /// Get list of owner nodeVariableCodes based on <paramref name="nodeIds"/> 
        /// </summary>
        /// <param name="nodeIds">Id of owner nodes</param>
        /// <param name="periodId">Id of period</param>
        /// <param name="companyType">Type of company</param>
        /// <param name="categoryId">Id of category</param>
        /// <returns>List of NodeVariableCodes</returns>
        public async Task<List<string>> GetVariableCodeByOwnerAsync(List<int> nodeIds, int periodId, CompanyType companyType, int categoryId)
        {
            // Output order follows nodeIds, and every id must be found, since oNode.Code is read
            // without a check. Doubled braces are literal: code "A1" with category 4 gives
            // "owner{A1,4,…}" for Parent and "owner{A1}" otherwise.
            var nodes = new List<string>();
            var oNodes = await GetNodesAsync(nodeIds, periodId, false);
            foreach (var itemNodeId in nodeIds)
            {
                var oNode = oNodes.FirstOrDefault(x => x.Id == itemNodeId);
                var nodeCode = companyType == CompanyType.Parent
                    ? $"owner{{{oNode.Code},{categoryId},{FormulaValueSource.FinalValue}}}"
                    : $"owner{{{oNode.Code}}}";
                nodes.Add(nodeCode);
            }

            return nodes;
        }

        /// <summary>
        /// Get formula selector model by node,category and period ids
        /// </summary>
        /// <param name="adjustmentItems">adjustmentItems</param>
        /// <param name="adjustmentItemAddModel">adjustmentItem</param>
        /// <returns>Formula node model</returns>
        public async Task<NodeFormulaModel> GetNodeFormulaByItemAsync(List<AdjustmentItemViewModel> adjustmentItems, AdjustmentItemAddModel adjustmentItemAddModel)
        {
            // Tokens are joined by ExceptSymbol, which is placed only between tokens. An empty
            // list gives an empty formula. For Parent, each item needs CompanyId set.
            string formula = string.Empty;
            foreach (var adjustmentItem in adjustmentItems)
            {
                var node = await GetNodeAsync(adjustmentItem.NodeId, adjustmentItem.PeriodId);
                if (!string.IsNullOrWhiteSpace(formula))
                    formula += CommonConstants.ExceptSymbol;
                formula +=
                    adjustmentItemAddModel.CompanyType != CompanyType.Parent
                        ? $"node{{{node.Code}}}"
                        : $"node{{{node.Code},{adjustmentItem.CompanyId.Value},{FormulaValueSource.FinalValue}}}";
            }

            // TargetCompany falls back to CreatedByCategoryId when the model has no CompanyId.
            return new NodeFormulaModel
            {
                FormulaType = FormulaType.Node,
                Formula = formula,
                ItemId = adjustmentItemAddModel.Id,
                TargetCompany = adjustmentItemAddModel.CompanyId ?? adjustmentItemAddModel.CreatedByCategoryId,
                TargetNode = adjustmentItemAddModel.NodeId
            };
        }

        /// <summary>
        /// Calculate amount of an adjustment item by its auto item
        /// </summary>
        /// <param name="adjustmentItem">Adjustment item</param>
        /// <param name="accountType">Type of account</param>
        /// <param name="info">Information to calculate</param>
        /// <returns>Calculated amount</returns>
        private async Task<decimal> CalculateItemAmountAsync(AdjustmentItem adjustmentItem, AccountType accountType, InfoToCalculateModel info)
        {
            // Non-conditional items use the base formula. IsDebtor, IsCreditor and Code_3083 go
            // through CalculateAmountAsync, and every other operator through
            // CalculateBalanceAsync. A null result becomes 0.
            var autoItem = adjustmentItem.AdjustmentAutoItem;
            decimal? amount;
            if (!autoItem.IsConditional)
                amount = await ComputeAccountBalanceAsync(autoItem.BaseFormula, accountType, info);
            else if (autoItem.ConditionalOperator == ConditionalOperator.IsDebtor || autoItem.ConditionalOperator == ConditionalOperator.IsCreditor || autoItem.ConditionalOperator == ConditionalOperator.Code_3083)
                amount = await CalculateAmountAsync(adjustmentItem, accountType, info);
            else
                amount = await CalculateBalanceAsync(adjustmentItem, accountType, info);

            return amount.GetValueOrDefault();
        }

        /// <summary>
        /// Calculate formula by balances of the period
        /// </summary>
        /// <param name="formula">Formula</param>
        /// <param name="periodId">Id of period</param>
        /// <param name="accountType">Type of account</param>
        /// <returns>Calculated amount</returns>
        private async Task<decimal?> GetBalanceAmountAsync(string formula, int periodId, AccountType accountType)
        {
            // A null result from the calculator is passed on as null.
            var codes = FormulaExtractor.ExtractCodes(formula);
            var values = await GetFormattedBalancesAsync(codes, periodId, accountType);
            var amount = FormulaCalculator.Calculate(formula, values, false);
            if (!amount.HasValue)
                return null;

            return amount.Value;
        }

        /// <summary>
        /// Calculate formula of an account by type of company
        /// </summary>
        /// <param name="formula">Formula</param>
        /// <param name="accountType">Type of account</param>
        /// <param name="info">Information to calculate</param>
        /// <returns>Calculated amount</returns>
        private async Task<decimal> ComputeAccountBalanceAsync(string formula, AccountType accountType, InfoToCalculateModel info)
        {
            // A null or empty formula yields 0 without loading any balances.
            if (string.IsNullOrEmpty(formula))
                return 0;

            decimal? amount;
            // Parent companies calculate with ownership values as well; other types use period
            // balances only.
            if (info.CompanyType == CompanyType.Parent)
                amount = await ComputeNullableBalanceAsync(info, formula, accountType);
            else
                amount = await GetBalanceAmountAsync(formula, info.PeriodId, accountType);

            return amount.GetValueOrDefault();
        }

        /// <summary>
        /// Calculate formula by balances and ownerships
        /// </summary>
        /// <param name="info">Information to calculate</param>
        /// <param name="formula">Formula</param>
        /// <param name="accountType">Type of account</param>
        /// <returns>Calculated amount</returns>
        private async Task<decimal?> ComputeNullableBalanceAsync(InfoToCalculateModel info, string formula, AccountType accountType)
        {
            // Ownership values are taken only for owners named in the formula.
            var values = new Dictionary<string, string>();
            var codeDetails = FormulaExtractor.ExtractCodeDetails(formula);
            var ownerships = FormulaExtractor.ExtractOwnerships(formula).Select(x => x.Value).ToList();
            if (CollectionHelpers.HasItems(ownerships))
            {
                var ownerCodes = ownerships.Select(x => x.Item2).ToList();
                values = info.Ownerships.Where(x => ownerCodes.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
            }

            var balances = await ResolveFormulaValuesAsync(info, codeDetails, accountType);
            // Ownership keys and balance keys must be distinct, since ToDictionary throws on a
            // duplicate key.
            values = values.Concat(balances).ToDictionary(x => x.Key, x => x.Value);
            return FormulaCalculator.Calculate(formula, values, true);
        }

        /// <summary>
        /// Calculate ancestors of nodes
        /// </summary>
        /// <param name="periodId">Id of period</param>
        /// <param name="treeId">Id of tree</param>
        /// <param name="nodeIdList">Ids of nodes</param>
        private async Task CalculateNodesAncestorsAsync(int periodId, int treeId, List<int> nodeIdList)
        {
            // The node ids are sent as a list of id rows in a single call.
            await unitOfWork.CallProcedureAsync(SqlStoreProcedures.SpCalculateNodesAncestors, new SpCalculateNodesAncestorsInput
            {
                PeriodId = periodId,
                TreeId = treeId,
                NodeIdList = nodeIdList.Select(x => new DbIdListModel { Id = x }).ToList()
            });
        }

        #endregion
    }
}
