/*
 * Loads rows into per-period dynamic MongoDB collections and maintains them. Both import paths,
 * JSON module output files and semicolon-delimited text lines, convert each value by the scheme's
 * field definitions and insert rows in batches of up to 100000, each flagged as temporary. On a
 * conversion or validation failure every temporary row in the collection is deleted; on success
 * the flag is unset so the rows become live. For expense-center tables a grouping aggregation
 * rejects repeated codes before publishing, and permanent imports first delete the period's
 * existing non-temporary rows. The other methods change the state type of chosen rows and build a
 * filtered Excel export.
 */
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Hosting;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// بررسی کد تکراری در جدول هزینه
        /// </summary>
        public ErrorMessage CheckRepeatedCodeInExpenseTable(TableViewModel scheme, int periodId)
        {
            // Public entry point that checks all rows of the period, old and temporary alike, by
            // passing tempOnly as false.
            return CheckRepeatedCodeInExpenseTable(scheme, periodId, false);
        }

        /// <summary>
        /// Returns null when the table is not an expense center or no group has more than one row;
        /// otherwise returns an error naming the repeated code. With tempOnly true only the rows
        /// still flagged as temporary are examined, which InsertModuleDataInTable uses when the old
        /// rows are about to be replaced.
        /// </summary>
        private ErrorMessage CheckRepeatedCodeInExpenseTable(TableViewModel scheme, int periodId, bool tempOnly)
        {
            if (scheme.TableRole != DynamicTableRole.ExpenseCenter)
                return null;

            // First pipeline stage: a $match on the period id, extended below with the temporary
            // flag when tempOnly is set.
            var query1 = new BsonDocument
            {

                {DynamicTitles.Match, new BsonDocument
                    {
                        BuildPeriodIdElement(periodId)
                    }
                }
            };
            if (tempOnly)
                query1[DynamicTitles.Match].AsBsonDocument.Add(BuildTempElement(true));
            var targetFieldTitle = CodeField.ToString();
            // Becomes the group key, a sub-document with a single element named "2", so the
            // projection below can read it back as _id.2.
            var query2 = new BsonDocument
            {
                new BsonElement(2.ToString(), targetFieldTitle)
            };

            // Groups the matched rows on that key and counts the members of each group with $sum
            // of 1.
            var query3 = new BsonDocument
                {
                    {"$group", new BsonDocument
                        {
                            {DynamicTitles.Id,  query2 },
                            {"count",  new BsonDocument
                                {
                                    {"$sum", 1 }
                                }
                            }
                        }
                    }
                };
            // Drops _id and lifts the key value into the Code field, so the error below can read
            // result[Code] directly.
            var query4 = new BsonDocument
                {
                    {
                        "$project", new BsonDocument
                        {
                            {DynamicTitles.Id, 0 },
                            {DynamicTitles.Code, "$" + DynamicTitles.Id + "." + 2.ToString() },
                            {"count", 1 }
                        }
                    }
                };

            var queries = new[] { query1, query3, query4 };
            // AllowDiskUse lets the $group stage spill to disk on large collections. All groups
            // are loaded into memory, and only the first one with a count above 1 is reported.
            var result = GetDynamicCollection(scheme.Code, periodId, scheme.ReferencePeriodId).Aggregate<BsonDocument>(queries, new AggregateOptions() { AllowDiskUse = true }).ToList().FirstOrDefault(bsDoc => bsDoc["count"].ToInt32() > 1);
            if (result == null)
                return null;
            return new ErrorMessage()
            {
                Code = ErrorCodes.RepeatedCodeInExpenseCenterTable,
                KeyValues = new List<KeyValuePair>()
                {
                    new KeyValuePair(){Key = CodeField.ToString(),Value=result[DynamicTitles.Code].ToString()}
                }
            };
        }

        /// <summary>
        /// درج متغیر های دینامیک
        /// </summary>
        public CommonResponse InsertModuleDataInTable(DynamicTableInsertDataModel model)
        {
            // Processes each file in turn and stops at the first error. Files that were already
            // processed stay committed, because their temporary flag has been unset.
            var response = new CommonResponse();
            var errorMessage = new ErrorMessage();
            // Scheme codes whose old rows this call has already deleted, so a second permanent
            // file for the same scheme adds to the first file's rows rather than wiping them.
            var deletedSchemes = new List<int>();
            foreach (var fileName in model.Files)
            {
                var filesFolder = HostingEnvironment.MapPath(FileFolder.FilesFolder);
                var file = HostingEnvironment.MapPath($"{FileFolder.FilesFolder}{fileName}");
                // Rejects any file name that resolves outside the files folder, for example one
                // containing "..\", before the file is read.
                if (!IsPathInsideFolder(filesFolder, file))
                {
                    response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.FileReadingHasProblem });
                    return response;
                }
                var dynamicTableModuleOutput = JsonConvert.DeserializeObject<DynamicTableModuleOutput>(File.ReadAllText(file));
                var tableId = model.TableCode;
                // A table code of 0 means the target comes from the file's Destination, which must
                // parse as an integer, for example "42" gives table 42.
                if (model.TableCode == 0)
                {
                    if (string.IsNullOrEmpty(dynamicTableModuleOutput.Destination) || !int.TryParse(dynamicTableModuleOutput.Destination, out tableId))
                    {
                        response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.UnknownDestinationTable });
                        return response;
                    }
                }

                var scheme = FindScheme(tableId, model.PeriodId, model.ReferencePeriodId);
                if (scheme == null)
                {
                    response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.UndefinedScheme });
                    return response;
                }

                // An explicit model.Type overrides the file's own OutputType, which is used only
                // when model.Type is null. Replacement happens once per scheme per call.
                var replaceExisting = (model.Type == ModuleOutputType.Permanent || (!model.Type.HasValue && dynamicTableModuleOutput.OutputType == ModuleOutputType.Permanent))
                    && !deletedSchemes.Contains(scheme.Code);

                // Matches the rows just inserted. It serves both to delete them on failure and to
                // publish them on success.
                var filter = Builders<BsonDocument>.Filter.Eq(DynamicTitles.Temp, true);

                try
                {
                    // Running on a worker thread and then waiting wraps any exception in an
                    // AggregateException, which the catch below handles. That covers a malformed
                    // field order or an unreadable record.
                    var task = Task.Run(() => ValidateAndInsertRows(dynamicTableModuleOutput.Cols, dynamicTableModuleOutput.Records, scheme, model.PeriodId));
                    task.Wait();
                    errorMessage = task.Result;
                }
                catch (Exception)
                {
                    response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.FileReadingHasProblem });
                    GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter);
                    return response;
                }

                // ValidateAndInsertRows returns an error object even on success, so an empty Code,
                // not null, means the rows were accepted.
                if (!string.IsNullOrEmpty(errorMessage?.Code))
                {
                    response.Errors.Add(errorMessage);
                    GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter);
                    return response;
                }

                if (scheme.TableRole == DynamicTableRole.ExpenseCenter)
                {
                    // The duplicate check runs before the old rows are deleted, so a failure
                    // leaves the existing data untouched.
                    errorMessage = CheckRepeatedCodeInExpenseTable(scheme, model.PeriodId, replaceExisting);
                    if (errorMessage != null)
                    {
                        response.Errors.Add(errorMessage);
                        GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter);
                        return response;
                    }
                }

                if (replaceExisting)
                {
                    // Ne on the temporary flag keeps the freshly inserted rows while deleting the
                    // period's live rows.
                    var filter1 = Builders<BsonDocument>.Filter.Eq(DynamicTitles.PeriodId.ToLower(), new BsonInt32(model.PeriodId))
                        & Builders<BsonDocument>.Filter.Ne(DynamicTitles.Temp, true);
                    GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter1);
                    deletedSchemes.Add(scheme.Code);
                }

                // Removing the flag is what makes the rows live. It must come last so that every
                // earlier failure can still find and delete them.
                var changes = Builders<BsonDocument>.Update.Unset(DynamicTitles.Temp);
                GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(filter, changes);
            }

            return response;
        }


        /// <summary>
        /// Both paths are fully resolved, so ".." segments are collapsed before comparing. The
        /// comparison ignores case, and empty input yields false.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
                return false;
            var root = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder sharing the prefix, such as "Files2"
            // against root "Files", from passing the check.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// تزریق داده ها به صورت دسته ای به سکیمای داینامیک
        /// </summary>
        private ErrorMessage ValidateAndInsertRows(List<string> firstSegment, List<string[]> secondSegment, TableViewModel table, int periodId)
        {
            // Doubles as the success result: its Code stays empty unless a row fails.
            var errorMessage = new ErrorMessage();

            var rowCounts = secondSegment.Count;
            var perCount = 100000;
            // Splits the records into batches of perCount rows, each inserted with one InsertMany.
            var stepCount = GetDataSegmentCount(rowCounts, perCount);

            for (var step = 1; step <= stepCount; step++)
            {
                var documents = new List<BsonDocument>();

                // Every batch but the last is full. With 250000 rows in 3 steps, steps 1 and 2
                // take 100000 and step 3 takes 250000 % 100000 = 50000; with 200000 rows the
                // remainder is 0, so the last step is full.
                var realPerCount = step < stepCount || (rowCounts % perCount == 0)
                    ? perCount
                    : rowCounts % perCount;

                for (var c = 0; c < realPerCount; c++)
                {
                    // Converts the batch-local counter to the absolute record index, for example
                    // step 3, c 5 gives 200005.
                    var rowIndex = (step - 1) * perCount + c;
                    var bsDoc = new BsonDocument();
                    // firstSegment lists the field order numbers as strings, and the value at the
                    // same position in each record belongs to that field.
                    for (var fieldCount = 0; fieldCount < firstSegment.Count; fieldCount++)
                    {
                        var fieldOrder = int.Parse(firstSegment[fieldCount]);
                        var field = table.Fields.FirstOrDefault(p => p.Order == fieldOrder);
                        var value = secondSegment[rowIndex][fieldCount];
                        // Null-like values are skipped, so the field is simply absent from the
                        // document.
                        if (!value.IsBsonNull())
                        {
                            var convertError = value.CatchConvertingError(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(f => f.Value, f => f.Text));
                            if (!string.IsNullOrEmpty(convertError))
                            {
                                errorMessage.Code = convertError;
                                // Reports the failing field order and the row as a 1-based number.
                                // Earlier batches are already inserted, and the caller removes
                                // them with the temporary-flag filter.
                                errorMessage.KeyValues.Add(new KeyValuePair() { Key = DynamicTitles.FieldOrders, Value = field.Order.ToString() });
                                errorMessage.KeyValues.Add(new KeyValuePair() { Key = DynamicTitles.RowOrder, Value = (rowIndex + 1).ToString() });
                                return errorMessage;
                            }

                            bsDoc.Add(new BsonElement(
                                string.Format(DynamicTitles.ValueChar, field.Order),
                                value.ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(f => f.Value, f => f.Text))));
                        }

                    }
                    // Expense-center rows need a Code element, which the duplicate check later
                    // groups on. A row without one aborts the whole import.
                    if (table.TableRole == DynamicTableRole.ExpenseCenter && !bsDoc.TryGetElement(DynamicTitles.Code, out var element))
                    {
                        errorMessage.Code = ErrorCodes.NullCodeInExpenseCenterTable;
                        return errorMessage;
                    }
                    bsDoc.Add(BuildPeriodIdElement(periodId));
                    // The state type is derived from the values already in the document, so it is
                    // added after all fields and before the temporary flag.
                    bsDoc.Add(BuildStateTypeElement2(table.TableRole, bsDoc));
                    bsDoc.Add(BuildTempElement(true));
                    documents.Add(bsDoc);

                }
                if (CollectionHelpers.HasItems(documents))
                {
                    GetDynamicCollection(table.Code, periodId, table.ReferencePeriodId).InsertMany(documents);
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Returns null on success, otherwise a numeric code with a message. 800 means no data, 801
        /// means more than 1000000 lines, 802 means no table for the code and period, and 803 means
        /// a conversion error or an exception.
        /// </summary>
        public Tuple<int?, string> ReceiveData(DataReceiverModel model)
        {
            if (model.Data == null || model.Data.Count == 0) return new Tuple<int?, string>(800, CommonMessages.DataNotFound);
            if (model.Data.Count > 1000000) return new Tuple<int?, string>(801, "اندازه فایل زیاد تر است");
            // The table definition is looked up in the reference period's table collection,
            // matched on both code and period.
            var table = GetTableCollection(model.ReferencePeriodId).AsQueryable()
                .FirstOrDefault(t => t.Code == model.TableCode && t.PeriodId == model.PeriodId);
            if (table == null)
            {
                return new Tuple<int?, string>(802, CommonMessages.UndefinedScheme);
            }

            Tuple<int?, string> result = null;
            var filter = Builders<BsonDocument>.Filter.Eq(DynamicTitles.Temp, true);
            try
            {
                var task = Task.Run(() => ParseAndInsertRows(model.Data, table, model.PeriodId, model.ReferencePeriodId));
                task.Wait();
                result = task.Result;
            }
            catch (Exception ex)
            {
                GetDynamicCollection(table.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter);
                // Task.Wait wraps the real exception in an AggregateException, so the inner
                // message is preferred when present.
                return new Tuple<int?, string>(803, ex.InnerException?.Message ?? ex.Message);
            }

            if (result != null)
            {
                GetDynamicCollection(table.Code, model.PeriodId, model.ReferencePeriodId).DeleteMany(filter);
                return result;
            }

            var changes = Builders<BsonDocument>.Update.Unset(DynamicTitles.Temp);
            GetDynamicCollection(table.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(filter, changes);
            return null;
        }

        /// <summary>
        /// Each line is one row of ';'-separated values, positioned by field order. Order 1 reads
        /// index 0, so a line with fewer parts than a field's order throws and surfaces as 803.
        /// </summary>
        private Tuple<int?, string> ParseAndInsertRows(List<string> insertData, Table table, int periodId, int referencePeriodId)
        {
            var perCount = 100000;
            var rowCounts = insertData.Count;
            var stepCount = GetDataSegmentCount(rowCounts, perCount);

            for (var step = 1; step <= stepCount; step++)
            {
                var documents = new List<BsonDocument>();

                var realPerCount = step < stepCount || (rowCounts % perCount == 0)
                                       ? perCount
                                       : rowCounts % perCount;

                // Batching follows the same arithmetic as ValidateAndInsertRows: full batches of
                // 100000, with the remainder in the last step.
                for (var counter = 0; counter < realPerCount; counter++)
                {
                    var rowIndex = (step - 1) * perCount + counter;
                    var bsDoc = new BsonDocument();
                    var lineData = insertData[rowIndex].Split(';');
                    foreach (var field in table.Fields)
                    {
                        var value = lineData[field.Order - 1];
                        if (!value.IsBsonNull())
                        {
                            var convertError = value.CatchConvertingError(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(f => f.Value, f => f.Text));
                            if (!string.IsNullOrEmpty(convertError))
                            {
                                // The message carries the conversion error, the 1-based row and
                                // the field order. Rows from earlier batches are removed by the
                                // caller.
                                return new Tuple<int?, string>(803, string.Format("{0} ردیف {1} ستون {2}", convertError, rowIndex + 1, field.Order));
                            }

                            bsDoc.Add(new BsonElement(
                                string.Format(DynamicTitles.ValueChar, field.Order),
                                value.ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(f => f.Value, f => f.Text))));
                        }

                    }


                    // Unlike the file import, rows here are not required to contain a Code, even
                    // for expense-center tables.
                    bsDoc.Add(BuildPeriodIdElement(periodId));
                    bsDoc.Add(BuildStateTypeElement2(table.TableRole, bsDoc));
                    bsDoc.Add(BuildTempElement(true));
                    documents.Add(bsDoc);

                }
                if (CollectionHelpers.HasItems(documents))
                {
                    GetDynamicCollection(table.Code, periodId, referencePeriodId).InsertMany(documents);
                }
            }

            return null;
        }

        /// <summary>
        /// Roles other than expense center and indicator are always Complete. Those two roles are
        /// Complete only when their check key holds the BSON boolean true; otherwise, including
        /// when the key is absent, they get LackOfCompleteLastLevel. The value is stored as its
        /// integer.
        /// </summary>
        private BsonElement BuildStateTypeElement2(DynamicTableRole role, BsonDocument bsonDocument)
        {
            var state = StateType.Complete;
            switch (role)
            {
                case DynamicTableRole.ExpenseCenter:
                    state = bsonDocument.TryGetValue(DynamicTitles.CheckKeyLastLevel, out var checkKeyLastLevel) && (checkKeyLastLevel.Equals(BsonBoolean.True)) ? StateType.Complete : StateType.LackOfCompleteLastLevel;
                    break;
                case DynamicTableRole.Indicator:
                    state = bsonDocument.TryGetValue(DynamicTitles.CheckKeyIndicator, out var checkKeyIndicator) && (checkKeyIndicator.Equals(BsonBoolean.True)) ? StateType.Complete : StateType.LackOfCompleteLastLevel;
                    break;
            }

            return new BsonElement(DynamicTitles.StateType, (int)state);
        }


        public CommonResponse ChangeDataStateType(DynamicTableChangeStateModel model)
        {
            var response = new CommonResponse();
            var scheme = FindScheme(model.TableId, model.PeriodId, model.ReferencePeriodId);
            if (scheme == null)
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.RecordNotFound });
                return response;
            }

            // ObjectId.Parse throws on an id that is not a valid ObjectId string, before any
            // update is sent.
            var query = Builders<BsonDocument>.Filter.In(DynamicTitles.Id, model.IdList.Select(ObjectId.Parse));
            var updateCommands = Builders<BsonDocument>.Update.Set(DynamicTitles.StateType, model.StateType);
            // Sets the role's check key to match the new state, true only for Complete, so the
            // stored flag agrees with the rule BuildStateTypeElement2 applies on insert.
            switch (scheme.TableRole)
            {
                case DynamicTableRole.ExpenseCenter:
                    updateCommands = updateCommands.Set(DynamicTitles.CheckKeyLastLevel, model.StateType == StateType.Complete);
                    break;
                case DynamicTableRole.Indicator:
                    updateCommands = updateCommands.Set(DynamicTitles.CheckKeyIndicator, model.StateType == StateType.Complete);
                    break;
            }

            GetDynamicCollection(scheme.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(query, updateCommands);
            return response;
        }

        public ReturnModel<string> GetDynamicTableExcel(DynamicTableSearchModel model)
        {
            var scheme = FindScheme(model.TableId, model.PeriodId, model.ReferencePeriod);
            // A missing scheme yields null rather than an error response.
            if (scheme == null) return null;

            var filter = BuildPeriodIdFilter(model.PeriodId);

            // The search filter over the scheme's fields is combined with the period filter only
            // when one is built, so an empty search exports the whole period.
            var complexFilter = BuildSearchFilter(scheme.Fields, model.SimpleSearchKey);
            if (complexFilter != null)
                filter &= complexFilter;

            return WriteDynamicTableExcel(model, scheme, filter, model.Columns, model.PeriodId, model.ReferencePeriod);
        }
    }
}
