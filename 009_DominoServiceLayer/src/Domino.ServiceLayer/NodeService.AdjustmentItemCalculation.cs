/*
 * Reads node ids with their save state for a period and company type, works out and stages
 * adjustment item amounts, and asks the database to refresh cash flow node values for a set of
 * nodes. Each database action goes through a stored procedure call on the shared unit of work, and
 * adjusted items are also gathered in a shared list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class NodeService: INodeService
    {
        #region Implemented I<SimpleClass>Service1

        public async Task<List<KeyValuePair>> GetNodeIdWithSaveState(CompanyType companyType, int periodId)
        {
            // The stored procedure is filtered by both the period and the company type.
            var lstData = await unitOfWork
                .CallProcedureAsync<KeyValuePair>("c_sp_NodeIdWithSaveState", new SpPeriodIdCompanyTypeInput
                {
                    PeriodId = periodId,
                    CompanyType = companyType
                });
            return lstData.ToList();
        }

        #endregion

        #region Immplement NodeService

        private async Task CalculateAdjustmentItemAsync(NodeViewModel nodeViewModel, InfoToCalculateModel infoToCalculateModel, AdjustmentItem adjustmentItem)
        {
            // The amount depends on the item, the node's account type and the supplied calculation
            // info.
            var adjustmentValue = await CalculateItemAmountAsync(adjustmentItem, nodeViewModel.AccountType, infoToCalculateModel);

            // The amount is stored in the node's currency.
            adjustmentItem.SetAmount(adjustmentValue, nodeViewModel.CurrencyType);
            adjustmentItems.Add(adjustmentItem);
            // The unit of work is told the item changed so the new amount is tracked.
            unitOfWork.MarkAsChanged(adjustmentItem);
        }

        private async Task RefreshCashFlowNodeValues(int periodId, int treeId, List<int> nodeIdList)
        {
            await unitOfWork.CallProcedureAsync(SqlStoreProcedures.SpRefreshCashFlowNodeValues,
                new SpRefreshCashFlowNodeValuesInput
                {
                    PeriodId = periodId,
                    TreeId = treeId,
                    NodeIdList = nodeIdList.Select(a => new DbIdListModel { Id = a }).ToList()
                });
        }

        #endregion
    }
}
