using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels.BalanceReport;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// کاربرگ ها: کمکی ها
    /// </summary>
    public partial class BalanceReportService
    {
        /// <summary>
        /// مانده های گروه روی گره ها برای شرکت های داده شده
        /// </summary>
        private List<BalanceReportBasic> GetWorksheet(int treeId, int periodId, List<int> nodeIdList, List<int> companyIdList)
        {
            // Period, tree and company filter in the query. The node list filter runs in memory
            // after ToList, so the rows loaded depend only on period, tree and companies.
            return groupBalanceReports.AsNoTracking()
                .Where(b => b.PeriodId == periodId && b.TreeId == treeId && companyIdList.Contains(b.CompanyId))
                .ToList()
                .Where(b => nodeIdList.Contains(b.NodeId))
                .Select(b => new BalanceReportBasic
                {
                    Id = b.Id,
                    PeriodId = b.PeriodId,
                    TreeId = b.TreeId,
                    NodeId = b.NodeId,
                    CompanyId = b.CompanyId,
                    TotalCreditor = b.TotalCreditor,
                    TotalDebtor = b.TotalDebtor,
                    CreditorFlow = b.CreditorFlow,
                    DebtorFlow = b.DebtorFlow,
                    ConfirmedCreditorFlow = b.ConfirmedCreditorFlow,
                    ConfirmedDebtorFlow = b.ConfirmedDebtorFlow
                })
                .ToList();
        }

        /// <summary>
        /// مانده های گروه یک شرکت روی گره ها
        /// </summary>
        private List<GroupBalanceReport> GetBalanceReportDataForSpecificCompany(int periodId, int treeId, int companyId, List<int> nodeIdList)
        {
            // Returned entities are tracked by the context, because there is no AsNoTracking. Node
            // filtering happens in memory.
            return groupBalanceReports
                .Where(b => b.PeriodId == periodId && b.TreeId == treeId && b.CompanyId == companyId)
                .ToList()
                .Where(b => nodeIdList.Contains(b.NodeId))
                .ToList();
        }

        /// <summary>
        /// مانده های یک گره از تراز های اثر داده شده
        /// </summary>
        private List<BalanceReport> GetBalanceSheetDetail(int periodId, int treeId, int nodeId, List<int> effectedFiles)
        {
            // Every filter, including the balance sheet list, is applied in the query.
            return BalanceReports
                .Where(b => b.PeriodId == periodId && b.TreeId == treeId && b.NodeId == nodeId && effectedFiles.Contains(b.BalancSheetId))
                .ToList();
        }

        /// <summary>
        /// مانده های گره ها از تراز های اثر داده شده
        /// </summary>
        private List<BalanceReport> GetBalanceSheetDetailForList(int periodId, int treeId, List<int> nodeIdList, List<int> effectedFiles)
        {
            // Only the node list is applied in memory after loading.
            return BalanceReports
                .Where(b => b.PeriodId == periodId && b.TreeId == treeId && effectedFiles.Contains(b.BalancSheetId))
                .ToList()
                .Where(b => nodeIdList.Contains(b.NodeId))
                .ToList();
        }

        /// <summary>
        /// پیمایش رو به پایین: فرزندان گره انتخاب شده
        /// </summary>
        private List<WorksheetNodeModel> GetWorksheetListFilterByParentNodeId(BalanceReportFilterModel filterModel)
        {
            // Keeps rows whose ParentId is the selected node. The selected node itself is
            // therefore excluded.
            return FetchWorksheetNodes(filterModel, 1, filterModel.NodeId)
                .Where(n => n.ParentId == filterModel.NodeId)
                .ToList();
        }
    }
}
