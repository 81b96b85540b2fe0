/*
 * Computes aggregation results for a dynamic document and writes them into destination rows of a
 * MongoDB collection. RunCalculation groups the source table's matching rows by the keys of the
 * Equal conditions and groups the calculation table by the same key names. It then pairs groups
 * whose keys are equal and turns each pair into an UpdateMany over the source group's row ids.
 * Between phases it checks the process status through processService, reports progress, and stops
 * once the process is no longer in progress. The write models are split into batches of 5000, and
 * each batch is handed to ProcessDirectBulkUpdate by its own task.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.FileStorage;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Builds one update for a destination row. It records the destination field list as a JSON
        /// string and the document id, then adds a $set for each destination value that
        /// GetDestinationValue resolves from the source row, first calculation row or group result.
        /// </summary>
        public UpdateDefinition<BsonDocument> GetDestinationUpdate(DynamicDocumentViewModel document,
            TableViewModel destTable,
            BsonDocument sourceRow,
            BsonDocument calcFirstRow = null,
            BsonDocument calcGroupResult = null)
        {
            var aggregationProperties = document.AggregationProperties();
            var updatedFields =
                aggregationProperties.DestinationValues.Select(dv => dv.DestinationField).ToList();
            // Both markers are set even when no destination value resolves, so the update
            // definition is never empty.
            var update = Builders<BsonDocument>.Update
                .Set(DynamicTitles.UpdatedFields, JsonConvert.SerializeObject(updatedFields))
                .Set(DynamicTitles.DocumentId, document.Id);

            foreach (var destinationValueProperty in aggregationProperties.DestinationValues)
            {
                var destValue = GetDestinationValue(destinationValueProperty, destTable, sourceRow, calcFirstRow, calcGroupResult);
                // A null tuple adds no $set for this field, so the field keeps whatever value it
                // already holds.
                if (destValue != null)
                {
                    update = update.Set($"{destinationValueProperty.DestinationField}", destValue.Item1);
                    if (destValue.Item2)
                    {
                        //If the value was actually set then we want to clear the empty state. Otherwise, the state might be not completed or not specific.
                        update = update.Set(DynamicTitles.StateType, (int)StateType.NotSet);
                    }
                }
            }
            return update;
        }

        /// <summary>
        /// Update fields that being used in destination part of aggregation
        /// </summary>
        public ErrorMessage UpdateAggregationDestinationFields(int tableCode, int periodId, int referencePeriodId, List<WriteModel<BsonDocument>> updates, string documentTitle)
        {
            // Writes the whole batch to the collection chosen by table code and both period ids.
            // The null from the success path means no error; the second delegate builds the error
            // that carries the document title.
            return ExecuteHandler.TryExecute(() =>
            {
                var sourceCollection = GetDynamicCollection(tableCode, periodId, referencePeriodId);
                var result = sourceCollection.BulkWrite(updates);
                // ModifiedCount counts only documents whose values actually changed, so matched
                // rows that already held the same values are not in this figure.
                WriteSimpleLogs(LogCategory.SqlPerformance, $"Updated {result.ModifiedCount} Rows on Document_{tableCode}_{periodId}_{referencePeriodId}");

                return (ErrorMessage)null;
            },
            () => new ErrorMessage
            {
                Code = ErrorCodes.CancelCalculationDueToUpdateError,
                KeyValues = { new KeyValuePair { Key = KeysTitle.DocumentTitle, Value = documentTitle } }
            });
        }

        #region CalculateAggregation - group by

        /// <summary>
        /// Runs the grouped calculation in three phases: source load, calculation load and update
        /// building. Before each phase it checks that the process is still InProgress, and it
        /// reports progress after each load. Reference field codes of 0 are dropped and duplicates
        /// removed, so each code yields a single $first in the calculation grouping.
        /// </summary>
        private void RunCalculation(CalculateAggregationModel model,
            ProcessingUpdateModel processUpdateModel)
        {
            var aggregationProperties = model.Document.AggregationProperties();
            var conditionSet = conditionTranslator.GetConditionPresentationForm(aggregationProperties.CalculationTableCondition);
            var referenceFields = aggregationProperties.DestinationValues.Where(dc => dc.ReferenceField != 0)
                .Select(dv => dv.ReferenceField).Distinct().ToList();

            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                return;
            var sourceRows = LoadSourceRows(model, conditionSet.ConditionSets);
            processService.UpdateProcess(processUpdateModel);

            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                return;
            var sourceColumns = LoadCalculationRows(model, conditionSet.ConditionSets, referenceFields);
            processService.UpdateProcess(processUpdateModel);

            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                return;
            var updates = BuildWriteModels(model, processUpdateModel, sourceRows, sourceColumns, referenceFields);
            // No updates result when the source is empty, no calculation groups exist, or no keys
            // matched.
            if (updates.Count <= 0)
                return;
            // The thread count uses the same (Share - 2) / 2 split as BuildWriteModels. For a
            // Share of 12 this gives 5 threads, and a Share of 2 or 3 gives 0, which
            // ExecuteBulkWrites raises to 1.
            ExecuteBulkWrites(model, processUpdateModel, updates, (processUpdateModel.Share - 2) / 2, 5000);
        }

        /// <summary>
        /// Splits the updates into consecutive batches of bulkUpdateCount and creates one unstarted
        /// task per batch. Parallel.ForEach then starts the tasks, with at most threadCount
        /// iterations running at once.
        /// </summary>
        private void ExecuteBulkWrites(CalculateAggregationModel model, ProcessingUpdateModel processUpdateModel,
            List<WriteModel<BsonDocument>> updates, int threadCount, int bulkUpdateCount)
        {
            // ParallelOptions rejects a MaxDegreeOfParallelism of 0, so a zero count is raised to
            // 1.
            threadCount = threadCount == 0 ? 1 : threadCount;
            var remainedSegment = updates.Count / threadCount;
            var tempRemainedSegment = remainedSegment;
            var remainedBulkUpdates = default(int);
            int currentSegment;

            int totalSegmentCount = GetDataSegmentCount(updates.Count, bulkUpdateCount);
            var tasks = new List<Task>();
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            for (currentSegment = 0; currentSegment < totalSegmentCount; currentSegment++)
            {
                // This copy of the loop index is passed as the task's state object, so each task
                // sees its own index and not the shared loop variable.
                int indexOfCurrentSegment = currentSegment;
                var sectionNumber = indexOfCurrentSegment + 1;

                // Both branches equal currentSegment * bulkUpdateCount. With 5000 per batch, the
                // batch at index 2 starts at 10000 and takes items 10000 to 14999.
                var startPosition = sectionNumber == 1 ? 0 : ((sectionNumber - 1) * bulkUpdateCount);
                var task = new Task((indexOfTask) =>
                {
                    var indexOfCurrentTask = (int)indexOfTask;
                    // Skip and Take run inside the task, so each task materialises only its own
                    // slice. The last slice may be shorter than bulkUpdateCount.
                    var writeModels = updates.Skip(startPosition).Take(bulkUpdateCount).ToList();
                    var count =
                        ExecuteHandler.TryExecute(() => ProcessDirectBulkUpdate(writeModels, model.DestinationTable.Code, model.Document.PeriodId,
                            model.ReferencePeriodId, indexOfCurrentTask, threadCount));
                }, indexOfCurrentSegment, token);
                tasks.Add(task);
            }

            ExecuteHandler.TryExecute(() =>
            {
                Parallel.ForEach(tasks, new ParallelOptions
                {
                    MaxDegreeOfParallelism = threadCount,
                },
                task =>
                {
                    // Each task was created unstarted, so this call is what begins its batch.
                    task.Start();
                });
            },
            () =>
            {
            });
        }

        /// <summary>
        /// Pairs each source group with the calculation group that has an equal _id and turns the
        /// pair into an UpdateMany over the source group's row ids. A source row is skipped when it
        /// has no _id, has no matching calculation group or has no Data.
        /// </summary>
        private List<WriteModel<BsonDocument>> BuildWriteModels(CalculateAggregationModel model, ProcessingUpdateModel processUpdateModel,
            List<BsonDocument> sourceRows, List<BsonDocument> calculationRows, List<int> referenceFields)
        {
            var updatedFields = model.Document.AggregationProperties().DestinationValues
                .Select(dv => dv.DestinationField).ToList();
            var allProcessesShare = (processUpdateModel.Share - 2) / 2; //Subtract 2 because of GetConditionPresentationForm, ToList
            allProcessesShare = allProcessesShare == 0 ? 1 : allProcessesShare;
            // This sets the spacing between progress checkpoints. With a Share of 12 the divisor
            // is 5, so 1000 source rows report after rows 200, 400, 600, 800 and 1000. With fewer
            // rows than the divisor the spacing is 0, and since the counter starts at 1, no
            // checkpoint is reached.
            var remainedSegment = sourceRows.Count / allProcessesShare;
            var tempRemainedSegment = remainedSegment;
            var currentCalculatedRowIndex = 0;

            var updates = new List<WriteModel<BsonDocument>>();
            foreach (var sourceRow in sourceRows)
            {
                // With no calculation groups nothing can match, so the loop ends and returns an
                // empty list.
                if (calculationRows.Count <= 0)
                    break;

                // The counter advances for every source row visited, including rows skipped
                // further down.
                currentCalculatedRowIndex++;
                BsonValue referenceObject;
                if (sourceRow.TryGetValue(DynamicTitles.Id, out referenceObject))
                {
                    // Both _id values are documents keyed by the Equal-condition right sides.
                    // BuildSourceMatchListForGroupBy and BuildConditionDocument build them in the
                    // same condition order, so equal documents mean the two groups share key
                    // values. A calculation row without _id compares as BsonNull.
                    var calcFirstRow = calculationRows.FirstOrDefault(row => row.GetValue(DynamicTitles.Id, BsonNull.Value).Equals(referenceObject));
                    if (calcFirstRow == null)
                        continue;
                    var filter = BuildIdFilter(sourceRow);
                    if (filter == null)
                        continue;
                    var update = BuildUpdateDefinition(model, calcFirstRow, referenceFields, updatedFields);
                    // UpdateMany is used because the filter covers every row id collected into the
                    // source group.
                    var update1 = new UpdateManyModel<BsonDocument>(filter, update);
                    updates.Add(update1);
                    if (currentCalculatedRowIndex == tempRemainedSegment)
                    {
                        // If the process has left InProgress, the updates built so far are
                        // returned and no further source rows are processed.
                        if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                            return updates;
                        processService.UpdateProcess(processUpdateModel);
                        tempRemainedSegment += remainedSegment;
                    }
                }
            }
            return updates;
        }

        /// <summary>
        /// Runs a three-stage pipeline on the source collection. The stages are the filter from
        /// GetAggregationSourceFilter, a $group by the Equal-condition keys that collects row ids,
        /// and a $project that lifts the keys out of _id. SourcePeriodId and its reference period
        /// must have values, because .Value throws InvalidOperationException otherwise.
        /// </summary>
        private List<BsonDocument> LoadSourceRows(CalculateAggregationModel model, List<ConditionSet> conditionSets)
        {
            var sourceTable = model.SourceTable;
            var sourceFilter = GetAggregationSourceFilter(model.Document, sourceTable, model.SourcePeriodId.Value);
            var matchingCriteria = BuildSourceMatchListForGroupBy(conditionSets);
            var limits = BuildSourceParameterList(conditionSets);
            BsonDocument[] sourcePipeline = { sourceFilter, matchingCriteria, limits };
            // AllowDiskUse lets the $group stage use temporary files rather than fail at the
            // server's per-stage memory limit on large tables.
            var sourceResults = GetDynamicCollection(sourceTable.Code, model.SourcePeriodId.Value, model.SourcePeriodReferencePeriodId.Value).Aggregate<BsonDocument>(sourcePipeline, new AggregateOptions
            {
                AllowDiskUse = true
            }).ToList();
            return sourceResults;
        }

        /// <summary>
        /// Builds the $group stage. Its _id holds one entry per distinct RightSidePhrase of the
        /// Equal conditions, each read from the source field of the same name. Data gathers the
        /// RowId of every row in the group through the accumulator named by
        /// GetDynamicPropertyValue. For right sides F3 and F7 the key is {F3: "$F3", F7: "$F7"}.
        /// With no Equal conditions the key is an empty document, so all rows fall into one group.
        /// </summary>
        private BsonDocument BuildSourceMatchListForGroupBy(List<ConditionSet> conditionSets)
        {
            BsonDocument matchFilterItems = new BsonDocument();
            foreach (var conditionSet in conditionSets.Where(cs => cs.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal))
            {
                // A repeated right side is skipped because adding a second element with the same
                // name to a BsonDocument throws.
                if (!matchFilterItems.Any(item => item.Name == conditionSet.RightSidePhrase))
                    matchFilterItems.Add(new BsonElement(conditionSet.RightSidePhrase, $"${conditionSet.RightSidePhrase}"));
            }
            var data = new BsonElement(DynamicTitles.Data, new BsonDocument()
            {
                {
                    GetDynamicPropertyValue(AggregationSingleCalculations.Push),
                    new BsonDocument() { { DynamicTitles.RowId, $"${DynamicTitles.RowId}" } }
                }
            });
            return new BsonDocument()
            {
                {
                    "$group",
                    new BsonDocument()
                    {
                        {DynamicTitles.Id, matchFilterItems},
                        data
                    }
                }
            };
        }

        /// <summary>
        /// Builds the $project stage. It keeps _id and Data and copies each group key to a
        /// top-level field of the same name, read from the matching path inside _id.
        /// </summary>
        private BsonDocument BuildSourceParameterList(List<ConditionSet> conditionSets)
        {
            BsonDocument projectFilterItems = new BsonDocument { { DynamicTitles.Id, 1 }, { DynamicTitles.Data, 1 } };
            foreach (var conditionSet in conditionSets.Where(cs => cs.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal))
            {
                if (!projectFilterItems.Any(item => item.Name == conditionSet.RightSidePhrase))
                    projectFilterItems.Add(new BsonElement(conditionSet.RightSidePhrase, $"$_id.{conditionSet.RightSidePhrase}"));
            }

            return new BsonDocument { { "$project", projectFilterItems } };
        }

        /// <summary>
        /// Runs the calculation pipeline over the collection for the calculation period: a $match
        /// on period, state and Equal conditions, then a $group on the same key names as the
        /// source. CalculationPeriodId and its reference period must have values.
        /// </summary>
        private List<BsonDocument> LoadCalculationRows(CalculateAggregationModel model, List<ConditionSet> conditionSets,
            List<int> referenceFields)
        {
            BsonDocument calculationMatchList = BuildCalculationMatch(conditionSets, model.CalculationTable,
                model.CalculationPeriodId.Value);
            BsonDocument fieldsList = BuildConditionDocument(conditionSets, referenceFields);
            BsonDocument[] calcPipeline = { calculationMatchList, fieldsList };
            return GetDynamicCollection(model.CalculationTable.Code, model.CalculationPeriodId.Value, model.CalculationPeriodReferencePeriodId.Value).Aggregate<BsonDocument>(calcPipeline, new AggregateOptions
            {
                AllowDiskUse = true
            }).ToList();
        }

        /// <summary>
        /// Builds a $match for completed rows of one period, plus match phrases for the Equal
        /// conditions over the given table's fields. The period is the aggregation's
        /// CalculationPeriodId when it is set and nonzero, otherwise the document's own period. For
        /// example, with CalculationPeriodId 0 or null and a document period of 7, the match uses
        /// 7.
        /// </summary>
        private BsonDocument BuildDestinationMatch(DynamicDocumentViewModel document, List<ConditionSet> conditionSets,
            TableViewModel table)
        {
            var aggregationProperties = document.AggregationProperties();
            var periodId = aggregationProperties.CalculationPeriodId.HasValue && aggregationProperties.CalculationPeriodId.Value != 0
                ? aggregationProperties.CalculationPeriodId.Value
                : document.PeriodId;
            // Here Temp must be present and equal to false, because $eq false does not match rows
            // lacking the field; BuildCalculationMatch instead requires Temp to be absent.
            var defaultConditionList = new List<BsonDocument> {
                new BsonDocument(BuildPeriodIdElement(periodId)),
                new BsonDocument(BuildStateTypeElement(StateType.Completed)),
                new BsonDocument()
                {
                    {
                        DynamicTitles.Temp, new BsonDocument()
                        {
                            {"$eq" , false}
                        }
                    }
                }
            };
            if (conditionSets.Any(conditionSet => conditionSet.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal))
            {
                conditionTranslator.TurnConditionSetsToMatchPhrases(conditionSets.Where(conditionSet => conditionSet.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal).ToList(), table.Fields).ForEach((v =>
                {
                    defaultConditionList.Add(v);
                }));
            }

            return new BsonDocument
            {
                {
                    "$match", AllExpression(defaultConditionList)
                }
            };
        }

        /// <summary>
        /// Has the same shape as BuildDestinationMatch, except that the period is passed in, Temp
        /// must be absent, and Equal conditions whose right side is of type SelfColumns are left
        /// out.
        /// </summary>
        private BsonDocument BuildCalculationMatch(List<ConditionSet> conditionSets,
            TableViewModel calculationTable, int documentPeriodId)
        {
            var defaultConditionList = new List<BsonDocument> {
                new BsonDocument(BuildPeriodIdElement(documentPeriodId)),
                new BsonDocument(BuildStateTypeElement(StateType.Completed)),
                new BsonDocument()
                {
                    {
                        DynamicTitles.Temp, new BsonDocument()
                        {
                            {"$exists" , false}
                        }
                    }
                }
            };
            if (conditionSets.Any(conditionSet => conditionSet.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal))
            {
                // Conditions are translated against the calculation table's fields, and
                // AllExpression then joins them with the three default conditions.
                conditionTranslator.TurnConditionSetsToMatchPhrases(conditionSets.Where(conditionSet => conditionSet.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal && conditionSet.RightSidePhraseType != Domino.CommonResource.Enums.DynaimcTableEnums.DocumentConditionalPhraseType.SelfColumns).ToList(), calculationTable.Fields).ForEach((v =>
                {
                    defaultConditionList.Add(v);
                }));
            }

            var matchList = new BsonDocument
            {
                {
                    "$match", AllExpression(defaultConditionList)
                }
            };
            return matchList;
        }

        /// <summary>
        /// Builds the calculation $group. Its _id uses the same key names as the source grouping
        /// but reads each value from the condition's left-side field, which lets BuildWriteModels
        /// compare the two _ids. For example, left C2 with right F3 gives {F3: "$C2"} here against
        /// {F3: "$F3"} on the source side. Each reference field adds a $first accumulator, whose
        /// output name and input path come from the FirstNeededIndex and Single format strings.
        /// </summary>
        private BsonDocument BuildConditionDocument(List<ConditionSet> conditionSets, List<int> referenceFields)
        {
            BsonDocument data = new BsonDocument();
            foreach (var conditionSet in conditionSets.Where(cs => cs.ConditionalOperator == Domino.CommonResource.Enums.DynamicConditionalOperator.Equal))
            {
                // For a repeated right side only the first left side is kept, which matches the
                // single entry per right side in the source key.
                if (!data.Any(item => item.Name == conditionSet.RightSidePhrase))
                    data.Add(new BsonElement(conditionSet.RightSidePhrase, $"${conditionSet.LeftSidePhrase}"));
            }

            BsonDocument fieldsFilterItems = new BsonDocument { { DynamicTitles.Id, data } };
            foreach (var referenceField in referenceFields)
            {
                fieldsFilterItems.Add(new BsonElement(string.Format(DynamicTitles.FirstNeededIndex, referenceField), new BsonDocument { { "$first", string.Format(DynamicTitles.Single, referenceField) } }));
            }
            var fieldsList = new BsonDocument
            {
                {
                    "$group", fieldsFilterItems
                }
            };
            return fieldsList;
        }

        /// <summary>
        /// Turns a source group's Data array into an _id $in filter over its row ids. It returns
        /// null when the group has no Data. The As accessors throw InvalidCastException if Data is
        /// not an array or a RowId is not an ObjectId. Items without a RowId are skipped, and an
        /// empty id list yields an $in that matches no rows.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildIdFilter(BsonDocument sourceRow)
        {
            BsonValue data;
            if (!sourceRow.TryGetValue(DynamicTitles.Data, out data))
                return null;

            var rowIds = new List<ObjectId>();
            BsonValue rowId;
            foreach (var item in data.AsBsonArray)
            {
                if (item.AsBsonDocument.TryGetValue(DynamicTitles.RowId, out rowId))
                    rowIds.Add(rowId.AsObjectId);
            }
            return Builders<BsonDocument>.Filter.In<ObjectId>(DynamicTitles.Id, rowIds);
        }

        /// <summary>
        /// Builds the same $set list as GetDestinationUpdate, but for a calculation group. The
        /// group is first reduced by ExtractFirstCalculationRow over the reference fields, and
        /// GetDestinationValue receives neither a source row nor a group result.
        /// </summary>
        private UpdateDefinition<BsonDocument> BuildUpdateDefinition(CalculateAggregationModel model, BsonDocument calculationRow,
            List<int> referenceFields, List<int> updatedFields)
        {
            var aggregationProperties = model.Document.AggregationProperties();
            var update = Builders<BsonDocument>.Update
                .Set(DynamicTitles.UpdatedFields, JsonConvert.SerializeObject(updatedFields))
                .Set(DynamicTitles.DocumentId, model.Document.Id);
            var calcFirstRow = ExtractFirstCalculationRow(calculationRow, referenceFields);

            foreach (var destinationValueProperty in aggregationProperties.DestinationValues)
            {
                var destValue = GetDestinationValue(destinationValueProperty, model.DestinationTable, null, calcFirstRow, null);
                if (destValue != null)
                {
                    update = update.Set($"{destinationValueProperty.DestinationField}", destValue.Item1);
                    if (destValue.Item2)
                    {
                        //If the value was actually set then we want to clear the empty state. Otherwise, the state might be not completed or not specific.
                        update = update.Set(DynamicTitles.StateType, (int)StateType.NotSet);
                    }
                }
            }
            return update;
        }

        /// <summary>
        /// Works like RunCalculation, but passes the destination values themselves to the
        /// calculation grouping and builds the writes with BuildBulkUpdates. The process status is
        /// checked only before the two loads.
        /// </summary>
        private void RunDestinationCalculation(CalculateAggregationModel model,
            ProcessingUpdateModel processUpdateModel)
        {
            var aggregationProperties = model.Document.AggregationProperties();
            var conditionSet = conditionTranslator.GetConditionPresentationForm(aggregationProperties.CalculationTableCondition);

            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                return;
            var sourceRows = LoadSourceRows(model, conditionSet.ConditionSets);
            processService.UpdateProcess(processUpdateModel);

            if (processService.GetProcessStatus(processUpdateModel.Id) != ProcessStatus.InProgress)
                return;
            var calculationRows = LoadCalculationRows(model, conditionSet.ConditionSets, aggregationProperties.DestinationValues);
            processService.UpdateProcess(processUpdateModel);

            var updates = BuildBulkUpdates(model, processUpdateModel, sourceRows, calculationRows);
            if (updates.Count <= 0)
                return;
            ExecuteBulkWrites(model, processUpdateModel, updates, (processUpdateModel.Share - 2) / 2, 5000);
        }

        /// <summary>
        /// This overload shapes the calculation $group from the destination values rather than from
        /// reference field codes. The match stage and the collection choice are the same as in the
        /// other overload.
        /// </summary>
        private List<BsonDocument> LoadCalculationRows(CalculateAggregationModel model, List<ConditionSet> conditionSets,
            List<DestinationValueProperty> destinationValues)
        {
            BsonDocument calculationMatchList = BuildCalculationMatch(conditionSets, model.CalculationTable,
                model.CalculationPeriodId.Value);
            BsonDocument fieldsList = BuildConditionDocument(conditionSets, destinationValues);
            BsonDocument[] calcPipeline = { calculationMatchList, fieldsList };
            return GetDynamicCollection(model.CalculationTable.Code, model.CalculationPeriodId.Value, model.CalculationPeriodReferencePeriodId.Value).Aggregate<BsonDocument>(calcPipeline, new AggregateOptions
            {
                AllowDiskUse = true
            }).ToList();
        }

        #endregion
    }

}
