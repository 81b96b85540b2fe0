/*
 * Reads and writes dynamic documents kept in a per-reference-period MongoDB collection, with every
 * query narrowed to one period by its PeriodId. Lookups, the create-time code check, listing,
 * copying and calculation-state changes all start from the two getCollection overloads. Listing
 * filters, sorts and pages in memory, and fills folder data using one folder list fetched per
 * call. Copying rewrites each passed document in place (new id, code, priority and reset
 * calculation fields) and inserts it one at a time. Priorities for copies continue from
 * GetLastPriority of the target period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        #region Collection

        /// <summary>
        /// مجموعه اسناد پویای دوره مرجع (همان مجموعه ای که سرویس جدول های پویا می خواند)
        /// </summary>
        private IMongoCollection<DynamicDocument> getCollection(int referencePeriodId)
        {
            // The collection is chosen by the fixed name and the reference period only; the period
            // is applied as a filter in the overload below, so callers must pass both.
            return noSqlContext.Set<DynamicDocument>("Document", referencePeriodId);
        }

        /// <summary>
        /// Returns a deferred query, so Where clauses added by callers become part of the server
        /// query until ToList runs it.
        /// </summary>
        private IQueryable<DynamicDocument> getCollection(int referencePeriodId, int periodId)
        {
            return getCollection(referencePeriodId).AsQueryable().Where(d => d.PeriodId == periodId);
        }

        /// <summary>
        /// کد سند در دوره به سند دیگری داده نشده است (سند id خود سند در حال ویرایش است)
        /// </summary>
        private bool IsRepetitiveCode(int periodId, int referencePeriodId, string id, int code)
        {
            // Every document of the period holding this code is loaded, and the id test then runs
            // in memory.
            var documents = getCollection(referencePeriodId, periodId).Where(d => d.Code == code).ToList();

            // True when no document other than id holds the code. Example: code 7 held only by
            // document A gives true for A's own id and false for an empty id, so on create any
            // existing holder makes it false.
            return !documents.Any(d => d.Id.ToString() != id);
        }

        #endregion

        #region GET

        public DynamicDocument GetDocument(string id, int periodId, int referencePeriodId)
        {
            // ObjectId.Parse throws on a string that is not a valid ObjectId, so callers must pass
            // a well-formed id.
            var objectId = ObjectId.Parse(id);
            // The PeriodId test keeps a document of another period in the same collection from
            // being returned; a miss yields null.
            return getCollection(referencePeriodId).AsQueryable().FirstOrDefault(d => d.Id == objectId && d.PeriodId == periodId);
        }

        public string GetDocumentName(string id, int periodId, int referencePeriodId)
        {
            // Null when the document is not found in this period.
            return GetDocument(id, periodId, referencePeriodId)?.Title;
        }

        #endregion

        #region Create

        public List<ErrorMessage> ValidateBeforeCreate(DynamicDocumentAddModel model)
        {
            var errorMessages = ValidateDocument(model);
            // Validation errors end the method before the code check, and a code of 0 is never
            // checked for repetition.
            if (errorMessages.Any() || model.Code == 0)
                return errorMessages;

            // An empty id exempts no document, so any document in the period already using this
            // code adds RepeatedCodeFound.
            if (!IsRepetitiveCode(model.PeriodId, model.ReferencePeriodId, string.Empty, model.Code))
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RepeatedCodeFound,
                });
            }

            return errorMessages;
        }

        #endregion

        #region FilterBy

        public DynamicDocumentPageModel DocumentFilterBy(DynamicDocumentFilterModel model)
        {
            // All documents of the period are loaded; the search key is applied in memory.
            var documents = getCollection(model.ReferencePeriodId, model.PeriodId).ToList();
            // A document matches when its title contains the key (case-sensitive) or its code's
            // text equals the key exactly. Example: key "12" matches title "Cost 12" or code 12,
            // but not code 120 unless the title holds it.
            if (!string.IsNullOrEmpty(model.SearchKey))
                documents = documents.Where(d => (d.Title ?? string.Empty).Contains(model.SearchKey) ||
                                                 d.Code.ToString() == model.SearchKey).ToList();

            // One folder list is fetched and reused for every view model filled below.
            var folders = folderService.GetSectionFolders(ControllerName.DynamicDocumentSection, model.PeriodId, 0);

            DynamicDocumentPageModel response;
            if (!string.IsNullOrEmpty(model.GroupProperty))
            {
                // The grouped page builds its own lists, so each group's list is filled
                // separately.
                response = GetGroupedDocumentPage(documents, model, folders);
                response.GroupList.ForEach(g => FillViewModels(g.List, model.PeriodId, model.ReferencePeriodId, folders));
            }
            else
            {
                var viewModels = _mapper.Map<List<DynamicDocumentViewModel>>(documents);
                // Total is the full filtered count, taken before paging, while List holds one
                // page. Sorting falls back to Priority when no sort property is given.
                response = new DynamicDocumentPageModel
                {
                    Total = viewModels.Count,
                    List = viewModels.OrderBy(string.IsNullOrEmpty(model.SortProperty) ? nameof(DynamicDocumentViewModel.Priority) : model.SortProperty,
                                              (int)model.SortDirection)
                                     .Paging(model.PageNumber, model.PageSize)
                                     .ToList()
                };
                // Only the view models on the returned page are filled.
                FillViewModels(response.List, model.PeriodId, model.ReferencePeriodId, folders);
            }

            // LastPriority covers the whole period, whatever the search key or page.
            response.LastPriority = GetLastPriority(model.PeriodId, model.ReferencePeriodId);

            return response;
        }

        #endregion

        #region Inspection

        public DynaimcTableEnums.DynamicDocumentType FindDocumentType(string id, int periodId, int referencePeriodId)
        {
            // A missing document yields default(DynamicDocumentType), whose numeric value is 0.
            return GetDocument(id, periodId, referencePeriodId)?.DynamicDocumentType ?? default(DynaimcTableEnums.DynamicDocumentType);
        }

        #endregion

        #region Copy

        public ResponseWithPriorityModel<DynamicDocumentViewModel> CopyDocuments(List<DynamicDocument> documents, string userId,
            int periodId, int referencePeriodId)
        {
            var response = new ResponseWithPriorityModel<DynamicDocumentViewModel>();
            var collection = getCollection(referencePeriodId);
            // Copies are numbered from the period's last priority onward.
            var priority = GetLastPriority(periodId, referencePeriodId);

            // Sorting by priority keeps the copies in their original relative order. Example: last
            // priority 10 and sources with priorities 5, 2, 1 give copies with 11, 12, 13 for 1,
            // 2, 5.
            foreach (var document in documents.OrderBy(d => d.Priority))
            {
                var title = document.Title + Titles.CopyPostfix;
                var counter = 1;
                // The first try is title plus postfix; each clash adds a counter starting at 2.
                // Example: if "Cost" plus the postfix is taken, "Cost" plus the postfix and " 2"
                // is tried, then " 3".
                while (!IsPropertyValueUnique(periodId, referencePeriodId, string.Empty, title))
                    title = $"{document.Title}{Titles.CopyPostfix} {++counter}";

                // The passed objects are changed in place, so after the call the caller's list
                // holds the copies, not the sources.
                document.Id = ObjectId.GenerateNewId();
                document.Title = title;
                document.Code = GenerateUniqueCode(periodId, referencePeriodId, document.DynamicDocumentType);
                document.Priority = ++priority;
                // Copies always start as drafts with no calculation result, whatever state the
                // source had.
                document.StateType = StateType.Draft;
                document.DocumentCalculationState = DocumentCalculationState.NoCalculation;
                document.LastCalculationDate = null;
                document.CreatedByUserId = userId;
                document.TimeCreated = DateTime.Now;

                // Each copy is inserted on its own; if an insert throws, copies already inserted
                // stay in the collection.
                collection.InsertOne(document);

                var viewModel = _mapper.Map<DynamicDocumentViewModel>(document);
                // Added marks each returned view model as newly created.
                viewModel.Added = true;
                response.Models.Add(viewModel);
            }

            FillResponseModel(response, referencePeriodId, periodId);

            return response;
        }

        public void CopyPeriodDocuments(int sourcePeriodId, int destinatioinPeriodId, int sourceReferencePeriodId, int destinationReferencePeriodId, string userId,
            List<DynaimcTableEnums.DynamicDocumentType> types, List<CopyRecordsConnection<int>> folders, List<CopyRecordsConnection<string>> tableRecordConnections)
        {
            // Only documents of the requested types are taken from the source period.
            var documents = getCollection(sourceReferencePeriodId, sourcePeriodId)
                .Where(d => types.Contains(d.DynamicDocumentType))
                .ToList();
            if (!documents.Any())
                return;

            var destinationCollection = getCollection(destinationReferencePeriodId);
            // Destination codes are loaded once and grown with each inserted code, so two copied
            // documents with the same code do not both keep it.
            var destinationCodes = getCollection(destinationReferencePeriodId, destinatioinPeriodId).Select(d => d.Code).ToList();
            var priority = GetLastPriority(destinatioinPeriodId, destinationReferencePeriodId);

            foreach (var document in documents.OrderBy(d => d.Priority))
            {
                // Table ids are remapped first; a null connection list counts as empty.
                RemapCopiedTableIds(document, tableRecordConnections ?? new List<CopyRecordsConnection<string>>());

                document.Id = ObjectId.GenerateNewId();
                document.PeriodId = destinatioinPeriodId;
                // The folder is mapped through the folder connections. Example: old folder 4 with
                // a 4→9 connection becomes 9; no connection, or a null list, gives folder 0.
                document.FolderId = folders?.FirstOrDefault(f => f.OldRecordId == document.FolderId)?.NewRecordId ?? 0;
                // Title and StateType are kept as in the source; only priority, period, folder,
                // calculation fields and creator change.
                document.Priority = ++priority;
                document.DocumentCalculationState = DocumentCalculationState.NoCalculation;
                document.LastCalculationDate = null;
                document.CreatedByUserId = userId;
                document.TimeCreated = DateTime.Now;
                // A code is regenerated only when the destination already uses it.
                if (destinationCodes.Contains(document.Code))
                    document.Code = GenerateUniqueCode(destinatioinPeriodId, destinationReferencePeriodId, document.DynamicDocumentType);

                destinationCodes.Add(document.Code);
                destinationCollection.InsertOne(document);
            }
        }

        #endregion

        #region Calculate

        /// <summary>
        /// اسناد برای محاسبه آماده می شوند؛ سند پیدا نشده یا غیر فعال خطا دارد
        /// </summary>
        public ResponseModel<DynamicDocumentViewModel> FindDocumentsToCalculate(List<string> idList, int periodId, int referencePeriodId)
        {
            var response = new ResponseModel<DynamicDocumentViewModel>();
            var documents = GetByIdList(idList, periodId, referencePeriodId);

            // Duplicate ids count once, so ids [a, a, b] with a and b found raise no error; any
            // shortfall adds one RecordNotFound, not one per missing id.
            if (documents.Count != idList.Distinct().Count())
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.RecordNotFound });

            // Each disabled document gets its own error carrying its title.
            foreach (var document in documents.Where(d => d.StateType == StateType.Disabled))
            {
                var error = new ErrorMessage { Code = ErrorCodes.CancelCalculationFatalError };
                error.KeyValues.Add(new KeyValuePair { Key = KeysTitle.DocumentTitle, Value = document.Title });
                response.Errors.Add(error);
            }

            // With any error no state is changed and no models are returned.
            if (response.Errors.Any())
                return response;

            // Only after every check passes are the documents marked ReadyForCalculation with
            // their last calculation date cleared.
            SetDocumentsCalculationState(documents, referencePeriodId, DocumentCalculationState.ReadyForCalculation, null);
            // Models are returned in priority order, whatever order the ids came in.
            response.Models = _mapper.Map<List<DynamicDocumentViewModel>>(documents.OrderBy(d => d.Priority).ToList());

            return response;
        }

        /// <summary>
        /// وضعیت محاسبه اسنادی که نتیجه آن ها پاک شد به محاسبه نشده برمی گردد
        /// </summary>
        public List<DynamicDocumentViewModel> ResetDocumentsCalculationState(List<string> idList, int periodId, int referencePeriodId)
        {
            var documents = GetByIdList(idList, periodId, referencePeriodId);

            // Documents not found are simply left out of the reset and the result.
            SetDocumentsCalculationState(documents, referencePeriodId, DocumentCalculationState.NoCalculation, null);

            return _mapper.Map<List<DynamicDocumentViewModel>>(documents);
        }

        private void SetDocumentsCalculationState(List<DynamicDocument> documents, int referencePeriodId,
            DocumentCalculationState state, DateTime? lastCalculationDate)
        {
            if (!documents.Any())
                return;

            // One UpdateMany writes the state to every listed document; the same values are then
            // copied onto the in-memory objects so callers mapping them see what was stored.
            var idList = documents.Select(d => d.Id).ToList();
            getCollection(referencePeriodId).UpdateMany(Builders<DynamicDocument>.Filter.In(d => d.Id, idList),
                Builders<DynamicDocument>.Update
                    .Set(d => d.DocumentCalculationState, state)
                    .Set(d => d.LastCalculationDate, lastCalculationDate));

            documents.ForEach(d =>
            {
                d.DocumentCalculationState = state;
                d.LastCalculationDate = lastCalculationDate;
            });
        }

        #endregion

        #region User Interface

        /// <summary>
        /// دوره های شرکت برای انتخاب دوره محاسبات سند تجمیع
        /// </summary>
        public List<PeriodSelectItem> PeriodsForAggregationDocument(int companyId)
        {
            // Only unarchived periods of the company are kept, newest end time first; ToList runs
            // the query before the projection builds the select items in memory.
            return periodSet.Where(p => p.CreatedByCategoryId == companyId && !p.Archived)
                .OrderByDescending(p => p.TimeEnd)
                .ToList()
                .Select(p => new PeriodSelectItem
                {
                    Value = p.Id,
                    Text = p.Title,
                    Tooltip = p.Tooltip,
                    PeriodState = p.PeriodState,
                    PeriodType = p.PeriodType,
                    AuditState = p.AuditState,
                    Description = p.Description
                }).ToList();
        }

        #endregion

        #region Table Content

        private ApportionmentDocumentProperties BindApportionmentDocumentItem(IDocumentProperties properties)
        {
            // Each Bind helper returns the properties when they are of the expected type and
            // otherwise a new empty instance, never null.
            return properties as ApportionmentDocumentProperties ?? new ApportionmentDocumentProperties();
        }

        private AggregationDocumentProprties BindAggregationDocumentProperties(IDocumentProperties properties)
        {
            return properties as AggregationDocumentProprties ?? new AggregationDocumentProprties();
        }

        private ComputationalDocumentProperties BindComputationalDocumentProperties(IDocumentProperties properties)
        {
            return properties as ComputationalDocumentProperties ?? new ComputationalDocumentProperties();
        }

        /// <summary>
        /// عنوان سند تجمیع که جدول، جدول مبدا، محاسبات یا مقصد آن است
        /// </summary>
        private string GetAggregationDocumentTitleByTableId(string tableId, int periodId, int referencePeriodId)
        {
            // An aggregation document matches when the table is its source, calculation or
            // destination table.
            return FindDocumentTitleByTableId(DynaimcTableEnums.DynamicDocumentType.Aggregation, periodId, referencePeriodId,
                properties => properties is AggregationDocumentProprties aggregation &&
                              (aggregation.SourceTableId == tableId || aggregation.CalculationTableId == tableId || aggregation.DestinationTableId == tableId));
        }

        private string GetColumnDocumentTitleByTableId(string tableId, int periodId, int referencePeriodId)
        {
            return FindDocumentTitleByTableId(DynaimcTableEnums.DynamicDocumentType.Column, periodId, referencePeriodId,
                properties => (properties as ColumnDocumentProperties)?.SourceTableId == tableId);
        }

        private string GetDeleteCostDocumentTitleByTableId(string tableId, int periodId, int referencePeriodId)
        {
            return FindDocumentTitleByTableId(DynaimcTableEnums.DynamicDocumentType.DeleteCost, periodId, referencePeriodId,
                properties => (properties as DeleteCostDocumentProperties)?.SourceTableId == tableId);
        }

        private string FindDocumentTitleByTableId(DynaimcTableEnums.DynamicDocumentType type, int periodId, int referencePeriodId,
            Func<IDocumentProperties, bool> usesTable)
        {
            // The type filter runs on the server; the table test is a delegate, so it runs in
            // memory after ToList. With several matches, the first one in query order supplies the
            // title; with none the result is null.
            return getCollection(referencePeriodId, periodId)
                .Where(d => d.DynamicDocumentType == type)
                .ToList()
                .FirstOrDefault(d => usesTable(d.DocumentProperties))?.Title;
        }

        #endregion
    }

    internal static class DynamicDocumentViewModelExtensions
    {
        /// <summary>
        /// گروه اسناد یک گونه، شماره گونه را شناسه خود می گیرد
        /// </summary>
        public static void ChangeGroup(this Group<DynamicDocumentViewModel> group)
        {
            // A group with a null or empty list keeps its existing Id.
            var document = group.List?.FirstOrDefault();
            if (document != null)
                group.Id = (int)document.DynamicDocumentType;
        }

        /// <summary>
        /// گره های درخت که سند (تسهیم یا ستونی) به آن ها مقدار می دهد
        /// </summary>
        public static List<int> NodeIds(this DynamicDocumentViewModel document)
        {
            switch (document.DynamicDocumentType)
            {
                case DynaimcTableEnums.DynamicDocumentType.Apportionment:
                case DynaimcTableEnums.DynamicDocumentType.CapableApportionment:
                    // Both apportionment types read node ids from the apportionment properties;
                    // missing properties give an empty list.
                    return document.ApportionmentProperties()?.NodeIdList ?? new List<int>();
                case DynaimcTableEnums.DynamicDocumentType.Column:
                    // Column documents give the node id of each destination value, duplicates
                    // kept; a null part gives an empty list.
                    return document.ColumnProperties()?.DestinationValues?.Select(v => v.NodeId).ToList() ?? new List<int>();
                default:
                    return new List<int>();
            }
        }
    }

    /// <summary>
    /// گونه های سند در جست و جوی اسنادی که جدول را به کار برده اند
    /// </summary>
    internal enum _DocumentTypeEnum
    {
        /// <summary>
        /// Each member takes the numeric value of a DynamicDocumentType member, so casting between
        /// the two enums keeps the same document kind.
        /// </summary>
        مبادی_دفتری = (int)DynaimcTableEnums.DynamicDocumentType.Computational,
        رسمی = (int)DynaimcTableEnums.DynamicDocumentType.Apportionment,
        یادداشت = (int)DynaimcTableEnums.DynamicDocumentType.CapableApportionment,
        تعدیلی = (int)DynaimcTableEnums.DynamicDocumentType.Aggregation,
        یادداشت_تفسیری = (int)DynaimcTableEnums.DynamicDocumentType.Column
    }
}
