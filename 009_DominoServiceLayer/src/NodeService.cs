using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ServiceLayer.Contracts;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class NodeService: INodeService
    {
        #region Implemented I<SimpleClass>Service1

        public async Task<List<KeyValuePair>> GetNodeIdWithSaveState(CompanyType companyType, int periodId)
        {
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
            var adjustmentValue = await CalculateItemAmountAsync(adjustmentItem, nodeViewModel.AccountType, infoToCalculateModel);

            adjustmentItem.SetAmount(adjustmentValue, nodeViewModel.CurrencyType);
            adjustmentItems.Add(adjustmentItem);
            unitOfWork.MarkAsChanged(adjustmentItem);
        }

        private async Task CalculateNodeAsync(NodeViewModel nodeViewModel, InfoToCalculateModel infoToCalculateModel)
        {
            var nodeValues = GetNodeValue(nodeViewModel.Id, infoToCalculateModel.PeriodId);
            NodeValue nodeValue = nodeValues.FirstOrDefault(a => a.FormulaType == FormulaType.OpeningOrClosing);

            var calculatedValue = await ComputeAccountBalanceAsync(nodeValue.Formula, nodeViewModel.AccountType, infoToCalculateModel);

            if (nodeViewModel.TreeType == TreeType.IncomeStatement)
            {
                decimal priorAccountValue = GetCashFlowAmount(nodeViewModel, infoToCalculateModel.FirstComparativePeirod, infoToCalculateModel.SecondComparativePeriod);
                decimal priorCompanyTransaction = GetAdjustmentBalance(nodeViewModel.Id, nodeViewModel.RootId.Value, infoToCalculateModel.PeriodId, nodeViewModel.AccountType);
                decimal priorValue = ApplyCashFlow(calculatedValue, priorAccountValue, priorCompanyTransaction, nodeViewModel.CashFlowCalculation);
                
                NodeValue priorNodeValue = nodeValues.FirstOrDefault(a => a.FormulaType == FormulaType.Prior);
                SaveNodeValue(nodeViewModel, infoToCalculateModel.PeriodId, nodeValue.Formula, calculatedValue, ValueState.PriorOpenClose, priorNodeValue);
                SaveNodeValue(nodeViewModel, infoToCalculateModel.PeriodId, nodeValue.Formula, priorValue, ValueState.RealValue, nodeValue);
            }
            else
            {
                SaveNodeValue(nodeViewModel, infoToCalculateModel.PeriodId, nodeValue.Formula, calculatedValue, ValueState.RealValue, nodeValue);
            }
        }

        private async Task RefreshCashFlowNodeValues(int periodId, int treeId, List<int> nodeIdList)
        {
            await unitOfWork.CallProcedureAsync("c_sp_RefreshCashFlowNodeValues",
                new SpRefreshCashFlowNodeValuesInput
                {
                    PeriodId = periodId,
                    TreeId = treeId,
                    NodeIdList = nodeIdList.Select(a => new DbIdListModel { Id = a }).ToList()
                });
        }

        private async Task SaveWorksheetAsync(WorksheetUpdateModel worksheetUpdateModel)
        {
            var input = new SpRefreshCompanyWorksheetFlowInput
            {
                PeriodId = worksheetUpdateModel.PeriodId,
                TreeId = worksheetUpdateModel.TreeId,
                CompanyId = worksheetUpdateModel.CreatedByCategoryId
            };
            ((SpPeriodIdTreeIdCompanyIdUserIdInput)input).UserId = worksheetUpdateModel.CreatedByUserId;
            input.NodeUpdates = worksheetUpdateModel.CompanyNodeUpdates
                .Distinct()
                .Select(a => Mapper.Map<DbCompanyNodeUpdate>(a))
                .ToList();

            await unitOfWork.CallProcedureAsync("UNREADABLE_PROCEDURE_NAME", input);
        }

        #endregion
    }
}
