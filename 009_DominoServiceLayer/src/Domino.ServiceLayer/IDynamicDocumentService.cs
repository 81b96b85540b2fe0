/*
 * Declares the operations on dynamic documents, each addressed by a string id together with a
 * period id and a reference period id. Beyond create, update and delete, it covers priority order,
 * name uniqueness, formula reformatting, paged filtering, copying within and across periods,
 * checks of whether a table holds a document or is used in one, state-type changes, calculation
 * state and deletion of a whole period's documents. The validation methods return lists of
 * ErrorMessage, so several problems can come back at once.
 */
using Domino.CommonResource.Enums;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IDynamicDocumentService
    {
        #region GET
        DynamicDocument GetDocument(string id, int periodId, int referencePeriodId);
        string GetDocumentName(string id, int periodId, int referencePeriodId);
        #endregion

        #region Create
        List<ErrorMessage> ValidateBeforeCreate(DynamicDocumentAddModel model);
        DynamicDocumentViewModel CreateDocument(DynamicDocumentAddModel model);
        #endregion

        #region Update
        /// <summary>
        /// Takes both the incoming view model and the stored DynamicDocument, so checks can compare
        /// new values with existing ones.
        /// </summary>
        List<ErrorMessage> ValidateBeforeUpdate(DynamicDocumentViewModel model, DynamicDocument document);
        #endregion

        #region Delete
        void Delete(string id, int periodId, int referencePeriodId);
        #endregion

        #region Priority
        int GetLastPriority(int periodId, int referencePeriodId);
        /// <summary>
        /// Parameter order differs between the priority methods. These two take referencePeriodId
        /// before periodId, while GetLastPriority, IsLowerPriorityExist and
        /// RearrangePrioritiesAfterDelete take periodId first, so swapped ints still compile.
        /// </summary>
        List<DynamicDocumentViewModel> RearrangePrioritiesBeforeCreate(int referencePeriodId, int periodId, int priority);
        List<DynamicDocumentViewModel> RearrangePrioritiesBeforeUpdate(int referencePeriodId, int periodId, int oldPriority, int newPriority);
        bool IsLowerPriorityExist(int periodId, int referencePeriodId, int targetPriority);
        List<DynamicDocumentViewModel> RearrangePrioritiesAfterDelete(int periodId, int referencePeriodId, int targetPriority);
        void FillResponseModel(ResponseWithPriorityModel<DynamicDocumentViewModel> response, int referencePeriodId, int periodId);
        #endregion

        #region Uniqueness
        bool CheckDynamicDocumentUniqueness(PropertyUniquenessCheckModel model, int periodId, int referencePeriodId);
        #endregion

        #region Format
        void ReformatDocumentFormulas();
        #endregion

        #region FilterBy
        DynamicDocumentPageModel DocumentFilterBy(DynamicDocumentFilterModel model);
        #endregion

        #region Update
        DynamicDocumentViewModel UpdateDocument(DynamicDocumentViewModel model, DynamicDocument document);
        #endregion

        #region Inspection
        DynaimcTableEnums.DynamicDocumentType FindDocumentType(string id, int periodId, int referencePeriodId);
        List<DynamicDocument> GetByIdList(List<string> idList, int periodId, int referencePeriodId);
        #endregion

        #region Copy
        ResponseWithPriorityModel<DynamicDocumentViewModel> CopyDocuments(List<DynamicDocument> documents, string userId,
            int periodId, int referencePeriodId);
        /// <summary>
        /// Takes separate source and destination ids for both the period and the reference period,
        /// plus the document types to copy. It also takes folder mappings as int-keyed and
        /// table-record mappings as string-keyed CopyRecordsConnection lists.
        /// </summary>
        void CopyPeriodDocuments(int sourcePeriodId, int destinatioinPeriodId, int sourceReferencePeriodId, int destinationReferencePeriodId, string userId,
            List<DynaimcTableEnums.DynamicDocumentType> types, List<CopyRecordsConnection<int>> folders, List<CopyRecordsConnection<string>> tableRecordConnections);
        #endregion

        #region Table Content
        ErrorMessage TableHasDocument(string tableId, int periodId, int referencePeriodId);
        ErrorMessage TableUsedInDocument(string tableId, int periodId, int referencePeriodId);
        #endregion

        #region State Type
        void UpdateDocumentStateType(BaseChangeStateTypeModel<string> model, int periodId, int referencePeriodId);
        #endregion

        #region Calculate
        /// <summary>
        /// Returns its documents inside a ResponseModel, while ResetDocumentsCalculationState
        /// returns a plain list.
        /// </summary>
        ResponseModel<DynamicDocumentViewModel> FindDocumentsToCalculate(List<string> idList, int periodId, int referencePeriodId);
        List<DynamicDocumentViewModel> ResetDocumentsCalculationState(List<string> idList, int periodId, int referencePeriodId);
        #endregion

        #region User Interface
        List<string> FindFolders(int periodId, int referencePeriodId);
        List<PeriodSelectItem> PeriodsForAggregationDocument(int companyId);
        SelectItem NumberOfDocumentsInPeriod(int periodId, int referencePeriodId);
        #endregion

        #region Delete Period Content
        void DeleteDocumentsInPeriod(int periodId, int referencePeriodId);
        #endregion
    }
}
