using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for Adjustment data access layer.
    /// </summary>
    public interface IAdjustmentService
    {
        /// <summary>
        /// Finds the tree type of an adjustment item if passed; otherwise find the tree type of the adjustment.
        /// </summary>
        /// <param name="adjustmentItemId">Id of the adjustment item.</param>
        /// <param name="adjustmentId">Id of the adjustment.</param>
        /// <returns>Tree type of the adjustment or adjustment item.</returns>
        TreeType GetAdjustmentType(int? adjustmentItemId, int? adjustmentId);

        /// <summary>
        /// Finds an adjustment by id.
        /// </summary>
        /// <param name="id">Id of the adjustment wanted to be found.</param>
        /// <returns>Returns the adjustment found by id.</returns>
        Adjustment GetAdjustment(int id);

        /// <summary>
        /// Gets adjustment list with retrieving just necessary properties.
        /// </summary>
        /// <param name="idList">List of adjustment ids to get.</param>
        /// <returns>List of adjustments.</returns>
        List<Adjustment> GetAdjustments(List<int> idList);

        /// <summary>
        /// Gets adjustment list with retrieving just necessary properties.
        /// </summary>
        /// <param name="idList">List of adjustment ids to get.</param>
        /// <param name="periodId">Id of the period that the adjustments belong to.</param>
        /// <returns>List of adjustments.</returns>
        List<Adjustment> GetAdjustments(List<int> idList, int periodId);

        /// <summary>
        /// Gets the adjustment titles of a specific period.
        /// </summary>
        /// <param name="periodId">Specific period.</param>
        /// <returns>List of adjustment titles.</returns>
        List<SelectItem> GetActiveAdjustments(int periodId);

        /// <summary>
        /// Validates the model before create an adjustment.
        /// </summary>
        /// <param name="model">Model that is going to be validated.</param>
        /// <returns>Returns the list of error messages.</returns>
        List<ErrorMessage> ValidateModelBeforeCreate(AdjustmentAddModel model);

        /// <summary>
        /// Creates an adjustment.
        /// </summary>
        /// <param name="model">Model that is going to be created.</param>
        /// <returns>Model that fills after the operation.</returns>
        AdjustmentViewModel Create(AdjustmentAddModel model);

        /// <summary>
        ///  Validates the model before update.
        /// </summary>
        /// <param name="model">Model that is going to be validated.</param>
        /// <param name="currentAdjustment">Currently edited adjustment.</param>
        /// <returns>Returns the error messages if found.</returns>
        ErrorMessage ValidateBeforeUpdate(AdjustmentViewModel model, Adjustment currentAdjustment);

        /// <summary>
        /// Gets error message about deletion of an adjustment.
        /// </summary>
        /// <param name="adjustment">Adjustment to check.</param>
        /// <returns>Returns error message if it is not possible to delete it.</returns>
        ErrorMessage ValidateBeforeDelete(Adjustment adjustment);

        /// <summary>
        /// Deletes an adjustment and adjustment items.
        /// </summary>
        /// <param name="adjustment">Adjustment to be deleted.</param>
        /// <param name="items">List of adjustment items that are related to the adjustment.</param>
        void Delete(Adjustment adjustment, List<AdjustmentItem> items);

        /// <summary>
        /// Gets the priority of the last adjustment item in given period.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be checked.</param>
        /// <returns>The priority of the last adjustment.</returns>
        int GetLastPriority(int periodId);

        /// <summary>
        /// Increases or decreases priority for given Adjustment.
        /// </summary>
        /// <param name="model">Model to change priority.</param>
        /// <returns>Affected adjustments.</returns>
        ResponseWithPriorityModel<AdjustmentViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model);

        /// <summary>
        /// Rearranges the priorities of adjustment before a new item is going to be added.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be rearranged.</param>
        /// <param name="priority">The priority of the new item.</param>
        /// <returns>The affected adjustments.</returns>
        List<AdjustmentViewModel> RearrangePrioritiesBeforeCreate(int periodId, int priority);

        /// <summary>
        /// Rearranges the priorities of adjustments before an item is going to be updated.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be rearranged</param>
        /// <param name="oldPriority">Old priority of the item which priority is going to be changed.</param>
        /// <param name="priority">The new priority of the item that will be updated.</param>
        /// <returns>Returns the affected adjustments.</returns>
        List<AdjustmentViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int oldPriority, int priority);

        /// <summary>
        /// Checks whether an adjustment which has higher priority than the given target number exists or not.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be checked.</param>
        /// <param name="targetPriority">The priority number to check.</param>
        /// <returns>True if an adjustment which has higher priority exists; False if not.</returns>
        bool IsLowerPriorityExist(int periodId, int targetPriority);

        /// <summary>
        /// Rearranges the priorities of the adjustments after an item is going to be deleted.
        /// </summary>
        /// <param name="periodId">The period whose adjustments will be checked.</param>
        /// <param name="targetPriority">The priority number of the adjustment that is going to be deleted.</param>
        /// <returns>Returns the affected adjustments.</returns>
        Task<List<AdjustmentViewModel>> RearrangePrioritiesAfterDeleteAsync(int periodId, int targetPriority);

        /// <summary>
        /// Fills response model.
        /// </summary>
        /// <param name="response">Response model to be filled.</param>
        /// <param name="companyType">Type of company.</param>
        /// <param name="periodId">Period that holds the item in which the information will be filled.</param>
        /// <param name="referencePeriod">The reference period of a consolidated view.</param>
        void FillResponseModel(ResponseWithPriorityModel<AdjustmentViewModel> response, CompanyType companyType,
            int periodId, int referencePeriod);

        /// <summary>
        /// Filters adjustments by the filter fields given on the view.
        /// </summary>
        /// <param name="model">Model which holds the filter fields.</param>
        /// <returns>Returns adjustment items as a list.</returns>
        AdjustmentPageModel FilterBy(AdjustmentFilterModel model);

        /// <summary>
        /// Gets error message if it is used for balancesheet.
        /// </summary>
        /// <param name="periodId">Current period id.</param>
        /// <param name="balancesheetId">Relevant balancesheet id.</param>
        /// <returns>Error message if an adjustment is used for the balancesheet.</returns>
        ErrorMessage IsAdjustmentForBalancesheet(int periodId, int balancesheetId);

        /// <summary>
        /// Returns a generated pdf file for the adjustments.
        /// </summary>
        /// <param name="id">Id of the period.</param>
        /// <param name="periodTitle">Title of the period.</param>
        /// <param name="companyName">Title of the company.</param>
        /// <returns>Path of the generated file.</returns>
        ReturnModel<string> GetAdjustmentPdf(int id, string periodTitle, string companyName);

        /// <summary>
        /// Finds uneffective adjustment items of a group.
        /// </summary>
        /// <param name="periodId">Id of the period of which adjustment items are wanted to be calculated.</param>
        /// <param name="companyType">Type of the company of which adjustment items are wanted to be calculated.</param>
        /// <param name="formulaModels">Models of relevant formulas.</param>
        /// <returns>Ids of adjustment items like specific balancesheet nodes (BsPL, BsPPF, BsCF, BsE).</returns>
        List<int> FindExcludedBalanceAdjustmentItems(int periodId, CompanyType companyType, List<NodeFormulaModel> formulaModels);

        /// <summary>
        /// Copies all the adjustments including items from the source period to the destination period with rearranging some certain fields.
        /// </summary>
        /// <param name="sourcePeriodId">The id of the period that will be copied.</param>
        /// <param name="destinationPeriodId">The id of the period that will be pasted.</param>
        /// <param name="userId">Logged in user.</param>
        /// <param name="excludedItems">Items that will be excluded while copying.</param>
        /// <param name="folders">Folders to copy adjustment to.</param>
        /// <returns>Connections between old and new balancesheets.</returns>
        List<CopyRecordsConnection<int>> CopyAdjustments(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedItems, List<CopyRecordsConnection<int>> folders = null);

        /// <summary>
        /// Finds mapping node ids which are used in the node formulas of adjustment items.
        /// </summary>
        /// <param name="companyId">Id of the company that the balancesheet will belong to.</param>
        /// <param name="periodId">Id of the period that the balancesheet will belong to.</param>
        /// <returns>Ids and TreeIds of mapping nodes which are used in the node formulas of adjustment items.</returns>
        List<WorksheetUpdateModel> GetDeleteCalculationInfoForGroup(int periodId, int companyId);

        /// <summary>
        /// Finds the entries of a report in a select list.
        /// </summary>
        /// <param name="companyType">Type of the company whose report columns will be retrieved.</param>
        /// <returns>Items of the select list.</returns>
        List<ReportColumn> GetReportColumns(CompanyType companyType);

        /// <summary>
        /// Fills some properties of report columns by finding suitable items in database.
        /// </summary>
        /// <param name="reportColumns">Report columns.</param>
        /// <param name="companyType">Type of the company whose report columns will be completed.</param>
        void CompleteDataPropertiesOfReportColumns(List<ReportColumn> reportColumns, CompanyType companyType);

        /// <summary>
        /// Finds data rows of a report.
        /// </summary>
        /// <param name="columns">Columns of the reports in which the data will be found.</param>
        /// <param name="model">Model to get report data.</param>
        /// <param name="excludedRows">List of nodes that is wanted to be ignored.</param>
        /// <returns>Report data.</returns>
        List<ReportRow> GetReportRows(List<ReportColumn> columns, AdjustmentItemFilterModel model, List<int> excludedRows = null);

        /// <summary>
        /// Generates excel file to print and download report preview.
        /// </summary>
        /// <param name="reportPreview">Model to generate excel file.</param>
        /// <param name="periodName">Name of the current period.</param>
        /// <param name="companyName">Name of the current company.</param>
        /// <param name="companyType">The type of the related company.</param>
        /// <returns>Return a model that contains path of the file generated and information about success and failure of the operation.</returns>
        ReturnModel<string> GetReportExcel(ReportPreviewModel reportPreview, string periodName, string companyName, CompanyType companyType);

        /// <summary>
        /// Generates pdf file to print and download report preview.
        /// </summary>
        /// <param name="reportPreview">Model to generate pdf file.</param>
        /// <param name="pageOrientation">Page orientation option of the pdf file.</param>
        /// <param name="periodName">Name of the current period.</param>
        /// <param name="companyName">Name of the current company.</param>
        /// <returns>Return a model that contains path of the file generated and information about success and failure of the operation.</returns>
        ReturnModel<string> GetReportPdf(ReportPreviewModel reportPreview, PageOrientation pageOrientation, string periodName, string companyName);

        /// <summary>
        /// Finds all effected items in a group by sp result for resetting.
        /// </summary>
        /// <param name="model">Model that holds period, company, tree, table and previous node ids.</param>
        /// <returns>Effected items container, including adjustments, adjustment items, balancesheets, nodes.</returns>
        EffectedItemsContainer GetGroupEffectedItems(AdjustmentChangeEffect model);

        /// <summary>
        /// Checks whether the adjustments of a period allow balance sheet code changes.
        /// </summary>
        /// <param name="periodId">The period id.</param>
        /// <returns>An error when a permanently confirmed adjustment exists, otherwise null.</returns>
        Task<ErrorMessage> CheckAdjustmentChanges(int periodId);

        /// <summary>
        /// Changes effectiveness of relevant items in a group by using sp result for resetting.
        /// </summary>
        /// <param name="container">Resulting container of GetConsolidationEffectedItems.</param>
        /// <param name="model">Model that holds period, company, tree, table and previous node ids.</param>
        void ChangeEffctiveness(EffectedItemsContainer container, AdjustmentChangeEffect model);

        /// <summary>
        /// Recalculates auto adjustment node formulas in a group and company.
        /// </summary>
        /// <param name="refreshModel">Adjustment state changing parameters.</param>
        void RecalculateAutoAdjustmentFormulas(AdjustmentChangeStateTypeModel refreshModel);

        /// <summary>
        /// Finds adjustment relevant adjustmentItems at consolidated view in a given period.
        /// </summary>
        /// <param name="periodId">Id of the period that the items will be found in.</param>
        /// <param name="companyIdList">Id list of the companies that will be considered during finding items.</param>
        /// <param name="ineffectiveState">Parameter to find ineffective/effective items; or to find all items..</param>
        /// <param name="effectInterGroup">if set to <c>true</c> [effect inter group].</param>
        /// <returns>A tuple containing involved Adjustments and AdjustmentItems.</returns>
        Task<System.Tuple<List<Adjustment>, List<AdjustmentItem>>> GetInvolvedAdjustmentsInConsolidationAsync(int periodId, List<int> companyIdList, bool? ineffectiveState, bool effectInterGroup);

        /// <summary>
        /// Finds adjustment relevant adjustmentItems at singular view (company report) in a given period and mapping tree.
        /// </summary>
        /// <param name="periodId">Id of the period that the items will be found in.</param>
        /// <param name="treeId">Id of the mapping tree that the items will be affect.</param>
        /// <param name="balanceSheets">List of balance sheets.</param>
        /// <param name="ineffectiveState">Parameter to find ineffective/effective items; or to find all items..</param>
        /// <returns>A tuple containing involved Adjustments and AdjustmentItems.</returns>
        Task<System.Tuple<List<Adjustment>, List<AdjustmentItem>>> GetInvolvedAdjustmentsInConsolidationAsync(int periodId, int treeId, List<int> balanceSheets, bool? ineffectiveState);

        /// <summary>
        /// Sets all adjustments in a given period and effect inter group ineffective.
        /// </summary>
        /// <param name="groupPeriodId">Id of the group period that the items will be set ineffective.</param>
        Task IneffectiveAllAdjustmentsAsync(int groupPeriodId);

        /// <summary>
        /// Sets all adjustments in a given period and mapping tree ineffective.
        /// </summary>
        /// <param name="companyPeriodId">Id of the period that the items will be set ineffective.</param>
        /// <param name="treeId">Id of the mapping tree that the items will be set ineffective.</param>
        Task IneffectiveAllAdjustmentsAsync(int companyPeriodId, int treeId);

        /// <summary>
        /// Sets adjustments and their items' ineffectiveState.
        /// </summary>
        /// <param name="adjustments">List of adjustments.</param>
        /// <param name="adjustmentItems">List of adjustment items.</param>
        /// <param name="ineffectiveState">The ineffective state.</param>
        Task SetIneffectiveStateAsync(List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, bool ineffectiveState);

        /// <summary>
        /// Recalculates formulas of adjustments at consolidated view.
        /// </summary>
        /// <param name="periodId">Id of the period that the items will be effected.</param>
        /// <param name="groupId">Group of the company group that the items will be effected.</param>
        /// <param name="userId">Logged in user that triggers the effect.</param>
        /// <param name="adjustments">List of adjustments.</param>
        /// <param name="adjustmentItems">List of adjustment items which will be recalculated.</param>
        /// <param name="justEffective">Parameter to recalculate just the adjustment items that become effective.</param>
        /// <returns>Adjustment items' ids, periodIds and tree types that are affected during recalculation.</returns>
        Task<List<SpGroupNodeUpdate>> RecalculateAdjustmentsInGroupAsync(int periodId, int groupId, string userId, List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, bool justEffective);

        /// <summary>
        /// Recalculates formulas of adjustments at singular view (company report).
        /// </summary>
        /// <param name="periodId">Id of the period that the items will be effected.</param>
        /// <param name="treeId">Id of the mapping tree that the items will be effected.</param>
        /// <param name="companyId">Id of the company that the items will be effected.</param>
        /// <param name="userId">Logged in user that triggers the effect.</param>
        /// <param name="adjustments">List of adjustments.</param>
        /// <param name="adjustmentItems">List of adjustment items which will be recalculated.</param>
        /// <param name="justEffective">Parameter to recalculate just the adjustment items that become effective.</param>
        /// <returns>AdjustmentItem ids that are affected during recalculation.</returns>
        Task<List<SpCompanyNodeUpdate>> RecalculateAdjustmentsInCompanyAsync(int periodId, int treeId, int companyId, string userId, List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, bool justEffective);

        /// <summary>
        /// Gets error message if it is not possible to delete a tag.
        /// </summary>
        /// <param name="tagId">Id of the tag that may be linked to an adjustment.</param>
        /// <param name="companyId">Id of the related company.</param>
        /// <returns>Error message if a tag may attached to any ajustment.</returns>
        ErrorMessage IsTagAttachedToAnyAdjustment(int tagId, int companyId);

        /// <summary>
        /// Updates the adjustment.
        /// </summary>
        /// <param name="model">Model to update the adjustment.</param>
        /// <param name="currentAdjustment">Original state of updating item.</param>
        /// <returns>Returns updated model of the adjustment and error messages if the update is not made.</returns>
        AdjustmentViewModel Update(AdjustmentViewModel model, Adjustment currentAdjustment);

        /// <summary>
        /// Checks whether an adjustment with the same property already exists in the given period.
        /// </summary>
        /// <param name="model">Model that holds the new value.</param>
        /// <param name="periodId">The period id of the model.</param>
        bool CheckAdjustmentUniqueness(PropertyUniquenessCheckModel model, int periodId);

        /// <summary>
        /// Gets error message if it is not possible to change the stateType of adjustments.
        /// </summary>
        /// <param name="adjustments">Adjustments to check.</param>
        /// <param name="stateType">State of the action to perform the sp.</param>
        /// <returns>Error message if an error is found.</returns>
        ErrorMessage IsChangeAdjustmentStateTypePossible(List<Adjustment> adjustments, StateType stateType);

        /// <summary>
        /// Changes the StateType of list of adjustments.
        /// </summary>
        /// <param name="adjustments">List of adjustments to change StateType.</param>
        /// <param name="newState">The new state of the adjustments.</param>
        void ChangeAdjustmentsStateType(List<Adjustment> adjustments, StateType newState);

        /// <summary>
        /// Gets error message if it is not possible to change the ConfirmationState of adjustments.
        /// </summary>
        /// <param name="adjustments">The list of adjustments.</param>
        /// <param name="confirmationState">The new state of the adjustments.</param>
        /// <returns>Error message if not possible.</returns>
        ErrorMessage IsChangeAdjustmentConfirmationPossible(List<Adjustment> adjustments, ConfirmationState confirmationState);

        /// <summary>
        /// Changes the ConfirmationState of list of adjustments into "Temporary", if they were "Confirmed".
        /// </summary>
        /// <param name="adjustments">List of adjustments to change ConfirmationState.</param>
        /// <returns>List of adjustment ids that are changed.</returns>
        List<int> ChangeAdjustmentConfirmationToTemporary(List<Adjustment> adjustments);

        /// <summary>
        /// Check that temporary and confirmed amount values are different and there is a variance among adjustment items.
        /// </summary>
        /// <param name="periodId">The id of the period that all items will be checked.</param>
        /// <returns>Returns a list of error messages.</returns>
        List<string> FindAdjustmentsWithVariance(int periodId);

        /// <summary>
        /// Changes the ConfirmationState of list of adjustments into "Confirmed", if they were "Temporary", and rearranges the adjustment items.
        /// </summary>
        /// <param name="adjustments">List of adjustments to change ConfirmationState.</param>
        /// <param name="adjustmentItems">List of the adjustment items related to the adjustments above.</param>
        /// <param name="userId">Id of the user who triggered the change.</param>
        /// <returns>Affected adjustment ids grouped by company and period.</returns>
        AdjustmentConfirmationResult ChangeAdjustmentConfirmationToConfirmed(List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, string userId);

        /// <summary>
        /// Copy selected adjustments with new priorities.
        /// </summary>
        /// <param name="adjustments">The selected adjustments.</param>
        /// <param name="adjustmentItems">The selected adjustment ids.</param>
        /// <param name="periodId">The period id.</param>
        /// <returns>Copied adjustments.</returns>
        List<AdjustmentViewModel> CopyAdjustmentsInPeriod(List<Adjustment> adjustments, List<AdjustmentItem> adjustmentItems, int periodId);

        /// <summary>
        /// Allows service layer to reset ownerships using, "selectedAdjustmentIds" within same session.
        /// </summary>
        void ResetOwnershipsInFormulas();

        /// <summary>
        /// Reformat all node formulas using the code-title tuples that are saved in a ServiceLayer instance.
        /// </summary>
        void ReformatFormulas();
    }
}
