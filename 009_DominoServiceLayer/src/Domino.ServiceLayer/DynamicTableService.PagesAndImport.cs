/*
 * Reads and writes the rows of a dynamic table stored as BSON documents in a MongoDB collection
 * chosen by table code, period and reference period. The read paths find the table scheme, build a
 * filter from period, role, mapping, document code and an optional condition phrase, then share
 * one paging routine that counts the matches, sorts, skips and limits them, and turns each
 * document into a row of typed cells. The import path reads an Excel upload in segments and checks
 * its header width and every cell against the scheme. Rows are written marked as temporary; the
 * import then either deletes them all on error or removes the marker on success.
 */
using FluentValidation;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.FileIO.Excel;
using Domino.FileIO.Utility;
using Domino.Security;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using ExcelDataReader;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Builds the filter that matches main-table rows against a single source row. The source
        /// row is looked up by its row id in the source table's collection, so searchId must be a
        /// valid ObjectId string, or ObjectId.Parse throws. The found row, which may be null, is
        /// passed to the condition translator together with both field lists. The condition is
        /// added only when IsValidExpression returns null, so an invalid phrase is ignored rather
        /// than reported.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildRowMatchFilter(TableViewModel main, TableViewModel source, string searchId, string condition, int periodId, int referencePeriodId)
        {
            if (main == null)
            {
                return null;
            }
            var searchingFilter = GetDynamicCollection(source.Code, periodId, referencePeriodId).Find(new BsonDocument(new BsonElement(DynamicTitles.RowId, ObjectId.Parse(searchId)))).FirstOrDefault();
            var bsonFilter = BuildPeriodIdFilter(periodId) & BuildRoleFilter(main.TableRole);
            if (!string.IsNullOrEmpty(condition) && conditionTranslator.IsValidExpression(condition, main.Fields, source.Fields) == null)
            {
                bsonFilter = bsonFilter & conditionTranslator.TurnConditionPhraseToBsonFilters(condition, main.Fields, searchingFilter);
            }
            return bsonFilter;
        }

        /// <summary>
        /// Returns an empty page model when no scheme is found for the table and period. Otherwise,
        /// it filters by period, role and the optional source condition.
        /// </summary>
        private DynamicTablePageModel GetDynamicTablePage(DynamicTableFilterModel filter)
        {
            var scheme = FindScheme(filter.SourceTableId, filter.PeriodId, filter.ReferencePeriodId);
            if (scheme == null) return new DynamicTablePageModel();
            var finalFilter = BuildConditionFilter(scheme, filter.SourceTableCondition, filter.PeriodId);
            return BuildDynamicPage(scheme, finalFilter, filter);
        }

        /// <summary>
        /// Same flow as GetDynamicTablePage, but with the tree-aware role filter. The mapping list
        /// stays empty unless a non-zero tree id and at least one node id are given, and an empty
        /// list adds no mapping restriction.
        /// </summary>
        private DynamicTablePageModel GetDynamicTablePageForTree(DynamicTableFilterModel filter)
        {
            var scheme = FindScheme(filter.SourceTableId, filter.PeriodId, filter.ReferencePeriodId);
            if (scheme == null) return new DynamicTablePageModel();
            var mappingItems = new List<string>();
            if (filter.TreeId != null && filter.TreeId != 0 && filter.NodeIdList != null && CollectionHelpers.HasItems(filter.NodeIdList))
            {
                mappingItems = mappingService.GetMappingOnTreeBranch(filter.PeriodId, filter.TreeId.Value, filter.NodeIdList);
            }
            var finalFilter = BuildRoleFilter(scheme, mappingItems, filter.SourceTableCondition, filter.PeriodId, filter.DocumentCode);
            return BuildDynamicPage(scheme, finalFilter, filter);
        }

        /// <summary>
        /// Every result is limited to the period and to documents without the temporary marker, so
        /// rows of an unfinished import are never listed. Source and MainTable schemes add the same
        /// three-part restriction on different numbered fields: an In match on the mapping items
        /// when there are any, a state test (StateType is CommonRow or a flag field is true), and a
        /// document-code test where the field is missing, empty or equal to documentCode. Any other
        /// role gets only the period, temp and condition parts.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildRoleFilter(TableViewModel scheme, List<string> mappingItems, string sourceCondition, int periodId, int documentCode)
        {
            var rowFilter = Builders<BsonDocument>.Filter;

            // basic filter
            var bsonFilter = rowFilter.Eq(DynamicTitles.PeriodId.ToLower(), periodId) &
                rowFilter.Exists(DynamicTitles.Temp, false);

            if (scheme.TableRole == DynamicTableRole.Source)
            {
                // mapping filter
                if (CollectionHelpers.HasItems(mappingItems))
                {
                    bsonFilter = bsonFilter & rowFilter.In(3.ToString(), mappingItems);
                }

                // false state code filter
                bsonFilter = bsonFilter &
                    (
                        rowFilter.Eq(DynamicTitles.StateType, StateType.CommonRow) |
                        rowFilter.Eq(11.ToString(), true)
                    )
                    &
                    (
                        rowFilter.Exists(22.ToString(), false) |
                        rowFilter.Eq(22.ToString(), string.Empty) |
                        rowFilter.Eq(22.ToString(), documentCode)
                    );
            }
            if (scheme.TableRole == DynamicTableRole.MainTable)
            {
                // mapping filter
                if (CollectionHelpers.HasItems(mappingItems))
                {
                    bsonFilter = bsonFilter & rowFilter.In(4.ToString(), mappingItems);
                }

                // false state code filter
                bsonFilter = bsonFilter &
                    (
                        rowFilter.Eq(DynamicTitles.StateType, StateType.CommonRow) |
                        rowFilter.Eq(1.ToString(), true)
                    )
                    &
                    (
                        rowFilter.Exists(12.ToString(), false) |
                        rowFilter.Eq(12.ToString(), string.Empty) |
                        rowFilter.Eq(12.ToString(), documentCode)
                    );
            }

            // As elsewhere in this class, the condition is applied only when IsValidExpression
            // returns null; here it is checked against this scheme's fields alone.
            if (!string.IsNullOrEmpty(sourceCondition) && conditionTranslator.IsValidExpression(sourceCondition, scheme.Fields) == null)
            {
                bsonFilter = bsonFilter & conditionTranslator.TurnConditionPhraseToBsonFilters(sourceCondition, scheme.Fields);
            }
            return bsonFilter;
        }

        /// <summary>
        /// The scheme is always resolved with the filter's own period, but the rows can come from a
        /// different period. When SourcePeriodId is null or 0, the filter's period and reference
        /// period are used. Otherwise SourcePeriodId and SourcePeriodReferencePeriodId are used,
        /// the latter defaulting to 0. For example, PeriodId 7 with SourcePeriodId 5 reads period-5
        /// rows through the period-7 scheme.
        /// </summary>
        private DynamicTablePageModel GetDynamicTablePageForPeriods(DynamicTableFilterModel filter)
        {
            var mainScheme = FindScheme(filter.SourceTableId, filter.PeriodId, filter.ReferencePeriodId);
            if (mainScheme == null) return new DynamicTablePageModel();

            var dataPeriodId = filter.SourcePeriodId == null || filter.SourcePeriodId == 0 ? filter.PeriodId : filter.SourcePeriodId.Value;
            var dataReferencePeriodId = filter.SourcePeriodId == null || filter.SourcePeriodId == 0 ? filter.ReferencePeriodId : filter.SourcePeriodReferencePeriodId.GetValueOrDefault();
            var finalFilter = BuildConditionFilter(mainScheme, filter.SourceTableCondition, dataPeriodId);
            return BuildDynamicPageForPeriod(mainScheme, finalFilter, filter, dataPeriodId, dataReferencePeriodId);
        }

        /// <summary>
        /// Returns null for a missing scheme; otherwise period and role filters, plus the condition
        /// when IsFormulaValid accepts it. The condition is built by the three-argument overload of
        /// the same name, not by this method calling itself.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildConditionFilter(TableViewModel scheme, string condition, int periodId)
        {
            if (scheme == null)
            {
                return null;
            }
            var bsonFilter = BuildPeriodIdFilter(periodId) & BuildRoleFilter(scheme.TableRole);
            if (!string.IsNullOrEmpty(condition) && IsFormulaValid(condition, scheme.Fields))
            {
                bsonFilter = bsonFilter & BuildConditionFilter(condition, periodId, scheme.Fields);
            }
            return bsonFilter;
        }

        /// <summary>
        /// The free-text search is ANDed onto the incoming filter before counting, so Total
        /// reflects the searched set. Count and page are two separate queries on the same filter:
        /// Total is the full match count, and List holds at most PageSize documents after skipping
        /// CalculateSkipCount's result. AllowDiskUse lets MongoDB spill the sort stage to disk on
        /// large collections instead of failing its memory limit.
        /// </summary>
        private DynamicTablePageModel BuildDynamicPage(TableViewModel scheme, FilterDefinition<BsonDocument> finalFilter, DynamicTableFilterModel filter)
        {
            if (!string.IsNullOrEmpty(filter.SimpleSearchKey))
            {
                var searchFilter = BuildSearchFilter(scheme.Fields, filter.SimpleSearchKey);
                if (searchFilter != null)
                {
                    finalFilter &= searchFilter;
                }
            }

            var sort = BuildSortDefinition(filter.SortProperty, filter.SortDirection);

            var returnedRecordNumber = CalculateSkipCount(filter.PageNumber, filter.PageSize);
            var totalCount = GetDynamicCollection(scheme.Code, filter.PeriodId, filter.ReferencePeriodId).CountDocuments(finalFilter);

            var data = GetDynamicCollection(scheme.Code, filter.PeriodId, filter.ReferencePeriodId).Aggregate(new AggregateOptions()
            {
                AllowDiskUse = true
            }).Match(finalFilter).Sort(sort).Skip(returnedRecordNumber).Limit(filter.PageSize).ToList();

            return new DynamicTablePageModel()
            {
                TableName = scheme.Name,
                Fields = scheme.Fields,
                Total = (int)totalCount,
                List = ConvertToDynamicRows(data, filter.PeriodId, scheme)
            };
        }

        /// <summary>
        /// Identical to BuildDynamicPage except that the collection and the PeriodId written into
        /// each row come from the explicit periodId and referencePeriodId. This lets
        /// GetDynamicTablePageForPeriods read another period's data. It accepts the base
        /// FilterModel because it only needs search, sort and paging values.
        /// </summary>
        private DynamicTablePageModel BuildDynamicPageForPeriod(TableViewModel scheme, FilterDefinition<BsonDocument> finalFilter, FilterModel filter, int periodId, int referencePeriodId)
        {
            if (!string.IsNullOrEmpty(filter.SimpleSearchKey))
            {
                var searchFilter = BuildSearchFilter(scheme.Fields, filter.SimpleSearchKey);
                if (searchFilter != null)
                {
                    finalFilter &= searchFilter;
                }
            }

            var sort = BuildSortDefinition(filter.SortProperty, filter.SortDirection);

            var returnedRecordNumber = CalculateSkipCount(filter.PageNumber, filter.PageSize);
            var totalCount = GetDynamicCollection(scheme.Code, periodId, referencePeriodId).CountDocuments(finalFilter);

            var data = GetDynamicCollection(scheme.Code, periodId, referencePeriodId).Aggregate(new AggregateOptions()
            {
                AllowDiskUse = true
            }).Match(finalFilter).Sort(sort).Skip(returnedRecordNumber).Limit(filter.PageSize).ToList();

            return new DynamicTablePageModel()
            {
                TableName = scheme.Name,
                Fields = scheme.Fields,
                Total = (int)totalCount,
                List = ConvertToDynamicRows(data, periodId, scheme)
            };
        }

        /// <summary>
        /// Both Id and RowId are taken from the document's row id element, one as an ObjectId and
        /// one as its string form. Only elements whose names parse as integers and match a scheme
        /// field's Order become cells. For example, element "5" with a field of Order 5 gives cell
        /// key 5. A named element such as the period id fails the parse and is skipped even if a
        /// field with Order 0 exists, because isKeyNumber is false.
        /// </summary>
        private List<DynamicRowModel> ConvertToDynamicRows(List<BsonDocument> data, int periodId, TableViewModel scheme)
        {
            var list = new List<DynamicRowModel>();

            if (CollectionHelpers.HasItems(data))
            {
                foreach (var document in data)
                {
                    var elements = document.Elements;
                    var row = new DynamicRowModel()
                    {
                        Id = document[DynamicTitles.RowId].AsObjectId,
                        PeriodId = periodId,
                        RowId = document[DynamicTitles.RowId].ToString(),
                        StateType = ResolveStateType(document, scheme.TableRole)
                    };

                    foreach (var item in elements)
                    {
                        // check is key number
                        bool isKeyNumber = int.TryParse(item.Name, out int key);

                        // find title from scheme
                        var fieldContent = scheme.Fields.FirstOrDefault(x => x.Order == key);
                        if (isKeyNumber && fieldContent != null)
                        {
                            // Each cell carries the field's data type and formats so later display
                            // or conversion can interpret the raw BsonValue.
                            row.Cells.Add(new DynamicCellModel(key, item.Value, fieldContent.DataType, fieldContent.DataFormat, fieldContent.DataFormats));
                        }
                    }
                    list.Add(row);
                }
            }
            return list;
        }

        /// <summary>
        /// An explicit StateType element on the document takes priority and is read as Int32, so it
        /// must be stored as an integer. Without one, MainTable and Source rows derive their state
        /// from a numbered flag field: exactly BsonBoolean.True gives CommonRow, and any other
        /// value gives EditedConfirmedRow. Deleted and all other roles give CommonRow.
        /// </summary>
        private StateType ResolveStateType(BsonDocument row, DynamicTableRole role)
        {
            if (row.Elements.Any(x => x.Name == DynamicTitles.StateType))
            {
                return (StateType)row[DynamicTitles.StateType].AsInt32;
            }

            switch (role)
            {
                case DynamicTableRole.MainTable:
                    return row.Elements.FirstOrDefault(x => x.Name == 1.ToString()).Value == BsonBoolean.True ? StateType.CommonRow : StateType.EditedConfirmedRow;

                case DynamicTableRole.Source:
                    return row.Elements.FirstOrDefault(x => x.Name == 11.ToString()).Value == BsonBoolean.True ? StateType.CommonRow : StateType.EditedConfirmedRow;

                case DynamicTableRole.Deleted:
                    return StateType.CommonRow;

                default:
                    return StateType.CommonRow;
            }
        }

        /// <summary>
        /// Deletes every document of the period from the scheme's collection, temporary import rows
        /// included. The result of FindScheme is used directly, so the table must exist for this
        /// period.
        /// </summary>
        public CommonResponse RemoveDynamicData(string tableId, int periodId, int referencePeriodId)
        {
            var scheme = FindScheme(tableId, periodId, referencePeriodId);
            var filter = Builders<BsonDocument>.Filter.Eq(DynamicTitles.PeriodId.ToLower(), periodId);
            GetDynamicCollection(scheme.Code, periodId, referencePeriodId).DeleteMany(filter);
            return new CommonResponse();
        }

        /// <summary>
        /// Drives an import as one unit through the temporary marker. Rows are inserted with it
        /// set. Any exception, any non-empty error code, or a repeated code in an expense table
        /// deletes every marked row. Only full success unsets the marker, which makes the rows
        /// visible to the filters that exclude it. An empty error object or a null return counts as
        /// success.
        /// </summary>
        public CommonResponse FillDynamicData(DynamicTableAddModel model)
        {
            var error = new ErrorMessage();
            var response = new CommonResponse();

            var scheme = FindScheme(model.Id, model.PeriodId, model.ReferencePeriodId);

            if (scheme == null)
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.UndefinedScheme });
                return response;
            }

            var removeFilter = Builders<BsonDocument>.Filter.Eq(DynamicTitles.Temp, true);
            try
            {
                // Exceptions raised inside the background task reach here wrapped by Task.Wait, so
                // they are caught and reported as a file reading problem.
                error = ImportFileInBackground(model, scheme, model.PeriodId);
            }
            catch (Exception)
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.FileReadingHasProblem });
                GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(removeFilter);
                return response;
            }

            if (!string.IsNullOrEmpty(error?.Code))
            {
                response.Errors.Add(error);
                GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(removeFilter);
            }
            else
            {
                // The repeated-code check runs after all segments are inserted, so it sees the
                // complete imported set while the rows are still marked temporary and can still be
                // rolled back.
                if (scheme.TableRole == DynamicTableRole.ExpenseTable)
                {
                    error = CheckRepeatedCodeInExpenseTable(scheme, model.PeriodId);
                    if (error != null)
                    {
                        response.Errors.Add(error);
                        GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(removeFilter);
                        return response;
                    }
                }

                // Unsetting the marker on every document that has it also publishes any marked
                // rows left from earlier imports in this collection.
                var updateFilter = Builders<BsonDocument>.Update.Unset(DynamicTitles.Temp);
                // remove temporary data field
                GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(removeFilter, updateFilter, null);
            }
            return response;
        }

        /// <summary>
        /// return null when file is not an excel file.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="scheme"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        private ErrorMessage ImportFileInBackground(DynamicTableAddModel request, TableViewModel scheme, int periodId)
        {
            // Only Excel and ZXLS uploads are read; for any other type, null is returned and
            // FillDynamicData treats the import as successful with no rows written. The read runs
            // on a pool thread, but Wait blocks the caller until it ends, so the call stays
            // synchronous.
            if (request.FileType == FileType.Excel || request.FileType == FileType.ZXLS)
            {
                var task = Task.Run(() => ReadUploadedFile(request, scheme, periodId));
                task.Wait();
                return task.Result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// using Excel Data Reader to read excel file.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="scheme"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        private ErrorMessage ReadUploadedFile(UploadFileModel file, TableViewModel scheme, int periodId)
        {
            // The stream and the reader are disposed when ImportExcelRows returns, including on
            // early error returns.
            var result = new ErrorMessage();
            using (var stream = FileUtility.ReadFileStream(file.FileBytes))
            {
                using (var reader = ExcelReaderHelper.ReadExcelFile(stream, file.FileType))
                {
                    result = ImportExcelRows(reader, scheme, periodId);
                }
            }

            return result;
        }

        /// <summary>
        /// convert excel data into bson list form.
        /// return a empty error message is correct.
        /// </summary>
        /// <param name="excelReader"></param>
        /// <param name="scheme"></param>
        /// <param name="periodId"></param>
        /// <returns></returns>
        private ErrorMessage ImportExcelRows(IExcelDataReader excelReader, TableViewModel scheme, int periodId)
        {
            // failedCellNumber works as a header flag: -1 until the first row has been read and
            // its column count checked against the scheme, then 0 for every data row. Rows are
            // read in segments of 100000 and inserted after each segment. A later error therefore
            // returns after earlier segments are already stored, and relies on the temporary
            // marker for cleanup.
            var error = new ErrorMessage();
            var failedCellNumber = -1;

            // start convert
            int rowNumber = excelReader.RowCount;
            const int segmentNumber = 100000;
            var upperLimitSegmentNumber = GetDataSegmentCount(rowNumber, segmentNumber);
            var rowsToBeInserted = new List<BsonDocument>();

            for (int currentPageNumber = 1; currentPageNumber <= upperLimitSegmentNumber; currentPageNumber++)
            {
                rowsToBeInserted = new List<BsonDocument>();
                // Every segment reads segmentNumber rows except the last, which reads the
                // remainder unless it is zero. For example, with 250000 rows the last segment
                // reads 250000 % 100000 = 50000. The header is included in RowCount, so it takes
                // one of the reads in the first segment.
                int rowRangeLimit = currentPageNumber < upperLimitSegmentNumber || rowNumber % segmentNumber == 0 ? segmentNumber : rowNumber % segmentNumber;

                for (int rowIndex = 0; rowIndex < rowRangeLimit; rowIndex++)
                {
                    if (excelReader.Read())
                    {
                        if (failedCellNumber == -1)
                        {
                            // first row is header
                            if (excelReader.FieldCount != scheme.Fields.Count)
                            {
                                // A column count mismatch stops the import before anything is
                                // inserted and says whether the file has fewer or more columns
                                // than the scheme.
                                error.Code = excelReader.FieldCount < scheme.Fields.Count ? ErrorCodes.LessDynamicColumns : ErrorCodes.MoreDynamicColumns;
                                return error;
                            }
                            else
                            {
                                failedCellNumber = 0;
                            }
                        }
                        else
                        {
                            var documentValues = new BsonDocument();

                            // foreach column in current line
                            foreach (var field in scheme.Fields)
                            {
                                // read cell data
                                var value = excelReader[field.Order - 1];

                                if (!value.IsBsonNull())
                                {
                                    // verify whether the data can be converted to specified type 
                                    var tempValue = excelReader[field.Order - 1];
                                    var errorCellMessage = tempValue.CatchConvertingError(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(x => x.Value, y => y.Text));

                                    if (!string.IsNullOrEmpty(errorCellMessage))
                                    {
                                        error.Code = errorCellMessage;
                                        error.KeyValues.Add(new KeyValuePair() { Key = "FailCol", Value = field.Order.ToString() });
                                        // The reported row is 1-based and counts the header: the
                                        // first data row has rowIndex 1 in segment 1 and is
                                        // reported as row 2. Row 5 of segment 2 (rowIndex 4) is
                                        // reported as 4 + 1 + 100000 = 100005.
                                        error.KeyValues.Add(new KeyValuePair() { Key = "FailRow", Value = (rowIndex + 1 + (segmentNumber * (currentPageNumber - 1))).ToString() });
                                        return error;
                                    }
                                    else
                                    {
                                        // after passing validation, convert
                                        documentValues.Add(new BsonElement(string.Format(DynamicTitles.ColumnIndex, field.Order), tempValue.ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(x => x.Value, y => y.Text))));
                                    }
                                }
                            }
                            // In an expense table the accounting code column must be present. A
                            // blank or null cell there leaves the element out and aborts the whole
                            // import.
                            if (scheme.TableRole == DynamicTableRole.ExpenseTable && !documentValues.TryGetElement(DynamicTitles.ExpenseCenterAccountingCodeColumnIndex, out var d))
                            {
                                error.Code = ErrorCodes.NullCodeInExpenseCenterTable;
                                return error;
                            }
                            // add periodid
                            documentValues.Add(BuildPeriodIdElement(periodId));

                            // add role
                            documentValues.Add(BuildStateTypeElement2(scheme.TableRole, documentValues));
                            // add tempory bson element
                            documentValues.Add(BuildTempElement(true));

                            rowsToBeInserted.Add(documentValues);
                        }
                    }
                }

                if (CollectionHelpers.HasItems(rowsToBeInserted))
                {
                    // This uses the scheme's ReferencePeriodId to choose the collection, while
                    // FillDynamicData uses the request's reference period for its cleanup and
                    // publish steps.
                    GetDynamicCollection(scheme.Code, periodId, scheme.ReferencePeriodId).InsertMany(rowsToBeInserted);
                }
            }
            // On success this is the ErrorMessage created at the start with no code set, which the
            // caller treats as no error.
            return error;
        }
    }

}
