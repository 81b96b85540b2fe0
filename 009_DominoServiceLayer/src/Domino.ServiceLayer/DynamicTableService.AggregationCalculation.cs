/*
 * Computes aggregation values for a destination table from a source table and a calculation table,
 * then writes them back as bulk updates. CalculateAggregation pages through the matched source
 * rows, splits each page into chunks of 40 rows and runs one task per chunk. In each task,
 * GroupFiltering builds a calculation-table $match from the chunk, GetGroupKey and
 * GetAggregationCalculationGroup build the $group stage, and GetCalculationGroupOutput runs the
 * pipeline. ExtractFromAggregationResult then pairs each source row with its matching groups, and
 * GetDestUpdates turns the pairs into UpdateMany models. The tasks share the update list and the
 * progress counters under separate locks, and the updates are written only once every page has
 * finished without failure while the process is still Running.
 */
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        private void CalculateAggregation(CalculateAggregationModel calcModel, ProcessingUpdateModel processObj)
        {
            var properties = calcModel.Document.AggregationProperties();
            var destDoc = calcModel.Document;
            var destTable = calcModel.SourceTable;
            var matchPhrase = GetAggregationSourceFilter(destDoc, destTable, calcModel.SourcePeriodId.Value);
            var total = GetMatchedCount(calcModel.SourceTable.Code, calcModel.SourcePeriodId.Value,
                calcModel.SourcePeriodReferencePeriodId.Value, matchPhrase);
            // Counting can take long, so the process status is checked before any row is read. Any
            // status other than Running returns without changes.
            if (this.processService.GetProcessStatus(processObj.Id) != ProcessStatus.Running)
                return;
            // fraction is the part of the share used for computation progress, and it is at least
            // 1. Example: Share 40 and 1000 matched rows give fraction 20. After 500 rows, per =
            // (500 * 20) / 1000 = 10, and SetPercent receives 10 + 20 = 30.
            int fraction = processObj.Share / 2;
            fraction = fraction == 0 ? 1 : fraction;
            var loopTill = total;
            var initPercentage = loopTill;
            int percent = 0;
            // Source rows are read in pages of 10000, and GetDataSegmentCount gives the number of
            // pages for the matched total.
            int limit = 10000;
            var loopCount = GetDataSegmentCount(total, limit);
            var dtActionReqList = new List<WriteModel<BsonDocument>> { };
            // These fields are taken from the first row of each group. They are added to every
            // group stage and later copied into the result rows.
            var groupFirstRows = GetCalculationFirstRowNeeds(properties);
            object lockingObjforPercenteage = new object();
            object lockingObj = new object();
            object lockingObjforUpdate = new object();
            bool hasFailed = false;
            // Pages are read one after another, but the chunks of a page run in parallel, and each
            // page waits for all of its tasks before the next page is read.
            for (int i = 0; i < loopCount; i++)
            {
                // The page number passed to GetDataSegment is 1-based, hence i + 1.
                var sourceRows = GetDataSegment(calcModel.SourceTable.Code, calcModel.SourcePeriodId.Value, calcModel.SourcePeriodReferencePeriodId.Value,
                    i + 1, limit, matchPhrase);
                var taskList = new List<Task>();
                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                // Each task gets the start offset of a 40-row chunk as its state. With 95 rows,
                // the offsets are 0, 40 and 80, and the last chunk takes the remaining 15 rows.
                for (int j = 0; j < sourceRows.Count; j += 40)
                {
                    var j1 = j;
                    var task = new Task((obj) =>
                    {

                        var sourceRow = sourceRows.GetRange((int)obj, sourceRows.Count - (int)obj <= 40 ? sourceRows.Count - (int)obj : 40).ToList();
                        // The calculation $match is built from this chunk only, so each task
                        // groups just the calculation rows that its own source rows can match.
                        var calcRows = GroupFiltering(calcModel.Document, calcModel.SourceTable, calcModel.CalculationTable, sourceRow);
                        var groupKey = GetGroupKey(calcModel.Document);
                        var groupPhrase = GetAggregationCalculationGroup(properties.DestinationValues, groupKey);
                        // groupPhrase is built inside each task because GetCalculationGroupOutput
                        // adds a count field to the document it receives.
                        AddCalculationFirstRowNeedsToGroup(groupPhrase, groupFirstRows);
                        var groupOutput = GetCalculationGroupOutput(calcModel.CalculationTable.Code,
                            calcModel.Document.PeriodId, calcModel.ReferencePeriodId, calcRows, groupPhrase, properties.DestinationValues, groupFirstRows);
                        var results = ExtractFromAggregationResult(calcModel.Document, calcModel.DestinationTable, sourceRow, groupOutput, groupFirstRows);
                        // dtActionReqList is shared by all tasks of all pages, so additions to it
                        // are serialized.
                        lock (lockingObj)
                        {
                            dtActionReqList.AddRange(GetDestUpdates(calcModel, results));
                        }
                        // The progress counters are also shared. percent only grows, and
                        // SetPercent is called only when the integer percentage rises.
                        lock (lockingObjforPercenteage)
                        {
                            loopTill -= sourceRow.Count;
                            var per = initPercentage == 0 ? 0 : ((initPercentage - loopTill) * fraction) / initPercentage;
                            if (per > percent)
                            {
                                percent = (int)per;
                                processService.SetPercent(processObj.Id, percent + (processObj.Share / 2));
                            }

                        }
                    }, j1, token);
                    taskList.Add(task);
                }
                // On any failure, the token is cancelled, hasFailed blocks the final write, and
                // the chunk offsets of this page's tasks are logged.
                ExecuteHandler.TryExecute(() =>
                {
                    Parallel.ForEach(taskList, (task) => task.Start());
                    Task.WaitAll(taskList.ToArray());
                }, () =>
                {
                    tokenSource.Cancel();
                    hasFailed = true;
                    this.WriteSimpleLogs(LogCategory.SqlPerformance, $"قرار است رکوردهای زیر نوشته شوند" + String.Join("\n", taskList.Select(i => i.AsyncState.ToString()).ToList()));
                });
            }

            // A failed page, or a status other than Running, discards all collected updates.
            if (hasFailed || this.processService.GetProcessStatus(processObj.Id) != ProcessStatus.Running)
                return;

            // The collected UpdateMany models are passed with the other half of the share and the
            // value 20000.
            ExecuteBulkWrites(calcModel, processObj, dtActionReqList, processObj.Share / 2, 20000);
        }
        /// <summary>
        /// Builds the $match stage for the calculation table. It selects rows of the calculation
        /// period in Normal state without the temporary flag. When the calculation-table condition
        /// is set and valid, a row must also match, through $or, any one of the conditions
        /// translated against each source row. The calculation period falls back to the document
        /// period when it is null or 0. With no condition, or an invalid one, no $or is added and
        /// every such row of the period matches.
        /// </summary>
        public BsonDocument GroupFiltering(DynamicDocumentViewModel document, TableViewModel sourceTable,
            TableViewModel calcTable, List<BsonDocument> sourceRows)
        {
            var properties = document.AggregationProperties();
            var calcPeriodId = properties.CalculationPeriodId == null || properties.CalculationPeriodId == 0
                ? document.PeriodId
                : properties.CalculationPeriodId.Value;
            var calcPhrases = new BsonArray();

            foreach (var row in sourceRows)
            {
                if (!string.IsNullOrEmpty(properties.CalculationTableCondition) &&
                    IsFormulaValid(properties.CalculationTableCondition, calcTable.Fields, sourceTable.Fields))
                {
                    var calcPhrase = conditionTranslator.TurnConditionPhraseToMatchPhrase(
                        properties.CalculationTableCondition, calcTable.Fields, row);
                    calcPhrases.Add(calcPhrase);
                }
            }

            var matchPhrase = new BsonDocument
            {
                BuildPeriodIdElement(calcPeriodId),
                BuildStateTypeElement(StateType.Normal),
                {
                    DynamicTitles.Temp, new BsonDocument
                    {
                        {KeConstants.CommonTitles.InputFlag, false}
                    }
                },
            };
            if (calcPhrases.Count > 0)
            {
                matchPhrase.Add("$or", calcPhrases);
            }


            return new BsonDocument
            {
                {KeConstants.OperatorTitles.Match, matchPhrase}
            };
        }

        /// <summary>
        /// Builds the same filter as the other overload, but the period comes from the caller and
        /// the per-row conditions are joined with $and, so a calculation row must satisfy the
        /// condition translated for every source row in the list.
        /// </summary>
        public BsonDocument GroupFiltering(DynamicDocumentViewModel document, TableViewModel sourceTable, TableViewModel calcTable,
            List<BsonDocument> sourceRows, int calcPeriodId)
        {
            var properties = document.AggregationProperties();
            var calcPhrases = new BsonArray();
            foreach (var row in sourceRows)
            {
                if (!string.IsNullOrEmpty(properties.CalculationTableCondition) &&
                    IsFormulaValid(properties.CalculationTableCondition, calcTable.Fields, sourceTable.Fields))
                {
                    var calcPhrase = conditionTranslator.TurnConditionPhraseToMatchPhrase(
                        properties.CalculationTableCondition, calcTable.Fields, row);
                    calcPhrases.Add(calcPhrase);
                }
            }

            var matchPhrase = new BsonDocument
            {
                BuildPeriodIdElement(calcPeriodId),
                BuildStateTypeElement(StateType.Normal),
                {
                    DynamicTitles.Temp, new BsonDocument
                    {
                        {KeConstants.CommonTitles.InputFlag, false}
                    }
                },
                { KeConstants.OperatorTitles.And, calcPhrases }
            };


            return new BsonDocument
            {
                {KeConstants.OperatorTitles.Match, matchPhrase}
            };
        }

        /// <summary>
        /// Builds the _id of the $group stage from the distinct left-side operands of the
        /// calculation-table condition, each one grouped by its own field value. Example: left
        /// sides "3", "5" and "3" give { "3": "$3", "5": "$5" }.
        /// </summary>
        public BsonDocument GetGroupKey(DynamicDocumentViewModel document)
        {
            var properties = document.AggregationProperties();
            var conditionItems = conditionTranslator.GetConditionPresentationForm(properties.CalculationTableCondition).ConditionSets;
            var keysValue = conditionItems.Select(i => i.LeftSidePhrase).Distinct().ToList();
            var groupIdDocument = new BsonDocument();
            foreach (var item in keysValue)
            {
                groupIdDocument.Add(new BsonElement(item, KeConstants.DollarSign + item));
            }
            return groupIdDocument;
        }

        /// <summary>
        /// Builds the $group stage with one accumulator per destination value, named by its
        /// destination field order. Count sums 1, Sum and Avg read the column given by Value, Min
        /// takes $min of that column, and Max uses FieldNegationExpression. Example: a Sum with
        /// Value 7 into field 4 gives "4": { "$sum": "$7" }. Other value types add no accumulator.
        /// </summary>
        public BsonDocument GetAggregationCalculationGroup(List<DestinationValueProperty> propertiesDestinationValues, BsonDocument groupid)
        {
            var aggValues = new List<BsonElement>();
            foreach (var dv in propertiesDestinationValues)
            {
                BsonDocument aggrValue = null;
                switch (dv.CalculationValueType)
                {
                    case CalculationValueType.Count:
                        aggrValue = new BsonDocument { { KeConstants.GroupingTitles.Sum, 1 } };
                        break;
                    case CalculationValueType.Sum:
                        aggrValue = new BsonDocument { { KeConstants.GroupingTitles.Sum, string.Format(KeConstants.NumericFormat, dv.Value) } };
                        break;
                    case CalculationValueType.Avg:
                        aggrValue = new BsonDocument { { KeConstants.GroupingTitles.Avg, string.Format(KeConstants.NumericFormat, dv.Value) } };
                        break;
                    case CalculationValueType.Min:
                        aggrValue = new BsonDocument { { "$min", string.Format(KeConstants.NumericFormat, dv.Value) } };
                        break;
                    case CalculationValueType.Max:
                        aggrValue = FieldNegationExpression(dv.Value.ToString());
                        break;
                }

                // When two destination values target the same field, the first one keeps its
                // accumulator.
                if (aggrValue != null && !aggValues.Any(a => a.Name == dv.DestinationField.ToString()))
                {
                    aggValues.Add(new BsonElement(dv.DestinationField.ToString(), aggrValue));
                }
            }
            var aggrWithValues = new BsonDocument
            {
                {KeConstants.GroupingTitles.Id, groupid}
            };
            if (aggValues.Any())
            {
                aggrWithValues.AddRange(aggValues);
            }
            return new BsonDocument
            {
                {KeConstants.OperatorTitles.Aggregation, aggrWithValues}
            };
        }

        /// <summary>
        /// Runs match, group and project on the calculation collection of the given period and
        /// returns all groups. A null group stage returns null.
        /// </summary>
        public List<BsonDocument> GetCalculationGroupOutput(int tableCode, int periodId, int referencePeriodId, BsonDocument matchPhrase,
            BsonDocument groupPhrase, List<DestinationValueProperty> propertiesDestinationValues, List<int> calcFirstRowFields)
        {
            if (groupPhrase == null)
            {
                return null;
            }
            var projecPhrase = GetCalculationGroupProject(propertiesDestinationValues, calcFirstRowFields);
            // A row count per group is added to both stages so that ExtractFromAggregationResult
            // can weight averages when it merges several groups. This changes the group document
            // that was passed in.
            groupPhrase[KeConstants.OperatorTitles.Aggregation].AsBsonDocument.Set(KeConstants.GroupingTitles.Count, new BsonDocument { { KeConstants.GroupingTitles.Sum, 1 } });
            projecPhrase[DynamicTitles.Project].AsBsonDocument.Set(KeConstants.GroupingTitles.Count, 1);

            var aggrPipeline = new[] { matchPhrase, groupPhrase, projecPhrase };
            var cursor = GetDynamicCollection(tableCode, periodId, referencePeriodId).Aggregate<BsonDocument>(aggrPipeline, new AggregateOptions { AllowDiskUse = true });
            return cursor.ToList();
        }

        /// <summary>
        /// Pairs each source row with the group rows that match it and builds one result per paired
        /// source row; a source row with no matching group gets no result. Only the conditions
        /// whose right side is of type SelfColumns are used to pick groups.
        /// </summary>
        public List<AggregationResult> ExtractFromAggregationResult(DynamicDocumentViewModel document,
            TableViewModel destTable, List<BsonDocument> sourceRows, List<BsonDocument> calcRows, List<int> neededFields)
        {
            var properties = document.AggregationProperties();
            var results = new List<AggregationResult>();

            if (calcRows != null && calcRows.Any())
            {
                var groupValueConditions = conditionTranslator.GetConditionPresentationForm(properties.CalculationTableCondition).ConditionSets.Where(i => i.RightSidePhraseType == Domino.CommonResource.Enums.DynaimcTableEnums.DocumentConditionalPhraseType.SelfColumns).ToList();
                var aggrValues = properties.DestinationValues.Where(i => i.GroupingType != GroupingType.GroupBy).ToList();

                for (int j = 0; j < sourceRows.Count; j++)
                {
                    var sourceRow = sourceRows[j];
                    var calcRow = calcRows;
                    // Each condition narrows the groups. If the source row has an element named by
                    // the right side, the group's left-side value must equal that element's value;
                    // otherwise it must equal the right-side text itself.
                    foreach (var condition in groupValueConditions)
                    {


                        if (sourceRow.TryGetElement(condition.RightSidePhrase, out BsonElement el))
                        {
                            calcRow = calcRow.Where(i => GetElementFromConcatedPhraseWhenInconsistant(i, condition.LeftSidePhrase) == el.Value).ToList();
                        }
                        else
                        {
                            calcRow = calcRow.Where(i =>
                           GetElementFromConcatedPhraseWhenInconsistant(i, condition.LeftSidePhrase) == condition.RightSidePhrase).ToList();
                        }

                    }
                    if (calcRow.Any())
                    {
                        var firstRow = calcRow.FirstOrDefault();
                        var aggrRow = new BsonDocument();
                        // Values taken from the first row of a group appear as first{n} in the
                        // group output and are copied under the plain field order n.
                        foreach (var field in neededFields)
                        {
                            BsonElement nodeValue = new BsonElement();
                            if (firstRow.TryGetElement(DynamicPrefixTitles.GetNumericFixPrefix(field), out nodeValue))
                            {
                                aggrRow.Add(new BsonElement(DynamicPrefixTitles.GetNumericFixAggregationPrefix(field), nodeValue.Value));
                            }
                        }

                        // When more than one group matches, each non-GroupBy value is merged
                        // across those groups and replaces any copied value. With a single group,
                        // only the first-row fields are copied.
                        if (calcRow.Count > 1 && aggrValues.Any())
                        {
                            foreach (var aggrColumn in aggrValues)
                            {
                                var field = destTable.Fields.FirstOrDefault(i => i.Order == aggrColumn.DestinationField);
                                BsonValue aggrValue = BsonNull.Value;
                                var values = calcRow.Select(i => i.GetElement(aggrColumn.DestinationField.ToString()).Value).ToList();
                                switch (aggrColumn.CalculationValueType)
                                {
                                    case CalculationValueType.Count:
                                    case CalculationValueType.Sum:
                                        aggrValue = values.Sum(i => Convert.ToDecimal(i)).ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(i => i.Value, i => i.Text));
                                        break;
                                    case CalculationValueType.Avg:
                                        // Averages are weighted by each group's row count.
                                        // Example: an average of 10 over 2 rows and one of 40 over
                                        // 1 row give (20 + 40) / 3 = 20.
                                        aggrValue = (values.Select((i, k) => Convert.ToDecimal(i) * Convert.ToDecimal(calcRow[k][KeConstants.GroupingTitles.Count])).Sum()
                                            / calcRow.Sum(i => Convert.ToDecimal(i[KeConstants.GroupingTitles.Count]))).ConvertToBsonValue(field.DataType, field.DataFormat,
                                            field.DataFormats?.ToDictionary(i => i.Value, i => i.Text));
                                        break;
                                    case CalculationValueType.Min:
                                        aggrValue = values.Min(i => Convert.ToDecimal(i)).ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(i => i.Value, i => i.Text));
                                        break;
                                    case CalculationValueType.Max:
                                        aggrValue = values.Max(i => Convert.ToDecimal(i)).ConvertToBsonValue(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(i => i.Value, i => i.Text));
                                        break;
                                }

                                // A merged value that comes out null leaves the field as it was.
                                if (aggrValue != BsonNull.Value)
                                {
                                    aggrRow.SetElement(new BsonElement(DynamicPrefixTitles.GetNumericFixAggregationPrefix(aggrColumn.DestinationField), aggrValue));

                                }
                            }
                        }
                        // CalcRow and GroupResult both refer to the same merged row.
                        var aggrResult = new AggregationResult
                        {
                            SourceRow = sourceRow,
                            CalcRow = aggrRow,
                            GroupResult = aggrRow
                        };
                        results.Add(aggrResult);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Turns each result into an UpdateManyModel; a null list gives no updates.
        /// </summary>
        public List<WriteModel<BsonDocument>> GetDestUpdates(CalculateAggregationModel data, List<AggregationResult> results)
        {
            var updates = new List<WriteModel<BsonDocument>>();
            if (results == null)
            {
                return updates;
            }

            foreach (var item in results)
            {
                var destFilter = GetAggregationDestinationFilter(data, item.SourceRow, item.CalcRow);
                var destUpdate = GetDestinationUpdate(data.Document, data.DestinationTable, item.SourceRow, item.CalcRow, item.GroupResult);
                updates.Add(new UpdateManyModel<BsonDocument>(destFilter, destUpdate));
            }

            return updates;
        }

        /// <summary>
        /// Builds the destination filter for one result. It joins, through AllExpression, the
        /// document period, the Normal state, the absence of the temporary flag, an AnyExpression
        /// of DocumentId either absent or equal to this document, and the translated destination
        /// condition when that condition is set and valid.
        /// </summary>
        public BsonDocument GetAggregationDestinationFilter(CalculateAggregationModel data,
            BsonDocument sourceRow, BsonDocument calcRow)
        {
            var properties = data.Document.AggregationProperties();
            var phrases = new List<BsonDocument> {
                new BsonDocument( BuildPeriodIdElement(data.Document.PeriodId)),
                new BsonDocument( BuildStateTypeElement(StateType.Normal)),
                new BsonDocument { {DynamicTitles.Temp,new BsonDocument{ { KeConstants.CommonTitles.InputFlag, false }} }},
                AnyExpression(new List<BsonDocument> {
                    new BsonDocument {{ DynamicTitles.DocumentId, new BsonDocument{ { KeConstants.CommonTitles.InputFlag, false }} }},
                    new BsonDocument {{ DynamicTitles.DocumentId, new BsonDocument{ { KeConstants.OperatorTitles.Eq, data.Document.Id } } }},
                })
            };
            // Without a calculation table, the condition is checked against the destination and
            // source fields and translated with the source row only. Otherwise the calculation
            // fields are allowed too, and the merged row is passed along with the source row.
            if (data.CalculationTable == null)
            {
                if (!string.IsNullOrEmpty(properties.DestinationTableCondition) &&
                    IsFormulaValid(properties.DestinationTableCondition, data.DestinationTable.Fields, data.SourceTable.Fields))
                {
                    phrases.Add(conditionTranslator.TurnConditionPhraseToMatchPhrase(properties.DestinationTableCondition,
                        data.DestinationTable.Fields, sourceRow));
                }

                return AllExpression(phrases);
            }


            if (!string.IsNullOrEmpty(properties.DestinationTableCondition) && IsFormulaValid(properties.DestinationTableCondition,
                data.DestinationTable.Fields, data.SourceTable.Fields, data.CalculationTable.Fields))
            {
                phrases.Add(conditionTranslator.TurnConditionPhraseToMatchPhrase(properties.DestinationTableCondition,
                    data.DestinationTable.Fields, sourceRow, calcRow));
            }
            return AllExpression(phrases);
        }
    }
}
