/*
 * Reads and updates dynamic documents stored in a MongoDB collection that getCollection selects by
 * referencePeriodId, while the queries written out here also filter on the document's PeriodId.
 * Uniqueness checks, the folder list, fetching by id and bulk state changes each run one query
 * against that collection. TableHasDocument asks several finder helpers in a fixed order whether
 * any document still points at a table, and turns the first hit into an ErrorMessage.
 * RemapCopiedTableIds works in memory only: it rewrites the table references in a copied
 * document's typed properties using old-to-new id pairs.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.ActionLogger;
using Domino.Cache;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Transactions;
using Domino.CommonResource.Constants;
using Domino.Utility;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using ExcelDataReader;
using DocumentFormat.OpenXml.Drawing;
using MongoDB.Driver.Linq;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        #region GetByIdList
        /// <summary>
        /// گرفتن اسناد پویا بر اساس لیست شناسه‌ها
        /// </summary>
        public List<DynamicDocument> GetByIdList(List<string> idList, int periodId, int referencePeriodId)
        {
            // Every id is parsed before the query runs, so one malformed id throws from
            // ObjectId.Parse and nothing is returned.
            var objectIdList = idList.Select(ObjectId.Parse).ToList();
            // Ids that are missing from the collection, or whose document belongs to a different
            // period, are simply absent from the result. The query sets no ordering, so the order
            // of the results need not match idList.
            return getCollection(referencePeriodId).AsQueryable().Where(x => objectIdList.Contains(x.Id) && x.PeriodId == periodId).ToList();
        }

        #endregion

        #region Private methods




        /// <summary>
        /// Does nothing for document types that have no case below. Each handled case casts
        /// DocumentProperties to the class for that type, so a mismatched properties object throws
        /// InvalidCastException.
        /// </summary>
        private void RemapCopiedTableIds(DynamicDocument document, List<CopyRecordsConnection<string>> copyRecordsConnections)
        {
            switch (document.DynamicDocumentType)
            {
                case DynaimcTableEnums.DynamicDocumentType.ComputationalDocument:
                    var computationalDocumentProperties = (ComputationalDocumentProperties)document.DocumentProperties;
                    // The first pair whose OldRecordId matches supplies the new id, and a
                    // reference with no pair becomes an empty string. For example, with the pair
                    // ("a1" → "b1"), a TableId of "a1" becomes "b1", while a SourceTableId of "zz"
                    // becomes "".
                    computationalDocumentProperties.TableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == computationalDocumentProperties.TableId)?.NewRecordId
                                                                 ?? string.Empty;
                    computationalDocumentProperties.SourceTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == computationalDocumentProperties.SourceTableId)?.NewRecordId
                                                                    ?? string.Empty;
                    document.DocumentProperties = computationalDocumentProperties;
                    break;
                case DynaimcTableEnums.DynamicDocumentType.ApportionmentDocument:
                case DynaimcTableEnums.DynamicDocumentType.ChangeApportionmentWeightDocument:
                    // Both apportionment types share ApportionmentDocumentProperties, so all three
                    // of its table references are remapped the same way.
                    var apportionmentDocumentProperties = (ApportionmentDocumentProperties)document.DocumentProperties;
                    apportionmentDocumentProperties.SourceTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == apportionmentDocumentProperties.SourceTableId)?.NewRecordId
                                                                 ?? string.Empty;
                    apportionmentDocumentProperties.DestinationTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == apportionmentDocumentProperties.DestinationTableId)?.NewRecordId
                                                                         ?? string.Empty;
                    apportionmentDocumentProperties.ExpenseCenterTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == apportionmentDocumentProperties.ExpenseCenterTableId)?.NewRecordId
                                                                           ?? string.Empty;
                    document.DocumentProperties = apportionmentDocumentProperties;
                    break;
                case DynaimcTableEnums.DynamicDocumentType.AggregationDocument:
                    var aggregationDocumentProprties = (AggregationDocumentProprties)document.DocumentProperties;
                    aggregationDocumentProprties.SourceTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == aggregationDocumentProprties.SourceTableId)?.NewRecordId
                                                                    ?? string.Empty;
                    aggregationDocumentProprties.DestinationTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == aggregationDocumentProprties.DestinationTableId)?.NewRecordId
                                                                         ?? string.Empty;
                    aggregationDocumentProprties.CalculationTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == aggregationDocumentProprties.CalculationTableId)?.NewRecordId
                                                                           ?? string.Empty;
                    document.DocumentProperties = aggregationDocumentProprties;
                    break;
                case DynaimcTableEnums.DynamicDocumentType.ColumnDocument:
                    var columnDocumentProperties = (ColumnDocumentProperties)document.DocumentProperties;
                    columnDocumentProperties.SourceTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == columnDocumentProperties.SourceTableId)?.NewRecordId
                                                                    ?? string.Empty;
                    document.DocumentProperties = columnDocumentProperties;
                    break;
                case DynaimcTableEnums.DynamicDocumentType.DeleteCostDocument:
                    var deleteCostDocumentProperties = (DeleteCostDocumentProperties)document.DocumentProperties;
                    deleteCostDocumentProperties.SourceTableId = copyRecordsConnections.FirstOrDefault(x => x.OldRecordId == deleteCostDocumentProperties.SourceTableId)?.NewRecordId
                                                                 ?? string.Empty;
                    document.DocumentProperties = deleteCostDocumentProperties;
                    break;
            }
        }

        #endregion

        #region Definition

        /// <summary>
        /// بررسی یکتایی اطلاعات
        /// </summary>
        public bool CheckDynamicDocumentUniqueness(PropertyUniquenessCheckModel model, int periodId, int referencePeriodId)
        {
            // The match is case-sensitive, so only the exact names "title" and "code" are handled.
            // Any other property name returns false.
            switch (model.PropertyName)
            {
                // چک نام یکتاست
                case "title":
                    return IsPropertyValueUnique(periodId, referencePeriodId, model.GetStringId(), model.GetStringValue());
                case "code":
                    // The result of IsRepetitiveCode is passed back unchanged.
                    return IsRepetitiveCode(periodId, referencePeriodId, model.GetStringId(), model.GetIntValue());
                default:
                    return false;
            }
        }

        /// <summary>
        /// بررسی یکتایی عنوان
        /// </summary>
        private bool IsPropertyValueUnique(int periodId, int referencePeriodId, string id, string title)
        {
            // When the id is non-empty and is not the fixed placeholder string, the caller is
            // editing an existing document, so that document is left out of the comparison.
            // Otherwise the new title must not match any document in the period.
            if (!string.IsNullOrEmpty(id) && id != "UNREADABLE_ID")
            {
                var objectId = ObjectId.Parse(id);
                // Returns true when no other document in the period has exactly this title. For
                // example, if document A titled "X" is being edited and no other document uses
                // "X", Any finds nothing and the method returns true.
                return !getCollection(referencePeriodId).AsQueryable().Any(x => x.PeriodId == periodId &&
                                                                                        x.Title == title &&
                                                                                        x.Id != objectId);
            }

            return !getCollection(referencePeriodId).AsQueryable().Any(x => x.PeriodId == periodId &&
                                                                                    x.Title == title);
        }

        /// <summary>
        /// گرفتن لیست پوشه‌های اسناد پویا
        /// </summary>
        public List<string> FindFolders(int periodId, int referencePeriodId)
        {
            // Documents with a null or empty Folder are skipped, and Distinct leaves each folder
            // name only once. The list has no defined order.
            return getCollection(referencePeriodId).AsQueryable().Where(x => x.PeriodId == periodId &&
                                                                                            !string.IsNullOrEmpty(x.Folder))
                    .Select(x => x.Folder).Distinct().ToList();
        }

        /// <summary>
        /// بررسی وجود سند وابسته به جدول
        /// </summary>
        public ErrorMessage TableHasDocument(string tableId, int periodId, int referencePeriodId)
        {
            // The hasDocument flag makes the checks below stop at the first kind of document
            // found. The order sets which error code is reported when a table is used by documents
            // of several kinds.
            var hasDocument = false;
            var errorMessage = new ErrorMessage();

            // The computational-document lookup runs first, so its error code wins over every
            // other kind.
            var document = GetComputionalDocumentBySourceTableId(tableId, periodId, referencePeriodId);

            if (document != null)
            {
                errorMessage.Code = ErrorCodes.TableCantBeDeletedDueToComputationalDocument;
                hasDocument = true;
            }

            if (!hasDocument)
            {
                document = FindApportionedDocument(tableId, periodId, referencePeriodId);
                if (document != null)
                {
                    errorMessage.Code = ErrorCodes.TableCantBeDeletedDueToApportionmentDocument;
                    hasDocument = true;
                }
            }

            if (!hasDocument)
            {
                document = FindAggregationDocument(tableId, periodId, referencePeriodId);
                if (document != null)
                {
                    errorMessage.Code = ErrorCodes.TableCantBeDeletedDueToAggregationDocument;
                    hasDocument = true;
                }
            }

            if (!hasDocument)
            {
                // A hit here is reported with the column-document error code.
                document = FindFifthTypeDocument(tableId, periodId, referencePeriodId);
                if (document != null)
                {
                    errorMessage.Code = ErrorCodes.TableCantBeDeletedDueToColumnDocument;
                    hasDocument = true;
                }
            }

            if (!hasDocument)
            {
                document = GetDeleteCostDocumentBySourceTableId(tableId, periodId, referencePeriodId);
                if (document != null)
                {
                    errorMessage.Code = ErrorCodes.TableCantBeDeletedDueToDeleteCostDocument;
                    hasDocument = true;
                }
            }
            // A null result means no document found by these lookups refers to the table, so the
            // caller may delete it.
            if (!hasDocument) return null;

            // The period title is looked up from the found document's own PeriodId. It is null
            // when periodSet has no matching row, and it is then added to the message as null.
            var period = periodSet.FirstOrDefault(x => x.Id == document.PeriodId)?.Title;

            // The document title and period title are added as key/value pairs alongside the error
            // code, for use when the message is shown.
            errorMessage.KeyValues.Add(new KeyValuePair()
            {
                Key = KeysTitle.DocumentTitle,
                Value = document.Title
            });
            errorMessage.KeyValues.Add(new KeyValuePair()
            {
                Key = KeysTitle.PeriodTitle,
                Value = period
            });
            return errorMessage;
        }
        #endregion

        #region Add

        /// <summary>
        /// تغییر حالت سند پویا
        /// </summary>
        public void UpdateDocumentStateType(BaseChangeStateTypeModel<string> model, int periodId, int referencePeriodId)
        {
            // All ids are parsed before the update is sent, so one malformed id throws and no
            // document is changed.
            var dynamicDocumentIdList = model.IdList.Select(ObjectId.Parse).ToList();
            var update = Builders<DynamicDocument>.Update.Set(x => x.StateType, model.StateType);
            // Documents already in the target state are excluded by comparing the states as
            // integers, so UpdateMany only rewrites documents whose state actually changes. Ids
            // from another period are not touched.
            getCollection(referencePeriodId).UpdateMany(x => dynamicDocumentIdList.Contains(x.Id) &&
                                                                                        (int)x.StateType != (int)model.StateType &&
                                                                                       x.PeriodId == periodId, update);
        }
        #endregion
    }
}
