using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        /// <summary>
        /// مانده گره های فرمول در دوره (بر پایه گزارش تراز)، برای هر عبارت گره فرمول؛
        /// مانده بستانکار مثبت است و برای حساب بدهکار قرینه می شود، برای هر دو نوع قدر مطلق آن
        /// </summary>
        /// <param name="codes">عبارت های گره فرمول و کد گره هر کدام</param>
        /// <param name="periodId">Id of period</param>
        /// <param name="accountType">Type of account</param>
        /// <returns>Formatted balance of each node phrase of the formula</returns>
        private async Task<Dictionary<string, string>> GetFormattedBalancesAsync(List<KeyValuePair<string, string>> codes, int periodId, AccountType accountType)
        {
            var result = new Dictionary<string, string>();
            if (!codes.HasItems())
                return result;

            var nodes = await unitOfWork.CallProcedureAsync<NodeViewModel>(SqlStoreProcedures.SpGetNodes,
                new SpGetNodesInput
                {
                    QueryType = QueryType.NodesByCodeList,
                    PeriodId = periodId,
                    NodeCodeList = codes.Select(c => c.Value).Distinct().Select(c => new DbTextListModel { Text = c }).ToList()
                });

            var nodeIds = nodes.Select(n => n.Id).ToList();
            var reports = await unitOfWork.Set<BalanceReport>()
                .Where(r => r.PeriodId == periodId && nodeIds.Contains(r.NodeId))
                .ToListAsync();

            foreach (var code in codes)
            {
                var node = nodes.FirstOrDefault(n => n.Code == code.Value);
                if (node == null || result.ContainsKey(code.Key))
                    continue;

                var balance = reports.Where(r => r.NodeId == node.Id).Sum(r => r.Balance());
                if (accountType == AccountType.Debtor)
                    balance = decimal.MinusOne * balance;
                else if (accountType == AccountType.Both)
                    balance = Math.Abs(balance);

                result.Add(code.Key, balance.ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }
    }
}
