using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for BalanceReport data access layer.
    /// </summary>
    public interface IBalanceReportService
    {
        /// <summary>
        /// Filters the worksheet mapping information using the queries that Sp provide.
        /// </summary>
        /// <param name="model">Model including the requirements of the balance report.</param>
        /// <returns>Return items as Worksheet view models.</returns>
        WorksheetPageModel FilterBy(BalanceReportFilterModel model);

        /// <summary>
        /// Find calculated result of the adjustment item for Trial Column.
        /// </summary>
        /// <param name="model">Model with PeriodId, BalanceSheetId, Member type, adjustment id and adjustment item.</param>
        /// <returns>View model with TrialColumnPageModel</returns>
        TrialColumnPageModel TrialColumn(TrialColumnFilterModel model);

        /// <summary>
        /// List nodes including selected node
        /// </summary>
        /// <param name="model">Model with PeriodId, CompanyId, view model type, adjustment id and adjustment item.</param>
        /// <returns>View model with TrialColumnPageModel</returns>
        TrialColumnPageModel FindMappedNodesToSelectedNode(TrialColumnFilterModel model);

        /// <summary>
        /// Find calculated result of adjustment item with all companies for Total Column
        /// </summary>
        /// <param name="model">Model with PeriodId, BalanceSheetId, Member type, adjustment id and adjustment item.</param>
        /// <returns>View model with TotalColumnPageModel</returns>
        TotalColumnPageModel TotalColumnForGroup(TotalColumnFilterModel model);

        /// <summary>
        /// Generates an excel file including the states of the Worksheet accord to the filter.
        /// </summary>
        /// <param name="model">Filter model includes periodId, companyId and node type to generate excel file.</param>
        /// <returns>Returns path of saved file as ReturnModel.</returns>
        ReturnModel<string> GetWorksheetExcel(ExcelGenerateModel model);

        /// <summary>
        /// Calls GetBalanceResult to find all the of the effected nodes, cash flow effect nodes or memo nodes.
        /// 
        /// Creates LeafMappingDataModel and set its parameters to return
        /// </summary>
        /// <param name="model">LeafMappingDataModel contains the information should be used to find the nodes</param>
        /// <returns>Returns LeafMappingDataModel to other methods or end-user</returns>
        LeafMappingDataModel BalanceResultForLeaf(LeafMappingFilterModel model);
    }
}
