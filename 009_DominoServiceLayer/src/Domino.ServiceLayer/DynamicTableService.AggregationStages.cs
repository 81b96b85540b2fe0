/*
 * Extracts rows from a source table into a destination table as new rows, either grouped or simply
 * projected. RunSegmentedAggregation groups source rows by the destination keys in pages of up to
 * one million rows through AggregateAllSegments, numbers the rows with CompleteUniqueRows and
 * saves them in parallel 20000-row tasks. RunProjectedAggregation instead reads 20000-row pages
 * through GetExtractAggregationProjection and GetExtractedRows, then numbers and saves each page
 * in its own task. Both save through SaveAggregationRows, which may hide rows via ApplyRowState,
 * and both check whether the process status is still AtWork. Destination fields are named by their
 * order, and group accumulators carry the name k{order} until a project stage renames them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using System.Threading;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using MongoDB.Driver;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ViewModels.ViewModels;
using System.Threading.Tasks;
using MongoDB.Bson.Serialization;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region [ - Extract Aggregation - ]

        /// <summary>
        /// Builds a $group stage. Each destination key groups on the source field of the
        /// destination value that has the same field order, and each destination value gets an
        /// accumulator named k{order}. Example: a Sum with Value 7 into field 4 adds "k4": {
        /// "$sum": "$7" }. CountOfSourceRows adds 1 per row, and FieldOfSource and ValueOfSource
        /// sum the source field.
        /// </summary>
        private BsonDocument BuildGroupDocument(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var grouKeys = new BsonDocument();
            foreach (var key in aggregationProperties.DestinationKeys)
                if (!grouKeys.Contains($"k{key}"))
                    grouKeys.Add(new BsonElement(key.ToString(), $"${aggregationProperties.DestinationValues.FirstOrDefault(x => x.DestinationField == key)?.SourceField}"));

            var grouOperation = new BsonDocument
            {
                { "_id", grouKeys }
            };

            foreach (var field in aggregationProperties.DestinationValues)
            {
                switch (field.CalculationValueType)
                {
                    case CalculationValueType.CountOfSourceRows:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", new BsonDocument { { "$sum", 1 } }));
                        break;
                    case CalculationValueType.FieldOfSource:
                    case CalculationValueType.ValueOfSource:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", new BsonDocument { { "$sum", $"${field.SourceField}" } }));
                        break;
                    case CalculationValueType.Sum:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", new BsonDocument { { "$sum", $"${field.Value}" } }));
                        break;
                    case CalculationValueType.Average:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", new BsonDocument { { "$avg", $"${field.Value}" } }));
                        break;
                    case CalculationValueType.Min:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", FieldValueExpression(field.Value.ToString())));
                        break;
                    case CalculationValueType.Max:
                        grouOperation.Add(new BsonElement($"k{field.DestinationField}", FieldNegationExpression(field.Value.ToString())));
                        break;
                }
            }
            return new BsonDocument { { "$group", grouOperation } };
        }

        /// <summary>
        /// Builds the $project that reads a BuildGroupDocument result. Source and value fields come
        /// back from _id.{order}, cut to a character range when one is set, and computed values are
        /// renamed from k{order} to {order}, with the first entry kept for a repeated field.
        /// </summary>
        private BsonDocument BuildSetStage(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var projectOperation = new BsonDocument();

            foreach (var field in aggregationProperties.DestinationValues)
            {
                switch (field.CalculationValueType)
                {
                    case CalculationValueType.FieldOfSource:
                    case CalculationValueType.ValueOfSource:
                        var value = HasValueRange(field) ? BuildRangeExpression(field, $"_id.{field.DestinationField}") : (BsonValue)$"$_id.{field.DestinationField}";
                        projectOperation.Add(new BsonElement($"{field.DestinationField}", value));
                        break;
                    case CalculationValueType.CountOfSourceRows:
                    case CalculationValueType.Sum:
                    case CalculationValueType.Average:
                    case CalculationValueType.Min:
                    case CalculationValueType.Max:
                        if (!projectOperation.Any(x => x.Name == field.DestinationField.ToString()))
                            projectOperation.Add(new BsonElement(field.DestinationField.ToString(), $"$k{field.DestinationField}"));
                        break;
                }
            }

            return new BsonDocument { { "$project", projectOperation } };
        }

        /// <summary>
        /// Builds the $group used by AggregateAllSegments. Each key groups on its mapped source
        /// field; if no destination value maps the key, Convert.ToInt32(null) gives 0 and the key
        /// reads $0. Only FieldOfSource values get a k{order} accumulator, which sums the source
        /// field.
        /// </summary>
        private BsonDocument BuildKeyGroupDocument(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var keyValues = aggregationProperties.DestinationValues
                                    .Where(x => aggregationProperties.DestinationKeys.Contains(x.DestinationField))
                                    .ToList();

            var grouKeys = new BsonDocument();
            foreach (var key in aggregationProperties.DestinationKeys)
            {
                var sourceField = Convert.ToInt32(keyValues.FirstOrDefault(x => x.DestinationField == key)?.SourceField);
                grouKeys.Add(new BsonElement(key.ToString(), $"${sourceField}"));
            }

            var grouOperation = new BsonDocument
            {
                { "_id", grouKeys }
            };

            foreach (var field in aggregationProperties.DestinationValues)
            {
                if (field.CalculationValueType == CalculationValueType.FieldOfSource)
                    grouOperation.Add(new BsonElement($"k{field.DestinationField}", new BsonDocument { { "$sum", $"${field.SourceField}" } }));
            }

            return new BsonDocument { { "$group", grouOperation } };
        }

        /// <summary>
        /// Builds a $project, not a $match. Keys are read back from _id.{key}, and FieldOfSource
        /// values that are not keys are read from k{order}, cut to a range when one is set. _id is
        /// not excluded, so the group key stays in each row for the duplicate removal in
        /// AggregateAllSegments.
        /// </summary>
        private BsonDocument BuildMatchDocument(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var grouOperation = new BsonDocument();
            foreach (var key in aggregationProperties.DestinationKeys)
                grouOperation.Add(new BsonElement(key.ToString(), $"$_id.{key}"));

            foreach (var field in aggregationProperties.DestinationValues)
            {
                if (field.CalculationValueType == CalculationValueType.FieldOfSource && !aggregationProperties.DestinationKeys.Contains(field.DestinationField))
                {
                    var value = HasValueRange(field) ? BuildRangeExpression(field, $"k{field.DestinationField}") : (BsonValue)$"$k{field.DestinationField}";
                    grouOperation.Add(new BsonElement($"{field.DestinationField}", value));
                }
            }

            return new BsonDocument { { "$project", grouOperation } };
        }

        /// <summary>
        /// A range applies only to source and value fields whose ValueFrom and ValueTo are both
        /// above 0.
        /// </summary>
        private bool HasValueRange(DestinationValueProperty destinationValue)
        {
            if ((destinationValue.CalculationValueType == CalculationValueType.FieldOfSource || destinationValue.CalculationValueType == CalculationValueType.ValueOfSource)
                && destinationValue.ValueFrom > 0 && destinationValue.ValueTo > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Turns the 1-based inclusive range into $substr arguments, a 0-based start and a length.
        /// Example: ValueFrom 3 and ValueTo 6 give start 2 and length 4, which covers characters 3
        /// to 6. sourceField is a path without $, and the $ is added here.
        /// </summary>
        private BsonValue BuildRangeExpression(DestinationValueProperty destinationValue, object sourceField)
        {
            var startPosition = destinationValue.ValueFrom - 1;
            var charactersToRead = destinationValue.ValueTo - startPosition;

            var substrParameters = new BsonArray
            {
                $"${sourceField}",
                startPosition,
                charactersToRead
            };

            var amounPropertyFormula = new BsonDocument
            {
                { "$substr", substrParameters }
            };

            return amounPropertyFormula;
        }

        /// <summary>
        /// Prepares rows for saving. It removes _id, which holds the group key in aggregated rows,
        /// adds the document id, the New state and the document period, and fills the RowNumber and
        /// FixedNumber fields. The counter increases before use, so the first row gets startCounter
        /// + 1; RunProjectedAggregation passes segmentIndex * 20000, so segment index 2 starts at
        /// 40001. A null list does nothing, and a field missing from the destination table or a
        /// value that converts to null is skipped.
        /// </summary>
        public void CompleteUniqueRows(DynamicDocumentViewModel document, TableViewModel destinationTable, List<BsonDocument> rows, int startCounter = 0)
        {
            if (rows == null)
                return;

            var destinationValueFields = document.AggregationProperties().DestinationValues.Where(x => x.CalculationValueType == CalculationValueType.RowNumber || x.CalculationValueType == CalculationValueType.FixedNumber).ToList();

            var counter = startCounter;
            foreach (var row in rows)
            {
                counter++;
                row.Remove("_id");
                row.Add(BuildDocumentIdElement(document.Id));
                row.Add(BuildStateTypeElement(StateType.New));
                row.Add(BuildPeriodIdElement(document.PeriodId));
                foreach (var filedValues in destinationValueFields)
                {
                    var destinationField = destinationTable.Fields.FirstOrDefault(x => x.Order == filedValues.DestinationField);
                    if (destinationField != null)
                    {
                        bool setField = false;
                        BsonValue value = BsonNull.Value;
                        switch (filedValues.CalculationValueType)
                        {
                            case CalculationValueType.RowNumber:
                                value = counter.CheckToBsonValue(destinationField.DataType, destinationField.DataFormat);
                                setField = true;
                                break;

                            case CalculationValueType.FixedNumber:
                                value = filedValues.Value.CheckToBsonValue(destinationField.DataType, destinationField.DataFormat);
                                setField = true;
                                break;
                        }
                        if (setField && value != BsonNull.Value)
                            row.Add(new BsonElement($"{filedValues.DestinationField}", value));
                    }
                }
            }
        }

        /// <summary>
        /// Applies the row state and saves the rows, returning null on success. On any failure, it
        /// logs the table and period and returns a CancelCalculationDueToUpdateError message with
        /// the document title as its key value.
        /// </summary>
        public ErrorMessage SaveAggregationRows(List<BsonDocument> destRows, TableViewModel destinationTable, int periodId, string documentTitle)
        {
            return ExecuteHandler.TryExecute(() =>
            {
                ApplyRowState(destinationTable, destRows);

                SaveRows(destRows, destinationTable);

                return (ErrorMessage)null;
            }, () =>
            {
                // ثبت خطا در گزارش رویدادهای برنامه
                Domino.Utility.Helper.Logger.WriteEntry(nameof(SaveAggregationRows),
                    $"خطا در زمان استخراج داده های فعالیت {documentTitle} اسناد {destinationTable.Name}",
                    $"TableId: {destinationTable.Id}, PeriodId: {periodId}",
                    "(ServiceLayer => BaseMongoStoredService => SaveAggregationRows [Code = 2 error];)");

                return new ErrorMessage { Code = Domino.CommonResource.Constants.ErrorCodes.CancelCalculationDueToUpdateError, KeyValues = { new KeyValuePair { Key = KeysTitle.DocumentTitle, Value = documentTitle } } };
            });
        }

        /// <summary>
        /// تنظیم حالت سند
        /// </summary>
        /// <param name="destinationTable"></param>
        /// <param name="rows"></param>
        private void ApplyRowState(TableViewModel destinationTable, List<BsonDocument> rows)
        {
            // Only Composit, Hybrid and RemoteSegment tables are checked; rows of other roles keep
            // the New state.
            var mustSetState = new List<DynamicTableRole> { DynamicTableRole.Composit, DynamicTableRole.Hybrid, DynamicTableRole.RemoteSegment };

            if (!mustSetState.Contains(destinationTable.TableRole))
                return;

            var firstRow = rows.FirstOrDefault();
            // Composit tables read _dmsIsFinal, and the other two roles read _dmsIsGlobal. Only
            // the first row is checked; when its flag is false, every row in the batch is set to
            // Hidden.
            var fieldNameForAcceptState = destinationTable.TableRole == DynamicTableRole.Composit ? "_dmsIsFinal" : "_dmsIsGlobal";
            BsonValue bsonValue;
            if (firstRow.TryGetValue(fieldNameForAcceptState, out bsonValue) &&
                bsonValue == new BsonBoolean(false))
            {
                foreach (var row in rows)
                {
                    row.SetElement(BuildStateTypeElement(StateType.Hidden));
                }
            }
        }

        /// <summary>
        /// Aggregates the whole matched source into memory, numbers all rows once starting from 1,
        /// and then saves them. Nothing is saved if the process is no longer AtWork at that point.
        /// </summary>
        private void RunSegmentedAggregation(CalculateAggregationModel model, ProcessingUpdateModel processModel)
        {
            var document = model.Document;
            var sourceTable = model.SourceTable;

            var matchOperation = GetAggregationSourceFilter(document, sourceTable, model.SourcePeriodId.Value);
            var documentMatchedCount = GetMatchedCount(model.SourceTable.Code, model.SourcePeriodId.Value, model.SourcePeriodReferencePeriodId.Value, matchOperation);

            var destinationRows = AggregateAllSegments(model, matchOperation, documentMatchedCount, processModel);

            CompleteUniqueRows(model.Document, model.DestinationTable, destinationRows);

            if (processService.GetProcessStatus(processModel.Id) != ProcessStatus.AtWork)
                return;

            #region [ - Save Rows - ]

            // Progress is updated each time another 1 / (Share / 2) of the rows has been saved.
            // Example: 100000 rows and Share 10 give saveStep 20000, five save tasks, and an
            // update after each one. With fewer rows than Share / 2, saveStep is 0, so every
            // finished task triggers an update.
            var saveSegmentsLimit = processModel.Share / 2;
            saveSegmentsLimit = saveSegmentsLimit == 0 ? 1 : saveSegmentsLimit;
            int saveStep = destinationRows.Count / saveSegmentsLimit;
            int segmentStepNo = 0;
            int saveNextStep = segmentStepNo + saveStep;
            var saveSegmentSize = 20000;
            var saveDataSegment = GetDataSegmentCount(destinationRows.Count, saveSegmentSize);

            var saveSegments = new List<Task>();
            var lockObject = new object();
            var cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            for (int i = 0; i < saveDataSegment; i++)
            {
                var actionStep = i + 1;
                // This equals i * saveSegmentSize.
                var fromIndex = (actionStep == 1) ? 0 : ((actionStep - 1) * saveSegmentSize);

                var segment = new Task((j) =>
                {
                    // A task that finds the process no longer AtWork cancels the shared token and
                    // throws before saving; tasks that check the token afterwards throw as well.
                    if (processService.GetProcessStatus(processModel.Id) != ProcessStatus.AtWork)
                        cancellationTokenSource.Cancel();

                    token.ThrowIfCancellationRequested();

                    var partOfData = destinationRows.Skip(fromIndex).Take(saveSegmentSize).ToList();

                    var error = SaveAggregationRows(partOfData, model.DestinationTable, model.Document.PeriodId, model.Document.Title);

                    // Errors and progress share one lock. A failed save is recorded, and its rows
                    // do not count toward progress.
                    lock (lockObject)
                    {
                        if (error != null)
                        {
                            processModel.Output.Errors.Add(error);
                            return;
                        }
                        segmentStepNo = segmentStepNo + partOfData.Count;
                        if (segmentStepNo >= saveNextStep)
                        {
                            processService.UpdateProcess(processModel);
                            saveNextStep = saveNextStep + saveStep;
                        }
                    }
                }, i, token);
                saveSegments.Add(segment);
            }

            // Tasks are started only after all of them are created. A failure or cancellation
            // while waiting is written to the console, and the method returns.
            ExecuteHandler.TryExecute(() =>
            {
                saveSegments.ForEach(x => x.Start());
                Task.WaitAll(saveSegments.ToArray());
            }, () =>
            {
                Console.WriteLine("Aggregation was canceled!");
            });

            #endregion [ - Save Rows - ]
        }

        /// <summary>
        /// Runs match, skip, limit, group and project over pages of up to one million source rows
        /// and concatenates the grouped rows. Grouping happens per page, so a key found in several
        /// pages yields several rows; DistinctBy on _id then leaves one row per key. Progress is
        /// updated every step pages, where step = pages / (Share / 2), with a minimum of 1.
        /// </summary>
        private List<BsonDocument> AggregateAllSegments(CalculateAggregationModel document, BsonDocument match, long matchCount, ProcessingUpdateModel processModel)
        {
            List<BsonDocument> rows = new List<BsonDocument>();

            var limit = 1000000;
            var dataSegment = GetDataSegmentCount(matchCount, limit);

            var segmentsLimit = processModel.Share / 2;
            segmentsLimit = segmentsLimit == 0 ? 1 : segmentsLimit;

            int segmentStepNo = 0;
            int step = (dataSegment / segmentsLimit) <= 0 ? 1 : (dataSegment / segmentsLimit);
            int nextStep = segmentStepNo + step;

            var groupOperation = BuildKeyGroupDocument(document.Document);
            var projectOperation = BuildMatchDocument(document.Document);

            var limitOperation = BuildLimitElement(limit);

            for (int i = 0; i < dataSegment; i++)
            {
                segmentStepNo++;

                var currentSkip = i + 1;
                // Page numbers passed to BuildSkipElement are 1-based, as in GetExtractedRows.
                var skipOperation = BuildSkipElement(currentSkip, limit);

                BsonDocument[] pipeline = new BsonDocument[] { match, skipOperation, limitOperation, groupOperation, projectOperation };

                var aggregationData = GetDynamicCollection(document.SourceTable.Code, document.SourcePeriodId.Value, document.SourcePeriodReferencePeriodId.Value).Aggregate<BsonDocument>(pipeline,
                    new AggregateOptions { AllowDiskUse = true }).ToList();

                rows.AddRange(aggregationData);

                if (segmentStepNo == nextStep)
                {
                    processService.UpdateProcess(processModel);
                    nextStep = nextStep + step;
                }
            }

            return rows.DistinctBy(x => x.GetValue("_id")).ToList();
        }

        /// <summary>
        /// Copies projected source rows without grouping: each 20000-row page is read, numbered and
        /// saved in its own task. A Share of 0 is raised to 1 on the process model itself, and
        /// progress is updated each time another count / Share rows have been read. Example: 100000
        /// rows and Share 5 give an update after every 20000 rows.
        /// </summary>
        private void RunProjectedAggregation(CalculateAggregationModel model, ProcessingUpdateModel processModel)
        {
            var document = model.Document;
            var sourceTable = model.SourceTable;

            var match = GetAggregationSourceFilter(document, sourceTable, model.SourcePeriodId.Value);
            var documentMatchedCount = GetMatchedCount(model.SourceTable.Code, model.SourcePeriodId.Value, model.SourcePeriodReferencePeriodId.Value, match);

            var projection = GetExtractAggregationProjection(model.Document);

            if (processService.GetProcessStatus(processModel.Id) != ProcessStatus.AtWork)
                return;

            processModel.Share = processModel.Share == 0 ? 1 : processModel.Share;

            long segmentLimit = documentMatchedCount / processModel.Share;
            long segmentoffset = 0;
            long documentCount = segmentLimit + segmentoffset;
            int dataSegmentSize = 20000;

            int dataSegment = GetDataSegmentCount(documentMatchedCount, dataSegmentSize);

            var lockObject = new object();
            var dataSegments = new List<Task>();
            var cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            for (int i = 0; i < dataSegment; i++)
            {
                var segment = new Task((j) =>
                {
                    int segmentIndex = (int)j;
                    var rows = GetExtractedRows(model.SourceTable.Code, model.SourcePeriodId.Value, model.SourcePeriodReferencePeriodId.Value,
                        match, projection, segmentIndex + 1, dataSegmentSize);
                    // Progress is counted before the cancellation check, so a task that finds the
                    // process stopped still counts its rows but saves nothing.
                    if (processService.GetProcessStatus(processModel.Id) != ProcessStatus.AtWork)
                        cancellationTokenSource.Cancel();

                    lock (lockObject)
                    {
                        segmentoffset = segmentoffset + rows.Count;
                        if (segmentoffset >= documentCount)
                        {
                            processService.UpdateProcess(processModel);
                            documentCount = documentCount + segmentLimit;
                        }
                    }

                    token.ThrowIfCancellationRequested();

                    // Row numbers continue across pages based on the page index, so they do not
                    // depend on the order in which tasks run.
                    CompleteUniqueRows(model.Document, model.DestinationTable, rows, segmentIndex * dataSegmentSize);
                    var error = SaveAggregationRows(rows, model.DestinationTable, model.Document.PeriodId, model.Document.Title);
                    if (error != null)
                        lock (lockObject)
                            processModel.Output.Errors.Add(error);
                }, i, token);
                dataSegments.Add(segment);
            }

            ExecuteHandler.TryExecute(() =>
            {
                dataSegments.ForEach(x => x.Start());
                Task.WaitAll(dataSegments.ToArray());
            }, () =>
            {
                Console.WriteLine("Aggregation was canceled!");
            });
        }

        #endregion [ - Extract Aggregation - ]

        /// <summary>
        /// Builds a $project without _id that copies each FieldOfSource source field under its
        /// destination order, cut to a character range when one is set. A repeated destination
        /// field keeps the first mapping. Example: source field 7 into field 4 gives "4": "$7".
        /// </summary>
        public MongoDB.Bson.BsonDocument GetExtractAggregationProjection(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var projection = new BsonDocument { { "_id", 0 } };
            BsonElement element;

            foreach (var field in aggregationProperties.DestinationValues)
            {
                if (field.CalculationValueType == CalculationValueType.FieldOfSource && !projection.TryGetElement($"{field.DestinationField}", out element))
                {
                    var value = HasValueRange(field) ? BuildRangeExpression(field, $"{field.SourceField}") : (BsonValue)$"${field.SourceField}";
                    projection.Add(new BsonElement($"{field.DestinationField}", value));
                }
            }

            return new MongoDB.Bson.BsonDocument { { "$project", projection } };
        }

        /// <summary>
        /// Reads one page of matched source rows. segmentNumber is 1-based and goes with
        /// segmentSize to BuildSkipElement, the limit caps the page size, and the projection shapes
        /// each row. The whole page is loaded into a list.
        /// </summary>
        public List<BsonDocument> GetExtractedRows(int sourceTableCode, int periodId, int referencePeriodId,
            BsonDocument sourceMatch, BsonDocument projection, int segmentNumber, int segmentSize)
        {
            BsonDocument skipOperation = BuildSkipElement(segmentNumber, segmentSize);
            BsonDocument limitOperation = BuildLimitElement(segmentSize);

            BsonDocument[] pipeline = new BsonDocument[] { sourceMatch, skipOperation, limitOperation, projection };

            var aggregationData = GetDynamicCollection(sourceTableCode, periodId, referencePeriodId).Aggregate<BsonDocument>(pipeline, new AggregateOptions { AllowDiskUse = true });

            return aggregationData.ToList();
        }
    }
}
