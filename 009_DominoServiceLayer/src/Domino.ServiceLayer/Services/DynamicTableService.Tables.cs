/*
 * Manages dynamic table schemes stored per reference period and filtered by period, and the rows
 * and documents their calculations touch. Scheme work covers name uniqueness, converting text enum
 * formats into option lists, report usage, filtered listing, removal with priority rearrangement
 * and select lists. Calculation helpers build MongoDB filters and aggregation pipelines, write
 * projected values back to rows in bulk, and insert rows in batches. Parallel batches share a
 * progress counter and report through processService under a lock. Small enums and string and row
 * extensions used by those helpers sit at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Domino.CommonResource;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Uniqueness

        /// <summary>
        /// نام جدول در دوره تکراری نیست (جدول با شناسه id خود جدول در حال ویرایش است)
        /// </summary>
        public bool IsTableNameUnique(int periodId, int referencePeriodId, string id, string value)
        {
            // Names are compared exactly and case-sensitively; a table with the same name counts
            // only when its id differs, so an empty id rejects any same-name table.
            return !FindNonPatternTables(referencePeriodId, periodId)
                    .Where(t => t.Name == value)
                    .ToList()
                    .Any(t => t.Id.ToString() != id);
        }

        #endregion

        #region Format

        /// <summary>
        /// فیلدهای مجموعه ای که قالب آن ها تنها به صورت متن ([مقادیر]:[متن ها]) ذخیره شده است، فهرست گزینه ها را می گیرند
        /// </summary>
        public void CheckEnumTypeFormats(int referencePeriodId, int periodId)
        {
            var collection = GetTableCollection(referencePeriodId);
            // Every table of the period is loaded; each changed table is written back on its own.
            var tables = collection.AsQueryable().Where(t => t.PeriodId == periodId).ToList();

            foreach (var table in tables)
            {
                var changed = false;
                // Only enum fields with a text DataFormat and no DataFormats list are converted; a
                // table with null Fields is skipped.
                foreach (var field in (table.Fields ?? new List<Field>()).Where(f => f.DataType == TableEnums.DataType.Enum &&
                                                                                     !CollectionHelpers.HasItems(f.DataFormats) &&
                                                                                     !string.IsNullOrEmpty(f.DataFormat)))
                {
                    // A throwaway view model parses the text; a non-null result from
                    // CheckColumnFormat means the text did not parse, and the field is left
                    // unchanged.
                    var fieldModel = new FieldViewModel { DataType = field.DataType };
                    if (fieldModel.CheckColumnFormat(field.DataFormat, field.Order) != null)
                        continue;

                    field.DataFormats = fieldModel.DataFormats;
                    changed = true;
                }

                // A table is replaced only when at least one field was converted; the filter also
                // checks the period.
                if (changed)
                    collection.ReplaceOne(t => t.Id == table.Id && t.PeriodId == periodId, table);
            }
        }

        #endregion

        #region Schemes

        /// <summary>
        /// جدول در محتوای یکی از گزارش های دوره (companyId: دوره) استفاده شده است
        /// </summary>
        public ErrorMessage TableHasReport(string tableId, int companyId)
        {
            // Report contents are joined to their templates; the template's PeriodId is compared
            // with companyId, and the first matching template title is taken.
            var report = (from content in unitOfWork.Set<ReportContent>()
                          join template in unitOfWork.Set<ReportTemplate>() on content.ReportTemplateId equals template.Id
                          where template.PeriodId == companyId && content.CellsContent.Contains(tableId)
                          select template.Title).FirstOrDefault();

            // Null means the table is used in no report, so callers read null as no error.
            if (report == null)
                return null;

            var error = new ErrorMessage { Code = ErrorCodes.TableIsUsedInReport };
            error.KeyValues.Add(new KeyValuePair { Key = nameof(ReportTemplate.Title), Value = report });
            return error;
        }

        #endregion

        #region FilterBy

        public TablePageModel TablesFilterBy(TableFilterModel model)
        {
            // Rows are loaded before the archive test; a table is hidden when archived globally or
            // for this period unless ShowArchived is set, and a null ArchivedPeriods counts as not
            // archived.
            var schemes = FindNonPatternTables(model.ReferencePeriodId, model.PeriodId).ToList()
                .Where(t => model.ShowArchived || !(t.Archived || t.ArchivedPeriods?.Contains(model.PeriodId) == true))
                .ToList();

            if (!string.IsNullOrEmpty(model.SearchKey))
                schemes = schemes.Where(t => t.Name != null && t.Name.Contains(model.SearchKey)).ToList();

            var folders = folderService.GetSectionFolders(ControllerName.DynamicTable, model.PeriodId, 0);
            // LastPriority covers the whole period, regardless of filters.
            var response = new TablePageModel
            {
                LastPriority = GetLastPriority(model.PeriodId, model.ReferencePeriodId)
            };

            if (!string.IsNullOrEmpty(model.GroupProperty))
            {
                // The grouped branch returns early with folders set per group, and its Total comes
                // from the page builder.
                var page = BuildTablePage(schemes, model, folders);
                response.Total = page.Total;
                response.GroupList = page.GroupList;
                response.GroupList.ForEach(g => SetTableFolders(g.List, model.PeriodId, folders));
                return response;
            }

            var list = _mapper.Map<List<TableViewModel>>(schemes);
            list.ForEach(t =>
            {
                t.ReferencePeriodId = model.ReferencePeriodId;
                // Every view model was mapped from schemes, so First finds its source and folds
                // the per-period archive flag into Archived.
                t.Archived = t.Archived || schemes.First(s => s.Id.ToString() == t.Id).ArchivedPeriods?.Contains(model.PeriodId) == true;
            });

            // Total is counted before paging; List holds one page sorted by Priority unless a sort
            // property is given.
            response.Total = list.Count;
            response.List = list.OrderBy(string.IsNullOrEmpty(model.SortProperty) ? nameof(TableViewModel.Priority) : model.SortProperty,
                                         (int)model.SortDirection)
                                .Paging(model.PageNumber, model.PageSize)
                                .ToList();
            SetTableFolders(response.List, model.PeriodId, folders);

            return response;
        }

        #endregion

        #region Remove

        public ResponseWithPriorityModel<TableViewModel> RemoveTable(string id, int periodId, int referencePeriodId)
        {
            var response = new ResponseWithPriorityModel<TableViewModel>();

            // A validation error returns before anything is deleted.
            var error = ValidateBeforeDelete(id, periodId, referencePeriodId);
            if (error != null)
            {
                response.Errors.Add(error);
                return response;
            }

            var scheme = FindScheme(id, periodId, referencePeriodId);
            // The scheme and the lower-priority check are read before Delete, while the table
            // still exists, since both need its priority and Delete needs its code.
            var isLowerPriorityExist = IsLowerPriorityExist(periodId, referencePeriodId, scheme.Priority);

            Delete(id, periodId, referencePeriodId, scheme.Code);

            if (isLowerPriorityExist)
                response.Models.AddRange(RearrangePrioritiesAfterDelete(periodId, referencePeriodId, scheme.Priority));

            FillResponseModel(response, referencePeriodId, periodId);

            return response;
        }

        #endregion

        #region User Interface

        public List<DynamicTableInfoSelectItem> GetTablesSelectList(int periodId, int referencePeriodId)
        {
            // A table with null Fields gets an empty field list; each field's Order serves as its
            // value.
            return GetTablesForPeriod(periodId, referencePeriodId)
                .Select(t => new DynamicTableInfoSelectItem
                {
                    Value = t.Id.ToString(),
                    Text = t.Name,
                    Code = t.Code,
                    TableRole = t.TableRole,
                    Fields = (t.Fields ?? new List<Field>()).Select(f => new FieldInfoSelectItem
                    {
                        Value = f.Order,
                        Text = f.Name,
                        DataType = f.DataType,
                        DataFormat = f.DataFormat,
                        Primary = f.Primary,
                        Values = f.DataFormats
                    }).ToList()
                }).ToList();
        }

        public List<FieldSelectItem> GetTableFields(string id, int periodId, int referencePeriodId)
        {
            // A missing scheme gives an empty list rather than null.
            var scheme = FindScheme(id, periodId, referencePeriodId);
            if (scheme == null)
                return new List<FieldSelectItem>();

            return scheme.Fields.Select(f => new FieldSelectItem
            {
                Id = f.Order,
                Title = f.FieldName,
                DataType = f.DataType
            }).ToList();
        }

        #endregion

        #region Inspection

        public List<TableViewModel> FindSchemes(List<string> idList, int periodId, int referencePeriodId)
        {
            // A null id list counts as empty; ObjectId.Parse throws on a malformed id.
            var objectIds = (idList ?? new List<string>()).Select(ObjectId.Parse).ToList();
            var schemes = GetTableCollection(referencePeriodId).AsQueryable()
                .Where(t => t.PeriodId == periodId && objectIds.Contains(t.Id))
                .ToList();

            var viewModels = _mapper.Map<List<TableViewModel>>(schemes);
            // Each view model gets ReferencePeriodId from the argument.
            viewModels.ForEach(t => t.ReferencePeriodId = referencePeriodId);

            return viewModels;
        }

        #endregion

        #region Calculate

        /// <summary>
        /// نتیجه محاسبه اسناد (سطرهای ساخته شده، ستون های به روز شده و مقدار گره ها) پاک می شود؛ شناسه گره های تغییر کرده
        /// </summary>
        public List<int> RemoveDocumentCalculationResult(List<string> idList, int periodId, int referencePeriodId,
            CompanyType companyType, string userId)
        {
            // Documents are looked up by id within the period; ids not found are skipped.
            var objectIds = (idList ?? new List<string>()).Select(ObjectId.Parse).ToList();
            var documents = GetDynamicDocumentCollection(referencePeriodId).AsQueryable()
                .Where(d => d.PeriodId == periodId && objectIds.Contains(d.Id))
                .ToList();

            var changedNodeIds = new List<int>();
            foreach (var document in _mapper.Map<List<DynamicDocumentViewModel>>(documents))
            {
                // Each document's node ids are gathered and deduplicated below. Example: one
                // document changing nodes 3 and 5 and another changing 5 and 8 give [3, 5, 8].
                changedNodeIds.AddRange(ProcessDocumentType(document, periodId, referencePeriodId, companyType, userId));
            }

            return changedNodeIds.Distinct().ToList();
        }

        #endregion

        #region Calculation helpers

        /// <summary>
        /// وضعیت محاسبه اسنادی که در حال محاسبه اند (خروجی فرایند محاسبه)
        /// </summary>
        private readonly List<DynamicDocumentCalculationState> _calculationStates = new List<DynamicDocumentCalculationState>();

        /// <summary>
        /// نام عملگر مانگو با پیشوند $
        /// </summary>
        private string GetDynamicPropertyValue(string operatorName)
        {
            // Example: "match" becomes "$match".
            return $"${operatorName}";
        }

        /// <summary>
        /// سطرهای جدول که با محاسبه سند ساخته یا به روز شده اند
        /// </summary>
        private FilterDefinition<BsonDocument> RecordsExistInTable(int tableCode, int periodId, int referencePeriodId, string documentId,
            FilterDefinition<BsonDocument> extraFilter)
        {
            // Rows are matched by period and by the DocumentId field that calculation writes onto
            // them.
            var filter = BuildPeriodIdFilter(periodId) &
                         Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId, documentId);

            // A null extraFilter leaves the base filter unchanged; otherwise both must match.
            return extraFilter == null ? filter : filter & extraFilter;
        }

        /// <summary>
        /// مقدار عبارت سمت چپ شرط در سطر محاسبات؛ سطر گروه بندی شده کلید گروه را در _id دارد
        /// </summary>
        private BsonValue GetElementFromConcatedPhraseWhenInconsistant(BsonDocument row, string phrase)
        {
            // The top-level field is tried first, then the same name inside the Id element when
            // that is a document, as after a group stage; neither gives BsonNull, never a C# null.
            if (row.TryGetValue(phrase, out BsonValue value))
                return value;

            if (row.TryGetValue(DynamicTitles.Id, out BsonValue id) && id.IsBsonDocument &&
                id.AsBsonDocument.TryGetValue(phrase, out value))
                return value;

            return BsonNull.Value;
        }

        /// <summary>
        /// اسناد محاسباتی دوره (برای بررسی فیلدهای جدول که در اسناد استفاده شده اند)
        /// </summary>
        private List<DynamicDocumentViewModel> GetRecordsData(string tableId, int periodId, int referencePeriodId)
        {
            // Every document of the period is loaded, whatever its type.
            var documents = GetDynamicDocumentCollection(referencePeriodId).AsQueryable()
                .Where(d => d.PeriodId == periodId)
                .ToList();

            return _mapper.Map<List<DynamicDocumentViewModel>>(documents);
        }

        #endregion

        #region Shipping Table

        /// <summary>
        /// الگوی جدول حقوق و مزایا (به روش الگوهای دیگر جدول های ارسال)
        /// </summary>
        private Table BuildRole5Table(int periodId, int referencePeriodId, int companyId, string userId)
        {
            // Starts from the shared pattern table, then sets the name, role and three fields.
            var result = NewPatternTable(periodId, referencePeriodId, companyId, userId, 0);
            result.Name = "حقوق و مزایا";
            result.TableRole = DynamicTableRole.salary_Benefits;
            // All three fields are primary and only the first is indexed; Orders 1 to 3 follow the
            // list.
            result.Fields = new List<Field>()
            {
                new Field
                {
                    Order = 1,
                    DataType = TableEnums.DataType.MultiLingualText,
                    Name = "کد پرسنلی",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 2,
                    DataType = TableEnums.DataType.MultiLingualText,
                    Name = "عنوان حقوق و مزایا",
                    Primary = true
                },
                new Field
                {
                    Order = 3,
                    DataType = TableEnums.DataType.Money,
                    Name = "مبلغ",
                    Primary = true,
                    DataFormat = "1"
                }
            };

            return result;
        }

        #endregion

        #region Scheme helpers

        private Field MapToField(FieldViewModel field)
        {
            return _mapper.Map<Field>(field);
        }

        /// <summary>
        /// ستونی از جدول حذف شده یا جای، نوع یا قالب آن تغییر کرده است (داده های ذخیره شده باید جابه جا شوند)
        /// </summary>
        private bool CheckDynamicTableChanged(Table oldTable, TableViewModel model)
        {
            var oldFields = oldTable.Fields ?? new List<Field>();
            var newFields = model.Fields ?? new List<FieldViewModel>();

            // True when a field was removed or an old field has no new field with the same Order,
            // DataType and DataFormat; adding fields alone gives false. Example: old field 2 as
            // Money with format "1" and new field 2 with format "2" gives true.
            return oldFields.Count > newFields.Count ||
                   oldFields.Any(old => !newFields.Any(f => f.Order == old.Order && f.DataType == old.DataType && f.DataFormat == old.DataFormat));
        }

        /// <summary>
        /// ستون های ثابت (اصلی) جدول افزوده، کاسته یا جابه جا شده اند
        /// </summary>
        private bool CheckIfFixedFieldsChanged(Table oldTable, TableViewModel model)
        {
            var oldFixedFields = (oldTable.Fields ?? new List<Field>()).Where(f => f.Primary).Select(f => f.Order).ToList();
            var newFixedFields = (model.Fields ?? new List<FieldViewModel>()).Where(f => f.Primary).Select(f => f.Order).ToList();

            // The primary orders are compared in sequence, so a reordering counts as a change.
            // Example: [1, 2] against [2, 1] gives true.
            return !oldFixedFields.SequenceEqual(newFixedFields);
        }

        /// <summary>
        /// اولویت در بازه اولویت های جدول های دوره است (تا یکی پس از آخرین اولویت)
        /// </summary>
        private bool ValidatePriority(int periodId, int referencePeriodId, string id, int priority)
        {
            var lastPriority = GetLastPriority(periodId, referencePeriodId);
            var isNew = string.IsNullOrEmpty(id);

            // A new table may take one past the last priority, an existing one only up to it.
            // Example: last priority 5 allows 1 to 6 for new and 1 to 5 for existing; 0 and below
            // are always rejected.
            return priority >= 1 && priority <= (isNew ? lastPriority + 1 : lastPriority);
        }

        #endregion

        #region Aggregation helpers

        private DynamicDocument GetDynamicDocument(string id, int periodId, int referencePeriodId)
        {
            // ObjectId.Parse throws on a malformed id; a document of another period is not
            // returned.
            var objectId = ObjectId.Parse(id);
            return GetDynamicDocumentCollection(referencePeriodId).AsQueryable()
                .FirstOrDefault(d => d.Id == objectId && d.PeriodId == periodId);
        }

        /// <summary>
        /// ستون کد مرکز هزینه در گروه بندی سطرهای جدول مراکز هزینه
        /// </summary>
        private static readonly string CodeField = "$" + DynamicTitles.ExpenseCenterAccountingCodeColumnIndex;

        private List<BsonDocument> RunAggregationPipeline(int tableCode, int periodId, int referencePeriodId, BsonDocument[] stages)
        {
            // AllowDiskUse lets pipeline stages spill to temporary files when they exceed
            // MongoDB's memory limit.
            return GetDynamicCollection(tableCode, periodId, referencePeriodId)
                .Aggregate<BsonDocument>(stages, new AggregateOptions { AllowDiskUse = true })
                .ToList();
        }

        #endregion

        #region Delete cost and aggregation tasks

        // نام فیلدهای سطر موقت سند حذف هزینه
        private const string isFromDeleteCost = "isfromdeletecost";
        private const string serverCreationDate = "servercreationdate";
        /// <summary>
        /// Names of the temporary row fields; tempExpireTimeValue is computed fresh on each read,
        /// one day after the current UTC time.
        /// </summary>
        private const string tempExpireTime = "tempexpiretime";

        /// <summary>
        /// سطرهای موقت یک روز پس از ساخت منقضی می شوند
        /// </summary>
        private BsonDateTime tempExpireTimeValue => new BsonDateTime(DateTime.UtcNow.AddDays(1));

        /// <summary>
        /// کارهای انجام شده هر بخش از محاسبه (شماره بخش)
        /// </summary>
        private readonly ConcurrentDictionary<int, int> _taskModel = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// سطرهای جدول که با شرط عبارت match داده شده (تنها عنصر آن) جور می شوند، از skip به اندازه limit
        /// </summary>
        private List<BsonDocument> GetMatchedDocuments(int tableCode, int periodId, int referencePeriodId, BsonDocument matchStage,
            TableViewModel table, int skip, int limit, FindOptions findOptions)
        {
            // matchStage must hold at least one element, since its first value is taken as the
            // filter. Example: {"$match": {...}} yields the inner document. Skip and limit apply
            // to the filtered rows.
            var filter = matchStage[0].AsBsonDocument;

            return GetDynamicCollection(tableCode, periodId, referencePeriodId)
                .Find(new BsonDocumentFilterDefinition<BsonDocument>(filter), findOptions)
                .Skip(skip)
                .Limit(limit)
                .ToList();
        }

        /// <summary>
        /// سطر مبدا که سند حذف هزینه آن را حذف می کند
        /// </summary>
        private FilterDefinition<BsonDocument> GetDeleteCostFilterForDeleteCost(DynamicDocumentViewModel document, BsonDocument sourceDocument)
        {
            // Only the source row with the same Id is matched.
            return Builders<BsonDocument>.Filter.Eq(DynamicTitles.Id, sourceDocument[DynamicTitles.Id]);
        }

        /// <summary>
        /// به روز رسانی یک بخش از سطرهای مقصد؛ تعداد سطرهای تغییر کرده
        /// </summary>
        private long ProcessDirectBulkUpdate(List<WriteModel<BsonDocument>> writeModels, int tableCode, int periodId, int referencePeriodId,
            int indexOfCurrentTask, int threadCount)
        {
            // No write is issued for an empty list.
            if (!writeModels.Any())
                return 0;

            // ModifiedCount counts only rows whose values actually changed, not every matched row.
            return GetDynamicCollection(tableCode, periodId, referencePeriodId).BulkWrite(writeModels).ModifiedCount;
        }

        /// <summary>
        /// یک بخش از سطرهای مبدا محاسبه سطری: مقدار ستون های محاسباتی با projection ساخته و در همان سطرها نوشته می شود
        /// (با شناسه سند و فهرست ستون های به روز شده)، و پس از هر processCounter سطر پیشرفت فرایند به روز می شود
        /// </summary>
        private void UpdateDestinationTable(int tableCode, int periodId, int referencePeriodId, BsonDocument filter, BsonDocument projection,
            int skip, int limit, string documentId, BsonDocument updatedFields, ref long remainCountToAffirmProcess, ref object locker,
            ProcessingUpdateModel result, IProcessService processService, long processCounter, int documentPeriodId)
        {
            // The filter's first value is taken as the match document, so filter must hold at
            // least one element.
            var match = filter.Elements.First().Value.AsBsonDocument;
            // Match, skip and limit pick this call's slice before the projection computes the new
            // values, so parallel calls with different skips touch different rows.
            var stages = new[]
            {
                new BsonDocument(MongoQueryManagement.Match, match),
                new BsonDocument("$skip", skip),
                new BsonDocument("$limit", limit),
                projection
            };

            var collection = GetDynamicCollection(tableCode, periodId, referencePeriodId);
            var rows = collection.Aggregate<BsonDocument>(stages, new AggregateOptions { AllowDiskUse = true }).ToList();

            // The updated columns are the names in updatedFields' first value, minus the Id; each
            // must be an integer string, or int.Parse throws.
            var fieldOrders = updatedFields.Elements.First().Value.AsBsonDocument.Names
                .Where(name => name != DynamicTitles.Id)
                .ToList();
            // Stored as a JSON list. Example: columns "4" and "7" become "[4,7]".
            var updatedFieldsValue = Newtonsoft.Json.JsonConvert.SerializeObject(fieldOrders.Select(int.Parse).ToList());

            var writeModels = new List<WriteModel<BsonDocument>>();
            foreach (var row in rows)
            {
                var update = Builders<BsonDocument>.Update
                    .Set(DynamicTitles.DocumentId, documentId)
                    .Set(DynamicTitles.UpdatedFields, updatedFieldsValue);
                // Only columns present in the projected row are set; absent ones keep their stored
                // value.
                foreach (var order in fieldOrders.Where(row.Contains))
                    update = update.Set(order, row[order]);

                // Each row is updated by its Id with the document id, the column list and its
                // projected values.
                writeModels.Add(new UpdateOneModel<BsonDocument>(Builders<BsonDocument>.Filter.Eq(DynamicTitles.Id, row[DynamicTitles.Id]), update));
            }

            if (writeModels.Any())
                collection.BulkWrite(writeModels);

            lock (locker)
            {
                // The counter is shared by parallel slices, so it changes only under the lock.
                // Example: processCounter 1000 and slices of 400 go 1000, 600, 200, -200; the last
                // step reports progress and resets to 1000.
                remainCountToAffirmProcess -= rows.Count;
                if (remainCountToAffirmProcess <= 0)
                {
                    remainCountToAffirmProcess = processCounter;
                    processService.UpdateProcess(result);
                }
            }
        }

        /// <summary>
        /// وضعیت محاسبه سند پس از محاسبه: با خطا ناموفق، بی خطا موفق (در سند و در خروجی فرایند)؛ خطاهای سند آنهایی اند که پس از errorsBefore خطای پیشین افزوده شده اند
        /// </summary>
        private void UpdateLastDocumentChanges(DynamicDocumentViewModel document, ProcessingUpdateModel process, CallType callType,
            int periodId, int referencePeriodId, int errorsBefore = 0)
        {
            // With a null Output or error list the comparison is false, so the document counts as
            // Calculated. Example: errorsBefore 3 with 3 errors gives Calculated, with 4 gives
            // Failed.
            var state = process.Output?.Errors?.Count > errorsBefore
                ? DocumentCalculationState.Failed
                : DocumentCalculationState.Calculated;

            // The state is stored in the database and copied onto every matching entry of the
            // process output, so both agree.
            UpdateDocumentCalculationState(new List<string> { document.Id }, state, referencePeriodId);
            if (process.Output?.Output is List<DynamicDocumentCalculationState> states)
                states.Where(s => s.Id == document.Id).ToList().ForEach(s => s.DocumentCalculationState = state);
        }

        /// <summary>
        /// کدهای گره فرمول های درخت حساب های شرکت ([2]{...}) در فرمول ستون محاسباتی
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> FindCompanyFormulaInFieldFormula(ComputeFieldFormula fieldFormula)
        {
            // The Value's text is used when Value is set, otherwise Formula; only Account-category
            // formulas are kept, and their codes are flattened into one sequence.
            return FormulaExtractor.ExtractFormulas((fieldFormula.Value?.ToString()) ?? fieldFormula.Formula)
                .Where(formula => FormulaExtractor.IsFormulaCategory(formula, FormulaCategories.Account))
                .SelectMany(formula => formula.ExtractCodes());
        }

        /// <summary>
        /// ثبت سطرهای ساخته شده در جدول مقصد
        /// </summary>
        private void SaveRows(List<BsonDocument> rows, TableViewModel destinationTable)
        {
            // Null or empty input writes nothing; rows go into the collection selected by the
            // destination table's code, period and reference period.
            if (rows == null || !rows.Any())
                return;

            GetDynamicCollection(destinationTable.Code, destinationTable.PeriodId, destinationTable.ReferencePeriodId).InsertMany(rows);
        }

        private void ExecuteDeleteCost(List<Task> tasks)
        {
            WaitForTasks(tasks);
        }

        private void WaitForTasks(List<Task> tasks)
        {
            // The tasks must not have been started yet, since Task.Start throws on a started task.
            // WaitAll blocks until all finish and throws an AggregateException if any failed.
            tasks.ForEach(task => task.Start());
            Task.WaitAll(tasks.ToArray());
        }

        private void ReportFatalCancel(CancellationTokenSource source, ProcessingUpdateModel cachedModel)
        {
            // Cancelling first lets tasks that check the token stop; the error is then added and
            // reported, so cachedModel.Output must not be null.
            source.Cancel();
            cachedModel.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.CancelCalculationFatalError });
            processService.UpdateProcess(cachedModel);
        }

        /// <summary>
        /// ثبت یک بخش از سطرهای تجمیع در جدول مقصد و افزایش درصد پیشرفت
        /// </summary>
        private void ProcessBatch(CalculateAggregationModel model, ProcessingUpdateModel cachedModel, List<BsonDocument> rows, int skip, int size,
            int tempTask, int tempCount, object locker, CancellationToken token)
        {
            // A cancelled token throws OperationCanceledException before anything is written.
            token.ThrowIfCancellationRequested();

            // Example: skip 200 and size 100 take rows 200 to 299; a slice past the end is empty
            // and writes nothing.
            var batch = rows.Skip(skip).Take(size).ToList();
            if (!batch.Any())
                return;

            // Rows go into the destination table of the document's period.
            GetDynamicCollection(model.DestinationTable.Code, model.Document.PeriodId, model.ReferencePeriodId).InsertMany(batch);

            lock (locker)
            {
                // The lock keeps concurrent batches from reporting progress at the same time.
                processService.UpdateProcess(cachedModel);
            }
        }

        #endregion

        #region Logs

        /// <summary>
        /// ثبت پیام در ردگیری برنامه (Trace) با دسته آن
        /// </summary>
        private void WriteSimpleLogs(LogCategory category, string message)
        {
            // The category name is passed as the trace category.
            System.Diagnostics.Trace.WriteLine(message, category.ToString());
        }

        #endregion
    }

    /// <summary>
    /// Its only member, ComputationalCalculation, is the one value callers can pass as CallType.
    /// </summary>
    internal enum CallType
    {
        ComputationalCalculation
    }

    /// <summary>
    /// Its only member, SqlPerformance, is the one category WriteSimpleLogs can be given.
    /// </summary>
    internal enum LogCategory
    {
        SqlPerformance
    }

    internal static class DynamicRowExtensions
    {
        /// <summary>
        /// رقم های لاتین متن به رقم های فارسی
        /// </summary>
        public static string Convert2PersianNumber(this string text)
        {
            // Null and empty text is returned unchanged.
            if (string.IsNullOrEmpty(text))
                return text;

            var persianDigits = "۰۱۲۳۴۵۶۷۸۹";
            // Each ASCII digit is replaced by the digit at the same index in the table; every
            // other character is kept. Example: "a7" becomes "a" followed by the table's digit at
            // index 7.
            return new string(text.Select(c => c >= '0' && c <= '9' ? persianDigits[c - '0'] : c).ToArray());
        }

        /// <summary>
        /// شناسه سطر جدول پویا
        /// </summary>
        public static BsonValue GetRowId(this BsonDocument row)
        {
            // A row without the RowId element gives BsonNull, never a C# null.
            return row.TryGetValue(DynamicTitles.RowId, out BsonValue rowId) ? rowId : BsonNull.Value;
        }
    }
}
