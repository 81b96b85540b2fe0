/*
 * Builds MongoDB filters, projections and update documents that compute values for the rows of a
 * dynamic table from document settings, and runs the row computation. RowComputationalCalculation
 * picks a path. If the source condition has no source-table formula references and every field
 * formula is a plain number, ProcessTableComputation writes the constants with one UpdateMany. If
 * only the condition qualifies, the matched rows are split into segments that parallel tasks
 * update through a $project stage. GetComputationalSimpleFilter supplies the row filter shared by
 * both paths and by ValidateComputation. Long runs check processService and return early when the
 * process is no longer active.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Produces a stage document keyed by KeConstants.OperatorTitles.Aggregation whose _id
        /// groups on columns named by SelfColumns conditions, plus one summed constant per Constant
        /// destination value.
        /// </summary>
        private BsonDocument BuildConditionDocument(
            List<ConditionSet> conditionSets,
            List<DestinationValueProperty> destinationValueProperties)
        {

            var filter = new BsonDocument();

            // Only SelfColumns conditions feed the group key. For example, a condition with
            // LeftSidePhrase "3" and RightSidePhrase "5" adds the key element "5": "$3".
            foreach (var condition in conditionSets.Where(cs => cs.RightSidePhraseType == Domino.CommonResource.Enums.DynaimcTableEnums.DocumentConditionalPhraseType.SelfColumns))
            {
                // Duplicates are detected by the referenced column value ("$" plus the left
                // phrase), not by the output element name. A second condition pointing at the same
                // left column is skipped.
                if (!filter.Any(el =>
                        el.Value.ToString() == $"${condition.LeftSidePhrase}"))
                {

                    filter.Add(new BsonElement(condition.RightSidePhrase, $"${condition.LeftSidePhrase}"));

                }

            }

            var group = new BsonDocument
            {
                {"_id",filter}
            };

            // Each constant destination value is summed as a fixed number per group. The value is
            // rendered through KeConstants.NumericFormat before being placed under the Sum
            // operator title.
            foreach (var destinationValue in destinationValueProperties
                         .Where(dv => dv.CalculationType == CalculationType.Constant).ToList())
            {
                group.Add(new BsonElement($"{destinationValue.DestinationField}",
                    new BsonDocument
                    {
                        {KeConstants.GroupingTitles.Sum, string.Format(KeConstants.NumericFormat, destinationValue.Value)}
                    }));
            }

            return new BsonDocument
            {
                {KeConstants.OperatorTitles.Aggregation,group}
            };

        }

        /// <summary>
        /// Turns matched source/destination record pairs into UpdateManyModel writes for a bulk
        /// write. It checks in with processService at regular record counts and returns the writes
        /// gathered so far if the process stops being active.
        /// </summary>
        private List<WriteModel<BsonDocument>> BuildBulkUpdates(
            CalculateAggregationModel document, ProcessingUpdateModel processing,
            List<BsonDocument> sourceRecords, List<BsonDocument> destinationRecords)
        {
            var destinationFieldIds = document.Document.AggregationProperties().DestinationValues.Select(dv=>dv.DestinationField).ToList();

            // Progress checkpoints are spaced from the process share. For example, Share 10 gives
            // interval 4, and 100 source records give total 25, so checkpoints fall at record
            // counts 25, 50, 75 and 100.
            var interval = (processing.Share - 2) / 2;
            // Share values of 2 or 3 give an interval of zero. That is raised to 1 so the division
            // below has a divisor, which puts a checkpoint on every record.
            interval = (interval == 0) ? 1 : interval;
            // When there are fewer source records than the interval, total is 0. The counter
            // starts at 1, so no checkpoint is ever reached.
            var total = sourceRecords.Count / interval;
            int remainCountToAffirmProcess = total;
            int counter = 0;
            List<WriteModel<BsonDocument>> wm = new List<WriteModel<BsonDocument>>();

            foreach (var sourceDoc in sourceRecords)
            {
                // The counter advances for every source record, but the checkpoint comparison
                // below runs only for records that produce an update.
                counter++;

                if (sourceDoc.TryGetValue(@"_id", out var recordId))
                {
                    // A destination record is paired with a source record by equal _id values.
                    // Source records without a matching destination produce no write.
                    var destinationDoc = destinationRecords.FirstOrDefault(dest => dest["_id"] == recordId);

                    if (destinationDoc != null)
                    {
                        var filter = BuildIdFilter(sourceDoc);

                        if (filter != null)
                        {

                            var update = BuildUpdateDefinition(document, destinationDoc, destinationFieldIds);

                            var wr = new UpdateManyModel<BsonDocument>(filter, update);

                            wm.Add(wr);

                            if (counter == remainCountToAffirmProcess)
                            {
                                // A process that has been stopped or finished ends the loop early.
                                // The caller gets only the writes built up to this point.
                                if (processService.GetProcessStatus(processing.Id) != ProcessStatus.Active)
                                {
                                    return wm;
                                }

                                processService.UpdateProcess(processing);

                                // Moves the next checkpoint forward by one interval's worth of
                                // records.
                                remainCountToAffirmProcess += total;

                            }

                        }
                    }

                }

            }

            return wm;

        }

        /// <summary>
        /// Builds an _id filter from the sourceRecordId stored in the first entry of the document's
        /// matchesInfo array. It returns null when matchesInfo or that key is absent.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildIdFilter2(BsonDocument sourceDoc)
        {
            if (!sourceDoc.TryGetValue("matchesInfo", out BsonValue matchesInfo))
            {

                return null;
            }

            // Expects matchesInfo to be a non-empty array whose first element is a document, and
            // sourceRecordId to hold an ObjectId.
            if (!matchesInfo.AsBsonArray[0].AsBsonDocument.TryGetValue("sourceRecordId", out BsonValue sourceRecordId))
            {

                return null;
            }

            return Builders<BsonDocument>.Filter.Eq("_id", sourceRecordId.AsObjectId);
        }

        /// <summary>
        /// Builds one update that records which destination fields changed and which document
        /// changed them, then sets each destination value that GetDestinationValue resolves.
        /// </summary>
        private UpdateDefinition<BsonDocument> BuildUpdateDefinition(CalculateAggregationModel document, BsonDocument destinationDoc, List<int> updatedFields)
        {
            var aggregationProperty = document.Document.AggregationProperties();

            // The updated field ids are stored as a JSON string. For example, the list 3, 7
            // becomes "[3,7]".
            var update = Builders<BsonDocument>.Update.
                Set(DynamicTitles.UpdatedFields, JsonConvert.SerializeObject(updatedFields)).
                Set(DynamicTitles.DocumentId, document.Document.Id);

            foreach (var item in aggregationProperty.DestinationValues)
            {
                // GetDestinationValue returns null when a destination field should be left
                // untouched. Otherwise it returns a pair of the value to write and a flag.
                var val = GetDestinationValue(item, document.DestinationTable, null,
                    null, destinationDoc);

                if (val != null)
                {
                    update = update.Set($"{item.DestinationField}", val.Item1);


                    // When the flag is set, the row is marked as Modified in addition to receiving
                    // the new value.
                    if (val.Item2)
                    {
                        update = update.Set(DynamicTitles.StateType, (int)StateType.Modified);
                    }

                }

            }

            return update;

        }

        /// <summary>
        /// Returns an error message when the table check fails or when the filter matches no rows.
        /// It returns null when the computation may proceed.
        /// </summary>
        private ErrorMessage ValidateComputation(
            DynamicDocumentViewModel document, int periodId, int referenceDetailId)
        {
            var property = document.ComputationalProperties();

            // The source table id is checked with DynamicTableUsage.Destination usage, and any
            // error from CheckTable is returned unchanged.
            var existenceErrorMessage = CheckTable(periodId, referenceDetailId,
                property.SourceTableId, document.Title, DynamicTableUsage.Destination);

            if (existenceErrorMessage != null)
            {
                return existenceErrorMessage;
            }

            var table = FindScheme(property.SourceTableId, periodId, referenceDetailId);

            var filter = GetComputationalSimpleFilter(document, table);

            // The count uses the same filter the computation itself applies, so a zero here means
            // the computation would touch no rows.
            long matchCount = GetMatchedCount(table.Code, periodId, referenceDetailId, filter);

            if (matchCount == 0)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.CancelCalculationNoSourceRecord,
                    KeyValues =
                    {
                        new KeyValuePair{Key = "کد جدول مقصد",Value = document.Title}
                    }

                };

            }

            return null;

        }

        /// <summary>
        /// Returns a document whose single element "matchFilter" combines fixed row conditions with
        /// the document's source condition. Callers use GetValue(0) to take the combined expression
        /// out.
        /// </summary>
        public BsonDocument GetComputationalSimpleFilter(
            DynamicDocumentViewModel document, TableViewModel sourceTable)
        {
            var property = document.ComputationalProperties();

            var filter = new List<BsonDocument>();

            // Rows must belong to the document's period and be in Normal state.
            filter.Add(new BsonDocument(BuildPeriodIdElement(document.PeriodId)));

            filter.Add(new BsonDocument(BuildStateTypeElement(StateType.Normal)));

            // Rows carrying a Temp field are excluded.
            filter.Add(new BsonDocument
            {
                {DynamicTitles.Temp,new BsonDocument{{"$exists", false}}}
            });

            // A row qualifies when its DocumentId equals false or differs from this document's id.
            filter.Add(
                AnyExpression(new List<BsonDocument>()
                {new BsonDocument{{DynamicTitles.DocumentId, new BsonDocument {{"$eq", false}}}},

                    new BsonDocument{{DynamicTitles.DocumentId, new BsonDocument {{"$ne", document.Id}}}}}));

            // An empty condition, or one that fails validation against the table fields, is
            // ignored, and only the fixed conditions are applied.
            if (string.IsNullOrEmpty(property.SourceTableCondition) ||
                !IsFormulaValid(property.SourceTableCondition,
                    sourceTable.Fields))
            {
                return new BsonDocument
                {
                    {"matchFilter",AllExpression(filter)}
                };

            }

            var formulas = FormulaExtractor.ExtractFormulas(property.SourceTableCondition);

            // A condition without formula placeholders is translated directly into a match phrase
            // over the table fields.
            if (false == CollectionHelpers.HasItems(formulas))
            {

                var matchDocument = conditionTranslator.TurnConditionPhraseToMatchPhrase(
                    property.SourceTableCondition, sourceTable.Fields);

                filter.Add(matchDocument);

                return new BsonDocument
                {
                    {"matchFilter",AllExpression(filter)}
                };
            }


            var replacements = new Dictionary<string, string>();

            // Company formulas are recognised by the prefix "[" plus the Company table type
            // number. Unlike the Source check below, this prefix has no closing bracket.
            var companyTypeFormulas = formulas.Where(f =>
                f.StartsWith($"[{(int)TableType.Company:D}", StringComparison.InvariantCultureIgnoreCase)).ToList();

            var formulaCondition = formulas.Except(companyTypeFormulas).ToList();

            // When any non-company formula is present, the text condition is not applied at all.
            if (CollectionHelpers.HasItems(formulaCondition))
            {
                // If any of those formulas is not a Source-table reference, a filter on _id not
                // existing is added. Every stored document has _id, so that filter matches
                // nothing.
                if (formulaCondition.Any(f => !f.StartsWith($"[{(int)TableType.Source:D}]", StringComparison.InvariantCultureIgnoreCase)))
                    filter.Add(new BsonDocument { { "_id", new BsonDocument { { "$exists", false } } } });

                return new BsonDocument
                {
                    {"matchFilter",AllExpression(filter)}
                };
            }

            foreach (var companyFormula in companyTypeFormulas)
            {
                // Each company formula is evaluated for the document's period, and a missing
                // result is written as its default value.
                var calculatedTotalAccount = treeService.CalculateCompanyFormula(companyFormula, document.PeriodId);

                replacements.Add(companyFormula, calculatedTotalAccount.GetValueOrDefault().ToString());
            }

            // The evaluated numbers replace the placeholders, and the result is written back onto
            // the condition property before it is translated into a match phrase.
            property.SourceTableCondition =
                FormulaCalculator.ReplaceFormulaPlaceholdersWithValues(
                    property.SourceTableCondition, replacements);

            var replacementMatchDocument = conditionTranslator.TurnConditionPhraseToMatchPhrase(
                property.SourceTableCondition, sourceTable.Fields);

            filter.Add(replacementMatchDocument);

            return new BsonDocument
            {
                {"matchFilter",AllExpression(filter)}
            };

        }

        /// <summary>
        /// Runs the computation described by the document's computational properties against the
        /// source table. It stops early if the process is no longer active.
        /// </summary>
        public void RowComputationalCalculation(DynamicDocumentViewModel document,
            ProcessingUpdateModel result, CompanyType companyType, int periodId, int referencePeriodId)
        {
            var property = document.ComputationalProperties();

            // True when the condition is empty or references no Source-table formulas. When it is
            // false, neither branch below runs and the method does nothing more.
            var sourceValueCondition = IsSourceConditionSimple(property.SourceTableCondition);

            var isAllFieldFormulaValue = AreAllFormulasValuesStatic(property.SourceFieldFormulas);

            var sourceTable =
                FindScheme(property.SourceTableId, periodId, referencePeriodId);

            if (processService.GetProcessStatus(result.Id) != ProcessStatus.Active)
            {
                return;
            }

            // Constant-only formulas with a simple condition are applied in a single update on the
            // source table.
            if (sourceValueCondition && isAllFieldFormulaValue)
            {
                ProcessTableComputation(document, sourceTable, result);
                return;
            }

            if (sourceValueCondition)
            {
                var filter = GetComputationalSimpleFilter(document, sourceTable);

                var projection = BuildCompanyUpdate(document, sourceTable, companyType);

                var updatedFields = BuildFieldOrderSort(document.ComputationalProperties().SourceFieldFormulas);

                var matchesCountNumber = GetMatchedCount(sourceTable.Code, periodId, referencePeriodId, filter);

                if (processService.GetProcessStatus(result.Id) != ProcessStatus.Active)
                {
                    return;
                }

                // A zero share is raised to 1 so the division has a divisor. For example, 50000
                // matches with Share 20 give a progress step every 2500 rows.
                result.Share = (result.Share == 0) ? 1 : result.Share;
                var processCounter = matchesCountNumber / result.Share;
                long remainCountToAffirmProcess = processCounter;

                var locker = new object();
                var tasks = new List<Task>();
                var ctSource = new CancellationTokenSource();
                var token = ctSource.Token;
                // Each task handles at most this many matched rows, skipping segmentIndex times
                // limit rows first.
                int limit = 10000;

                int numberOfSegments = GetDataSegmentCount(matchesCountNumber, limit);

                for (int i = 0; i < numberOfSegments; i++)
                {
                    // The segment index is passed as task state rather than captured from the loop
                    // variable, so each task keeps its own index.
                    var task = new Task((object state) =>
                    {
                        int segmentIndex = (int)state;

                        // The counter and the lock are captured locals passed by ref, so every
                        // task reads and advances the same checkpoint counter under the same lock
                        // object.
                        UpdateDestinationTable(
                            sourceTable.Code, periodId, referencePeriodId, filter, projection,
                            segmentIndex * limit, limit, document.Id, updatedFields, ref remainCountToAffirmProcess,
                            ref locker, result, processService, processCounter, document.PeriodId);

                    }, i, token);

                    tasks.Add(task);

                }

                // The tasks are created unstarted and are all started together here. Document
                // changes are recorded only after every segment has finished. The second delegate
                // clears result.Output.Errors.
                ExecuteHandler.TryExecute(() =>
                {
                    foreach (var task in tasks)
                    {
                        task.Start(TaskScheduler.Current);
                    }

                    Task.WaitAll(tasks.ToArray());

                    UpdateLastDocumentChanges(document, result, CallType.ComputationalCalculation,
                        document.PeriodId, referencePeriodId);

                }, () =>
                {
                    result.Output.Errors = null;
                });

            }

        }

        /// <summary>
        /// Returns false only when the condition contains at least one formula starting with the
        /// exact Source table prefix "[n]". Empty conditions and conditions without formulas count
        /// as simple.
        /// </summary>
        private bool IsSourceConditionSimple(string condition)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return true;
            }

            var formulas = FormulaExtractor.ExtractFormulas(condition);

            if (CollectionHelpers.HasItems(formulas))
            {

                return !formulas.Any(f =>
                    f.StartsWith($"[{(int)TableType.Source:D}]", StringComparison.InvariantCultureIgnoreCase));

            }

            return true;

        }

        /// <summary>
        /// True when every formula has a non-null Value whose text begins with a number. An empty
        /// list yields true.
        /// </summary>
        private bool AreAllFormulasValuesStatic(List<ComputeFieldFormula> items)
        {
            var all = items.All(i => i.Value != null);

            if (false == all)
            {
                return false;
            }

            foreach (var item in items)
            {
                // Once an item has failed, the next iteration stops the loop, so later items are
                // not tested.
                if (false == all)
                {
                    break;
                }

                // The pattern is anchored only at the start, so a value that begins with a number
                // passes.
                if (false ==
                    RegexHandler.IsMatch((item.Value?.ToString()) ?? item.Formula,
                        "^" + GeneralPatterns.NumberPattern))
                {

                    all = false;
                }

            }

            return all;

        }

        /// <summary>
        /// Applies constant formula values to every row matched by the simple filter, using one
        /// UpdateMany on the given table's collection.
        /// </summary>
        private void ProcessTableComputation(
            DynamicDocumentViewModel document, TableViewModel destinationTable, ProcessingUpdateModel process)
        {

            // Takes the value of the "matchFilter" element, which is the combined match
            // expression.
            var filter = GetComputationalSimpleFilter(document, destinationTable).GetValue(0).AsBsonDocument;

            processService.UpdateProcess(process);

            var update = BuildFormulaValues(document, destinationTable, out ErrorMessage errorMessages);

            processService.UpdateProcess(process);

            // A conversion failure is reported on the process output, and nothing is written.
            if (errorMessages != null)
            {
                process.Output.Errors.Add(errorMessages);
                return;
            }

            ExecuteHandler.TryExecute(
                () => { GetDynamicCollection(destinationTable.Code, document.PeriodId, destinationTable.ReferencePeriodId).UpdateMany(filter, update); },
                () =>
                {
                    UpdateLastDocumentChanges(document, process, CallType.ComputationalCalculation,
                        document.PeriodId, destinationTable.ReferencePeriodId);
                });

        }

        /// <summary>
        /// Builds a $set document mapping each destination field's order to its constant value. On
        /// a conversion failure it returns null and fills errors.
        /// </summary>
        private BsonDocument BuildFormulaValues(DynamicDocumentViewModel document,
            TableViewModel destinationTable, out ErrorMessage errors)
        {
            // Errors starts as an empty message so the failure branch can fill it. It is reset to
            // null only after every field has converted.
            errors = new ErrorMessage();

            var property = document.ComputationalProperties();

            // Lists every formula's field order, including orders that have no matching field in
            // the table.
            var updatedFields =
                JsonConvert.SerializeObject(property.SourceFieldFormulas.Select(f => f.FieldOrder).ToList());

            var update = new BsonDocument
            {
                {DynamicTitles.DocumentId,document.Id},
                {DynamicTitles.UpdatedFields,updatedFields}
            };

            foreach (var fieldFormula in property.SourceFieldFormulas)
            {
                var destinationField =
                    destinationTable.Fields.FirstOrDefault(f => f.Order == fieldFormula.FieldOrder);

                if (destinationField != null)
                {
                    // The first number found in the value (or in the formula when the value is
                    // null) is converted to the field's data type and format. BsonNull signals
                    // that the conversion failed.
                    var value = RegexHandler
                        .FindMatch((fieldFormula.Value?.ToString()) ?? fieldFormula.Formula,
                            GeneralPatterns.NumberPattern, false)
                        .CheckToBsonValue(destinationField.DataType, destinationField.DataFormat);

                    if (value == BsonNull.Value)
                    {
                        errors.Code = ErrorCodes.CancelCalculationDueToConvertError;

                        errors.KeyValues.Add(new KeyValuePair { Key = "کد جدول مقصد", Value = document.Title });
                        errors.KeyValues.Add(new KeyValuePair { Key = "عنوان فیلد", Value = destinationField.FieldName });

                        return null;
                    }

                    // Field values are stored under the field order as the element name.
                    update.Add($"{fieldFormula.FieldOrder}", value);

                }

            }

            errors = null;

            return new BsonDocument
            {
                {"$set",update}
            };

        }

        /// <summary>
        /// Merges formula elements and column computation elements into one $project stage. When
        /// names collide, the element seen first wins, so formula elements take precedence.
        /// </summary>
        private BsonDocument BuildCompanyUpdate(DynamicDocumentViewModel document,
            TableViewModel sourceTable, CompanyType companyType)
        {
            var projection = new BsonDocument();

            var elements = new List<BsonElement>();

            elements.AddRange(BuildFormulaElements(document, sourceTable, companyType));

            elements.AddRange(BuildColumnComputationElements(document, sourceTable));

            foreach (var element in elements)
            {
                BsonElement current = new BsonElement();

                if (false == projection.TryGetElement(element.Name, out current))
                {
                    projection.Add(element);

                }

            }


            return new BsonDocument
            {
                {"$project",projection}
            };

        }

        /// <summary>
        /// Builds one projection element per field formula whose Value is not a list of ints, after
        /// substituting company tree values for company placeholders.
        /// </summary>
        private List<BsonElement> BuildFormulaElements(
            DynamicDocumentViewModel document, TableViewModel sourceTable, CompanyType companyType)
        {
            var property = document.ComputationalProperties();

            var elements = new List<BsonElement>();

            var dynamicFields = property.SourceFieldFormulas.Where(ff => !(ff.Value is List<int>)).ToList();

            var companyReplacement = new Dictionary<string, string>();

            var companyTypeFormulas = dynamicFields.SelectMany(FindCompanyFormulaInFieldFormula).ToList();

            if (CollectionHelpers.HasItems(companyTypeFormulas))
            {
                // The company node values are fetched once for all placeholders, for the
                // document's period and the given company type.
                companyReplacement = treeService.GetNodesValueByCodes(companyTypeFormulas, document.PeriodId, companyType);

            }

            foreach (var dynamicField in dynamicFields)
            {
                // Writes the substituted text back into the formula's Value. Later reads in this
                // loop, and any other holder of the same formula object, see the substituted form.
                dynamicField.Value = FormulaCalculator.ReplaceFormulaPlaceholdersWithValues((dynamicField.Value?.ToString()) ?? dynamicField.Formula, companyReplacement);

                var colIdMapper = FormulaExtractor.ExtractTableColumns((dynamicField.Value?.ToString()) ?? dynamicField.Formula)
                    .ToDictionary(entry => entry.Key, entry => entry.Value);

                // The source field matching the formula's field order is looked up and passed to
                // BuildFormulaElement even when none is found.
                var field = sourceTable.Fields.FirstOrDefault(f => f.Order == dynamicField.FieldOrder);

                elements.Add(BuildFormulaElement((dynamicField.Value?.ToString()) ?? dynamicField.Formula, field, colIdMapper));
            }


            return elements;

        }
    }
}
