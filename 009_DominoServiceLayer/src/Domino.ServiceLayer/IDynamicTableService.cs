/*
 * Declares the operations on dynamic tables: their schemes, addressed by string id or int code
 * within a period and a reference period, and the rows of data stored in them. Create and update
 * each have one method that completes the model and another that validates it. Scheme handling
 * also covers priority, archiving, copying and deletion, and data handling covers filtering,
 * filling, removal, module imports, received data, state changes and Excel export. Further members
 * inspect schemes and account records, calculate documents, build report data and count tables
 * before a period's content is deleted.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using System;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IDynamicTableService
    {
        #region GET
        /// <summary>
        /// Unlike most members here, GetTable takes referencePeriodId first and the table id last.
        /// </summary>
        Table GetTable(int referencePeriodId, int periodId, string id);
        #endregion

        #region Create
        void CompleteModelBeforeCreate(TableAddModel model);
        List<ErrorMessage> ValidateBeforeCreate(TableAddModel model);
        #endregion

        #region Update
        /// <summary>
        /// Takes both the incoming TableViewModel and the stored Table, as do the validation and
        /// update methods after it.
        /// </summary>
        void CompleteBeforeUpdate(TableViewModel model, Table oldTable);
        List<ErrorMessage> ValidateBeforeUpdate(TableViewModel model, Table oldTable);
        TableViewModel Update(TableViewModel model, Table oldTable);
        #endregion

        #region Delete
        ErrorMessage ValidateBeforeDelete(string id, int periodId, int referencePeriodId);
        /// <summary>
        /// Besides the string id, an optional int code can be passed, and it defaults to null.
        /// </summary>
        void Delete(string id, int periodId, int referencePeriodId, int? code = null);
        #endregion

        #region Priority
        int GetLastPriority(int periodId, int referencePeriodId);
        List<TableViewModel> RearrangePrioritiesBeforeCreate(int referencePeriodId, int periodId, int priority);
        List<TableViewModel> RearrangePrioritiesBeforeUpdate(int referencePeriodId, int periodId, int oldPriority, int newPriority);
        bool IsLowerPriorityExist(int periodId, int referencePeriodId, int targetPriority);
        List<TableViewModel> RearrangePrioritiesAfterDelete(int periodId, int referencePeriodId, int targetPriority);
        void FillResponseModel(ResponseWithPriorityModel<TableViewModel> response, int referencePeriodId, int periodId);
        #endregion

        #region Uniqueness
        /// <summary>
        /// Takes the table id as well as the value to check, within one period and reference
        /// period.
        /// </summary>
        bool IsTableNameUnique(int periodId, int referencePeriodId, string id, string value);
        #endregion

        #region Shipping Table
        void CreateShippingTablePatterns(int periodId, int referencePeriodId, int companyId, string userId);
        #endregion

        #region Format
        void CheckEnumTypeFormats(int referencePeriodId, int periodId);
        #endregion

        #region Schemes
        ErrorMessage TableHasReport(string tableId, int companyId);
        #endregion

        #region FilterBy
        TablePageModel TablesFilterBy(TableFilterModel model);
        #endregion

        #region Create
        TableViewModel CreateTable(TableAddModel model);
        /// <summary>
        /// Returns a ResponseWithPriorityModel, as do the priority, archive, remove and copy
        /// methods below, while CreateTable returns a bare TableViewModel.
        /// </summary>
        ResponseWithPriorityModel<TableViewModel> AddDynamicScheme(DynamicTableAddModel model);
        #endregion

        #region Priority
        ResponseWithPriorityModel<TableViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model);
        #endregion

        #region Archive
        ResponseWithPriorityModel<TableViewModel> UpdateArchivedTables(DynamicTableArchiveModel model);
        #endregion

        #region Remove
        ResponseWithPriorityModel<TableViewModel> RemoveTable(string id, int periodId, int referencePeriodId);
        #endregion

        #region Copy
        ResponseWithPriorityModel<TableViewModel> CopyTable(DynamicTableCopyModel model);
        /// <summary>
        /// Takes int-keyed folder mappings, of the type IFolderService.CopyFolders returns. It
        /// returns string-keyed mappings, of the type IDynamicDocumentService.CopyPeriodDocuments
        /// takes as tableRecordConnections.
        /// </summary>
        List<CopyRecordsConnection<string>> CopyPeriodTables(int sourcePeriodId, int destinationPeriodId,
            int sourceReferencePeriodId, int destinationReferencePeriodId, string userId, List<CopyRecordsConnection<int>> folders);
        #endregion

        #region Full CRUD
        DynamicTablePageModel DynamicDataFilterBy(DynamicTableFilterModel model);
        CommonResponse RemoveDynamicData(string tableId, int periodId, int referencePeriodId);
        CommonResponse FillDynamicData(DynamicTableAddModel model);
        CommonResponse InsertModuleDataInTable(DynamicTableInsertDataModel model);
        Tuple<int?, string> ReceiveData(DataReceiverModel model);
        ErrorMessage CheckRepeatedCodeInExpenseTable(TableViewModel scheme, int periodId);
        #endregion

        #region StateType
        CommonResponse ChangeDataStateType(DynamicTableChangeStateModel model);
        #endregion

        #region Export Excel
        /// <summary>
        /// Two overloads: one takes a search model and the other an Excel model, and each returns a
        /// ReturnModel of string.
        /// </summary>
        ReturnModel<string> GetDynamicTableExcel(DynamicTableSearchModel model);
        ReturnModel<string> GetDynamicTableExcel(DynamicTableExcelModel model);
        #endregion

        #region User Interface
        List<SelectItem> GetTableCodeList(int periodId, int referencePeriodId);
        List<DynamicTableInfoSelectItem> GetTablesSelectList(int periodId, int referencePeriodId);
        List<CommonSelectItem<string>> TableSelectList(int periodId, int referencePeriodId);
        List<FieldSelectItem> GetTableFields(string id, int periodId, int referencePeriodId);
        #endregion

        #region Inspection
        TableViewModel FindScheme(string id, int periodId, int referencePeriodId);
        /// <summary>
        /// This overload finds a scheme by its int code instead of its string id.
        /// </summary>
        TableViewModel FindScheme(int code, int periodId, int referencePeriodId);
        List<TableViewModel> FindSchemes(List<string> idList, int periodId, int referencePeriodId);
        List<BsonDocument> GetAccountCustomRecords(List<string> codes, int periodId, int referencePeriodId);
        List<CommonSelectItem<string>> AccountCodesFinding(string searchKey, int periodId, int referencePeriodId);
        ErrorMessage IsCodeExistedInRepository(List<string> codes, int periodId, int referencePeriodId);
        #endregion

        #region Calculate
        /// <summary>
        /// Takes the company type and the user id along with the document ids, and returns a list
        /// of ints, as CalculateDocuments does too.
        /// </summary>
        List<int> RemoveDocumentCalculationResult(List<string> idList, int periodId, int referencePeriodId,
            CompanyType companyType, string userId);
        List<int> CalculateDocuments(DocumentCalculateModel model, ProcessingUpdateModel processingUpdateModel);
        #endregion

        #region Used In Report
        ErrorMessage HasReportableDataCount(string tableId, int periodId, int referencePeriodId);
        #endregion

        #region Report Part
        TableReportData GetTotalCostReportData(TotalCostTemplateRequirement requirement);
        #endregion

        #region Delete Period Content
        SelectItem NumberOfTablesInPeriod(int periodId, int referencePeriodId);
        SelectItem NumberOfTablesWithDataInPeriod(int periodId, int referencePeriodId);
        /// <summary>
        /// Removing data from tables and removing the table schemes are separate calls, while the
        /// count methods above return SelectItem values.
        /// </summary>
        void DeletePeriodDataFromTables(int periodId, int referencePeriodId);
        void DeletePeriodTableSchemes(int periodId, int referencePeriodId);
        #endregion
    }
}
