using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for BalanceSheet data access layer.
    /// </summary>
    public interface IBalanceSheetService
    {
        /// <summary>
        /// Checks uniqueness of a BalanceSheet name.
        /// </summary>
        /// <param name="periodId">Id of the period that the BalanceSheet belongs.</param>
        /// <param name="id">Id of BalanceSheet.</param>
        /// <param name="value">Name of BalanceSheet.</param>
        /// <returns>True if the Name is unique; otherwise false.</returns>
        bool IsBalanceSheetNameUnique(int periodId, int id, string value);


        /// <summary>
        /// Copy BalanceSheet from existing Period to a specified period.
        /// </summary>
        /// <param name="sourcePeriodId">Period which will be copied.</param>
        /// <param name="destinationPeriodId">Period which will be pasted.</param>
        /// <param name="userId">User who wants to copy.</param>
        void CopyPeriodBalanceSheets(int sourcePeriodId, int destinationPeriodId, string userId);

        /// <summary>
        /// Filters BalanceSheets by the filter fields given on the view.
        /// </summary>
        /// <param name="model">The view model which holds the filter fields.</param>
        /// <returns>Returns BalanceSheets as a list. </returns>
        PageModel<BalanceSheetViewModel> FilterBy(BalanceSheetFilterModel model);

        /// <summary>
        /// Filters BalanceData by the filter fields given on the view.
        /// </summary>
        /// <param name="model">The view model which holds the filter fields.</param>
        /// <returns>Returns BalanceData as a list. </returns>
        BalanceDataPageModel DataFilterBy(BalanceDataFilterModel model);

        /// <summary>
        /// Excel file of all query results in temp folder and returns the file address.
        /// </summary>
        /// <param name="model">All query results.</param>
        /// <param name="balanceSheetId">Selected BalanceSheet Id.</param>
        /// <param name="IsReport">If this operation done by reports.</param>
        /// <returns>Return path of saved file as ReturnModel.</returns>
        ReturnModel<string> GenerateBalanceDataExcelFile(BalanceDataPageModel model, int balanceSheetId, bool IsReport);

        /// <summary>
        /// Finds BalanceSheetViewModel by its id.
        /// </summary>
        /// <param name="id">The id of BalanceSheetViewModel that is wanted to be found.</param>
        /// <returns>BalanceSheetViewModel with relevant BalanceData Items.</returns>
        BalanceSheetViewModel Get(int id);

        /// <summary>
        /// Validates BalanceSheet and BalanceData.
        /// </summary>
        /// <param name="model">Model to Validate BalanceSheet.</param>
        /// <returns>Error message of validation if fails.</returns>
        ErrorMessage ValidateBeforeCreateBalanceSheet(BalanceSheetAddModel model);

        /// <summary>
        /// Creates a new Balancesheet and relevant BalanceDatas.
        /// </summary>
        /// <param name="model">BalanceSheetdata and its relevant BalanceData.</param>
        /// <param name="currentPeriodId">Current period to which all balancesheets belong.</param>
        /// <returns>Responsemodel of BalanceSheetViewModel and CommonResponses. </returns>
        ResponseModel<BalanceSheetViewModel> Create(BalanceSheetAddModel model, int currentPeriodId);

        /// <summary>
        /// Validates BalanceSheet and BalanceData.
        /// </summary>
        /// <param name="model">Model to Validate BalanceSheet.</param>
        /// <returns>Error message of validation if fails.</returns>
        ErrorMessage ValidateBeforeUpdateBalanceSheet(BalanceSheetViewModel model);

        /// <summary>
        /// Updates Balancesheet and relevant BalanceData.
        /// </summary>
        /// <param name="model">Model to update.</param>
        /// <returns>Responsemodel of BalanceSheetViewModel and CommonResponses.</returns>
        ResponseModel<BalanceSheetViewModel> Update(BalanceSheetViewModel model);

        /// <summary>
        /// Deletes relevant BalanceSheetViewModel and BalanceDatas.
        /// </summary>
        /// <param name="id">Id to delete.</param>
        void Delete(int id);

        /// <summary>
        /// Returns selected Balancesheets list.
        /// </summary>
        /// <param name="periodId">Current period id.</param>
        /// <param name="balancesheetType">Balancesheet type that selected balancesheet should have.</param>
        /// <returns>structure in the form of List of BalanceSheetId and Title.</returns>
        List<FiscalSelectItem> GetSelectList(int periodId, BalancesheetType? balancesheetType = null);

        /// <summary>
        /// Inserts selected BalanceSheet to the Insert List.
        /// </summary>
        /// <param name="addmodel">Model to create Balancesheet.</param>
        /// <returns>Response of process.</returns>
        CommonResponse InsertSelectedBalanceSheet(BalanceSheetInsertModel addmodel);

        /// <summary>
        /// Checks Period to see if there is any fiscal already.
        /// </summary>
        /// <param name="periodId">Id of the Period to check.</param>
        /// <returns>ResponseModel for the operation.</returns>
        ErrorMessage CheckPeriodForBalancesheet(int periodId);

        /// <summary>
        /// Checks and Builds BalanceData from uploaded file.
        /// </summary>
        /// <param name="balancesheetFile">Excel file of Data.</param>
        /// <param name="fileType">Check if the uploaded file is an Excel file.</param>
        /// <param name="currencyType">Shows validated files' currency type.</param>
        /// <returns>Balancedatalist of Uploaded File.</returns>
        BalanceSheetContent ReadBalanceData(byte[] balancesheetFile, FileType fileType, CurrencyType currencyType);

        /// <summary>
        /// Checks and Builds BalanceData from selected files.
        /// </summary>
        /// <param name="files">list of selected upload file addresses.</param>
        /// <param name="currencyType">Shows validated files' currency type.</param>
        /// <returns>Balancedatalist of Uploaded File.</returns>
        BalanceSheetContent ReadSelectedRecords(List<string> files, CurrencyType currencyType);

        /// <summary>
        /// Checks the code-title duplicates of new balance data with the selected balancesheet.
        /// </summary>
        /// <param name="newBalanceData">New balance data models to check.</param>
        /// <param name="balanceSheetId">Id of the balancesheet to check.</param>
        /// <returns>Error message if found.</returns>
        ErrorMessage CheckCodesCompatibility(List<BalanceDataViewModel> newBalanceData, int balanceSheetId);

        /// <summary>
        /// Update the BalanceSheetsContent
        /// To Resolve the Null Exception in Controller.
        /// </summary>
        /// <param name="model">BalanceSheetContent to be parsed.</param>
        void ResetBalanceDataList(BalanceSheetContent model);
    }
}
