/*
 * Runs two kinds of dynamic-table work against MongoDB collections, each chosen by table code,
 * period and reference period. The first is an aggregation. ValidateAggregationTables checks the
 * tables and confirms that source rows exist. BuildAggregationModel then resolves the table
 * schemes, the period pairs and the aggregation type through the ordered predicates in
 * DetermineAggregationType. DispatchAggregation passes that model to one runner per type, such as
 * RunAggregationPipeline, which runs match, group and set stages and then processes the rows in
 * 20000-row batches on tasks. The second is a delete cost: RunDynamicCalculation deletes matched
 * source rows page by page in parallel tasks, with writes and progress updates done under a shared
 * lock. A null or zero period id falls back to the current period pair, and most long steps stop
 * once processService no longer reports Processing.
 */
using Domino.CommonResource.Enums.TableEnums;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileIO;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Domino.FileIO.Excel;
using Domino.Utility.Extensions;
using MongoDB.Bson.Serialization;
using System.IO;
using Domino.ViewModels.ViewModels;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Deletes every source row that matches the delete-cost filter, in pages of 20000 rows.
        /// The matches are counted once, one unstarted task is built per page, and the list goes to
        /// ExecuteDeleteCost; source.Cancel is passed to TryExecute as the second callback, which
        /// is bound to the token every task shares.
        /// </summary>
        private void RunDynamicCalculation(DynamicDocumentViewModel document, ProcessingUpdateModel model, DocumentCalculateModel modelCalculate)
        {
            var deleteCostProperties = document.DeleteCostProperties();
            var sourceTable = FindScheme(deleteCostProperties.SourceTableId, modelCalculate.PeriodId, modelCalculate.ReferencePeriodId);
            var sourceTableFilter = BuildDeleteCostFilter(document, sourceTable);
            var sourceMatchedCount = GetMatchedCount(sourceTable.Code, modelCalculate.PeriodId, modelCalculate.ReferencePeriodId, sourceTableFilter);
            var deleteCostProjection = this.BuildFieldMappingDocument(document, sourceTable);

            // The status is read after the filter and count are built, so a process that stopped
            // in the meantime returns before any task exists or any row is deleted.
            if (processService.GetProcessStatus(model.Id) != ProcessStatus.Processing) return;

            // A zero Share becomes 1 before it is used as a divisor, so the integer division below
            // cannot throw DivideByZeroException.
            model.Share = model.Share == 0 ? 1 : model.Share;
            var tempCount = sourceMatchedCount / model.Share;
            var tempHistory = 0;
            var tempTask = tempHistory + tempCount;
            // The same page size feeds the segment count and the skip inside each task; if the two
            // used different values, pages would overlap or leave rows out.
            int size = 20000;
            var docsCount = GetDataSegmentCount(sourceMatchedCount, size);

            object locker = new object();
            var tasks = new List<Task>();
            var source = new CancellationTokenSource();
            var token = source.Token;

            for (int i = 0; i < docsCount; i++)  
            {
                // Copies the loop counter into a local for each pass; if the delegate captured i
                // directly, every task would see the last value of i once the loop has ended.
                var state = i;
                Task task = new Task(delegate
                {
                    var page = state + 1;
                    // Page 1 starts at 0 and page n at (n-1)*20000. For example, state 2 gives
                    // page 3, skip 40000 and limit 20000. The special case for page 1 gives the
                    // same 0 as the formula.
                    var skip = page == 1 ? 0 : (page - 1) * size;
                    var limit = size;
                    var findOptions = new FindOptions() { AllowDiskUse = true };

                    var matchedDocuments = GetMatchedDocuments(sourceTable.Code, modelCalculate.PeriodId, modelCalculate.ReferencePeriodId, sourceTableFilter, sourceTable, skip, limit, findOptions).ToList();
                    var deleteCostDocuments = new List<WriteModel<BsonDocument>>();

                    foreach (var sourceDocument in matchedDocuments)
                    {
                        // Each matched row gives one DeleteOneModel whose filter is built from
                        // that row, so the bulk write removes at most one document per matched
                        // row.
                        var deleteDocumentFilterForDeleteCostDoc = GetDeleteCostFilterForDeleteCost(document, sourceDocument);
                        deleteCostDocuments.Add(new DeleteOneModel<BsonDocument>(deleteDocumentFilterForDeleteCostDoc));
                    }

                    // The shared lock makes the bulk write, the _taskModel update and
                    // UpdateProcess on the shared model run one task at a time, even though the
                    // page reads above run concurrently.
                    lock (locker)
                    {
                        // Only a page with at least one delete request calls BulkWrite; the status
                        // and progress updates below still run for empty pages.
                        if (deleteCostDocuments.Any())
                            GetDynamicCollection(sourceTable.Code, modelCalculate.PeriodId, modelCalculate.ReferencePeriodId).BulkWrite(deleteCostDocuments);
                        _taskModel.TryUpdate(state, state, 0);
                        processService.UpdateProcess(model);
                    }
                }, token);

                tasks.Add(task);
            }

            ExecuteHandler.TryExecute(() => ExecuteDeleteCost(tasks), source.Cancel);
        }

        /// <summary>
        /// Builds a $project stage that maps source Data fields onto destination field orders. It
        /// starts with Data set to 0, then adds one element named "Data.&lt;destination order&gt;"
        /// for each destination value. A destination order that is already present is skipped, so
        /// the first mapping for an order wins. An order that has no matching field in
        /// sourceTable.Fields is skipped as well.
        /// </summary>
        private BsonDocument BuildFieldMappingDocument(DynamicDocumentViewModel document, TableViewModel sourceTable)
        {
            var deleteCostProperties = document.DeleteCostProperties();
            var elements = new BsonDocument() { { DynamicTitles.Data, 0 } };
            foreach (var destinationValue in deleteCostProperties.DestinationValues)
            {
                var dataDocumentElement = default(BsonElement);
                // The lookup uses the same literal dotted name that the Add calls below use, so it
                // finds entries added earlier in this loop.
                if (elements.TryGetElement($"{DynamicTitles.Data}.{destinationValue.DestinationFieldOrder}", out dataDocumentElement)) continue;

                var destinationField = sourceTable.Fields.FirstOrDefault(x => x.Order == destinationValue.DestinationFieldOrder);
                if (destinationField == null) continue;

                // A Currency destination gets the source value negated. With destination order 5
                // and source order 3, the element is "Data.5": { Multiply: ["$Data.3", -1] }, so
                // 120 becomes -120. Other types copy "$Data.3" unchanged.
                if (destinationField.DataType == DataType.Currency)
                {
                    string sourceFieldValue = $"${DynamicTitles.Data}.{destinationValue.SourceFieldOrder}";
                    elements.Add(new BsonElement($"{DynamicTitles.Data}.{destinationValue.DestinationFieldOrder}", new BsonDocument { { MongoQueryManagement.Multiply, new BsonArray() { sourceFieldValue, -1 } } }));
                }
                else
                    elements.Add(new BsonElement($"{DynamicTitles.Data}.{destinationValue.DestinationFieldOrder}", $"${DynamicTitles.Data}.{destinationValue.SourceFieldOrder}"));
            }

            return new BsonDocument { { "$project", elements } };
        }
        /// <summary>
        /// Stamps each document in place with the document id, the Definite state type, the period
        /// id, the delete-cost flag, the current local server time, the temp expiry value and "T"
        /// set to -1.
        /// </summary>
        private void AddDocumentMetadata(DynamicDocumentViewModel document, List<BsonDocument> documents)
        {
            foreach (var temporaryDocument in documents)
            {
                // These three elements use Add. The ones below use SetElement, which replaces an
                // element of the same name or appends one if none exists.
                temporaryDocument.Add(BuildDocumentIdElement(document.Id));
                temporaryDocument.Add(BuildStateTypeElement(StateType.Definite));
                temporaryDocument.Add(BuildPeriodIdElement(document.PeriodId));
                temporaryDocument.SetElement(new BsonElement(isFromDeleteCost, true));
                temporaryDocument.SetElement(new BsonElement(serverCreationDate, new BsonDateTime(DateTime.Now)));
                temporaryDocument.SetElement(new BsonElement(tempExpireTime, tempExpireTimeValue));
                temporaryDocument.SetElement(new BsonElement("T", new BsonDouble(-1)));

                var elementOfId = default(BsonElement);
                // Code is written only when the row lacks it, so an existing code is kept and
                // document.Code serves only as a fallback.
                if (!temporaryDocument.TryGetElement(DynamicTitles.Code, out elementOfId))
                    temporaryDocument.SetElement(new BsonElement(DynamicTitles.Code, document.Code.ToString()));
            }
        }
        /// <summary>
        /// Returns the first error found, or null when every check passes. Tables are checked in
        /// this order: destination, source, then the calculation table, which is checked only when
        /// its id is non-empty. Last, the source must have at least one matching row, or
        /// CancelCalculationNoSourceRecord is returned with the document title.
        /// </summary>
        private ErrorMessage ValidateAggregationTables(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            var aggregationProperties = document.AggregationProperties();
            var destinationError = CheckTable(periodId, referencePeriodId, aggregationProperties.DestinationTableId, document.Title, DynamicTableUsage.Destination);
            if (destinationError != null) return destinationError;

            var sourceError = CheckTable(periodId, referencePeriodId, aggregationProperties.SourceTableId, document.Title, DynamicTableUsage.Source);
            if (sourceError != null) return sourceError;

            if (!string.IsNullOrEmpty(aggregationProperties.CalculationTableId))
            {
                var calculationError = CheckTable(periodId, referencePeriodId, aggregationProperties.CalculationTableId, document.Title, DynamicTableUsage.Calculation);
                if (calculationError != null) return calculationError;
            }

            var sourceTable = FindScheme(aggregationProperties.SourceTableId, periodId, referencePeriodId);
            // The count runs in the source period's collection, which differs from periodId when
            // the document names its own source period; periodId and referencePeriodId are used
            // here only to load the table scheme.
            var sourcePeriodAndReferencePeriod = GetAggregationSourcePeriodAndReference(document);
            var sourceFilter = GetAggregationSourceFilter(document, sourceTable, sourcePeriodAndReferencePeriod.Item1);

            if (GetMatchedCount(sourceTable.Code, sourcePeriodAndReferencePeriod.Item1, sourcePeriodAndReferencePeriod.Item2, sourceFilter) == 0)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.CancelCalculationNoSourceRecord,
                    KeyValues = { new KeyValuePair() { Key = Keys.DynamicTableKey, Value = document.Title } }
                };
            }
            return null;
        }

        /// <summary>
        /// Every table scheme is loaded with the current periodId and referencePeriodId. The source
        /// and calculation period pairs come from the resolvers, so data can be read from a period
        /// other than the one the schemes came from. When no calculation table id is set, the
        /// calculation table and its period fields stay unset.
        /// </summary>
        private CalculateAggregationModel BuildAggregationModel(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            var aggregationProperties = document.AggregationProperties();
            var model = new CalculateAggregationModel
            {
                Document = document,
                SourceTable = FindScheme(aggregationProperties.SourceTableId, periodId, referencePeriodId),
                DestinationTable = FindScheme(aggregationProperties.DestinationTableId, periodId, referencePeriodId),
                AggregationType = DetermineAggregationType(aggregationProperties),
                ReferencePeriodId = referencePeriodId
            };

            var sourcePeriodAndReferencePeriod = GetAggregationSourcePeriodAndReference(aggregationProperties.SourcePeriodId, periodId, referencePeriodId);
            model.SourcePeriodId = sourcePeriodAndReferencePeriod.Item1;
            model.SourcePeriodReferencePeriodId = sourcePeriodAndReferencePeriod.Item2;

            if (!string.IsNullOrEmpty(aggregationProperties.CalculationTableId))
            {
                model.CalculationTable = FindScheme(aggregationProperties.CalculationTableId, periodId, referencePeriodId);
                var calculationPeriodAndReferencePeriod = GetAggregationCalculationPeriodAndReference(aggregationProperties.CalculationPeriodId, periodId, referencePeriodId);
                model.CalculationPeriodId = calculationPeriodAndReferencePeriod.Item1;
                model.CalculationPeriodReferencePeriodId = calculationPeriodAndReferencePeriod.Item2;
            }

            return model;
        }

        /// <summary>
        /// The first test that holds decides the type, so the order settles overlaps. The
        /// keyed-copy and source-calculation tests exclude each other, since one needs an empty
        /// calculation table id and the other a non-empty one. The condition check is computed once
        /// and shared by both value tests. A case that fails every test is ManualCalculation,
        /// unless the destination type is NotInfluentialOnCalculation, which gives
        /// AutomaticCalculation.
        /// </summary>
        private AggregationType DetermineAggregationType(AggregationDocumentProprties aggregationProperties)
        {
            if (IsKeyedCopyAggregation(aggregationProperties)) return AggregationType.NoCalculation;
            if (IsSourceCalculationAggregation(aggregationProperties)) return AggregationType.SourceTableCalculation;
            if (IsUnkeyedCopyAggregation(aggregationProperties)) return AggregationType.TableCalculation;
            var areConditionForCalculationAndDestinationValid = IsConditionalAggregation(aggregationProperties);
            if (AllDestinationValuesMatchCalculation(aggregationProperties, areConditionForCalculationAndDestinationValid)) return AggregationType.Conditional;
            if (AllDestinationValuesMatchSource(aggregationProperties, areConditionForCalculationAndDestinationValid)) return AggregationType.NotConditional;
            if (aggregationProperties.DestinationCalculationType != DestinationCalculationType.NotInfluentialOnCalculation) return AggregationType.ManualCalculation;
            return AggregationType.AutomaticCalculation;
        }

        /// <summary>
        /// Matches a copy into a different table with no calculation table, a
        /// NotInfluentialOnCalculation destination and at least one destination key; a null key
        /// list counts as no keys.
        /// </summary>
        private bool IsKeyedCopyAggregation(AggregationDocumentProprties aggregationProperties)
        {
            return string.IsNullOrEmpty(aggregationProperties.CalculationTableId)
                && aggregationProperties.DestinationCalculationType == DestinationCalculationType.NotInfluentialOnCalculation
                && aggregationProperties.SourceTableId != aggregationProperties.DestinationTableId
                && aggregationProperties.DestinationKeys != null && aggregationProperties.DestinationKeys.Any();
        }

        /// <summary>
        /// The same test as the keyed copy, except that the destination keys must be null or empty.
        /// </summary>
        private bool IsUnkeyedCopyAggregation(AggregationDocumentProprties aggregationProperties)
        {
            return string.IsNullOrEmpty(aggregationProperties.CalculationTableId)
                && aggregationProperties.DestinationCalculationType == DestinationCalculationType.NotInfluentialOnCalculation
                && aggregationProperties.SourceTableId != aggregationProperties.DestinationTableId
                && (aggregationProperties.DestinationKeys == null || !aggregationProperties.DestinationKeys.Any());
        }

        /// <summary>
        /// First requires that source and destination are the same table, a calculation table is
        /// set, the type is ByCalculationTable, and both condition strings are non-empty and
        /// contain no '#'. The parsed calculation side must then have at least as many condition
        /// sets as the destination side, and at least one of them with a right-hand phrase. Every
        /// destination set also needs a right-hand phrase.
        /// </summary>
        private bool IsConditionalAggregation(AggregationDocumentProprties aggregationProperties)
        {
            if (!(aggregationProperties.SourceTableId == aggregationProperties.DestinationTableId
                && !string.IsNullOrEmpty(aggregationProperties.CalculationTableId)
                && aggregationProperties.DestinationCalculationType == DestinationCalculationType.ByCalculationTable
                && !string.IsNullOrEmpty(aggregationProperties.CalculationTableCondition) && !aggregationProperties.CalculationTableCondition.Contains("#")
                && !string.IsNullOrEmpty(aggregationProperties.DestinationTableCondition) && !aggregationProperties.DestinationTableCondition.Contains("#")))
            {
                return false;
            }

            var calculationConditions = conditionTranslator.GetConditionPresentationForm(aggregationProperties.CalculationTableCondition);
            var destinationConditions = conditionTranslator.GetConditionPresentationForm(aggregationProperties.DestinationTableCondition);

            if (!(calculationConditions.ConditionSets.Count >= destinationConditions.ConditionSets.Count && calculationConditions.ConditionSets.Any(x => !string.IsNullOrEmpty(x.RightSidePhrase)) && destinationConditions.ConditionSets.All(x => !string.IsNullOrEmpty(x.RightSidePhrase)))) return false;

            // Each destination right-hand phrase must equal some calculation right-hand phrase
            // exactly. For example, calculation phrases {"A","B"} with destination {"B"} pass,
            // while destination {"C"} fails.
            foreach (var destinationConditionSet in destinationConditions.ConditionSets)
            {
                if (!calculationConditions.ConditionSets.Any(calculateConditionSet => calculateConditionSet.RightSidePhrase == destinationConditionSet.RightSidePhrase))
                    return false;
            }

            return true;
        }

        private bool AllDestinationValuesMatchCalculation(AggregationDocumentProprties aggregationProperties, bool areConditionForCalculationAndDestinationValid)
        {
            // All over an empty DestinationValues list is true, so valid conditions with no
            // destination values give Conditional.
            if (areConditionForCalculationAndDestinationValid)
                return aggregationProperties.DestinationValues.All(x => x.CalculateCondition);
            return false;
        }

        private bool AllDestinationValuesMatchSource(AggregationDocumentProprties aggregationProperties, bool areConditionForCalculationAndDestinationValid)
        {
            if (areConditionForCalculationAndDestinationValid)
                return aggregationProperties.DestinationValues.All(x => x.ZeroingWhenSettling);
            return false;
        }

        /// <summary>
        /// Matches a calculation table equal to the source but different from the destination, with
        /// a NotInfluentialOnCalculation type, at least one key and at least one value with
        /// ZeroingWhenSettling.
        /// </summary>
        private bool IsSourceCalculationAggregation(AggregationDocumentProprties aggregationProperties)
        {
            return !string.IsNullOrEmpty(aggregationProperties.CalculationTableId)
                && aggregationProperties.DestinationCalculationType == DestinationCalculationType.NotInfluentialOnCalculation
                && aggregationProperties.SourceTableId == aggregationProperties.CalculationTableId
                && aggregationProperties.SourceTableId != aggregationProperties.DestinationTableId
                && aggregationProperties.DestinationKeys != null && aggregationProperties.DestinationKeys.Any()
                && aggregationProperties.DestinationValues.Any(x => x.ZeroingWhenSettling);
        }

        /// <summary>
        /// A null or 0 SourcePeriodId means the document's own period and reference period are
        /// used. Any other id, say 7, gives (7, GetReferencePeriodId(7)).
        /// </summary>
        public Tuple<int, int> GetAggregationSourcePeriodAndReference(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var sourcePeriodId = aggregationProperties.SourcePeriodId == null || aggregationProperties.SourcePeriodId == 0 ? document.PeriodId : aggregationProperties.SourcePeriodId.Value;
            var sourceReferencePeriodId = aggregationProperties.SourcePeriodId == null || aggregationProperties.SourcePeriodId == 0 ? document.ReferencePeriodId : periodService.GetReferencePeriodId(aggregationProperties.SourcePeriodId.Value);

            return Tuple.Create(sourcePeriodId, sourceReferencePeriodId);
        }

        /// <summary>
        /// Uses the same rule as the document overload, except that the fallback is the periodId
        /// and referencePeriodId passed in; BuildAggregationModel uses this form.
        /// </summary>
        public Tuple<int, int> GetAggregationSourcePeriodAndReference(int? sourcePeriodId, int periodId, int referencePeriodId)
        {
            var sourcePeriodIdValue = sourcePeriodId == null || sourcePeriodId == 0 ? periodId : sourcePeriodId.Value;
            var sourceReferencePeriodId = sourcePeriodId == null || sourcePeriodId == 0 ? referencePeriodId : periodService.GetReferencePeriodId(sourcePeriodId.Value);

            return Tuple.Create(sourcePeriodIdValue, sourceReferencePeriodId);
        }

        /// <summary>
        /// The calculation-period counterpart: a null or 0 CalculationPeriodId falls back to the
        /// document's pair, and any other id has its reference period looked up.
        /// </summary>
        public Tuple<int, int> GetAggregationCalculationPeriodAndReference(DynamicDocumentViewModel document)
        {
            var aggregationProperties = document.AggregationProperties();
            var calculationPeriodId = aggregationProperties.CalculationPeriodId == null || aggregationProperties.CalculationPeriodId == 0 ? document.PeriodId : aggregationProperties.CalculationPeriodId.Value;
            var calculationReferencePeriodId = aggregationProperties.CalculationPeriodId == null || aggregationProperties.CalculationPeriodId == 0 ? document.ReferencePeriodId : periodService.GetReferencePeriodId(aggregationProperties.CalculationPeriodId.Value);

            return Tuple.Create(calculationPeriodId, calculationReferencePeriodId);
        }

        public Tuple<int, int> GetAggregationCalculationPeriodAndReference(int? calculationPeriodId, int periodId, int referencePeriodId)
        {
            var calculationPeriodIdValue = calculationPeriodId == null || calculationPeriodId == 0 ? periodId : calculationPeriodId.Value;
            var calculationReferencePeriodId = calculationPeriodId == null || calculationPeriodId == 0 ? referencePeriodId : periodService.GetReferencePeriodId(calculationPeriodId.Value);

            return Tuple.Create(calculationPeriodIdValue, calculationReferencePeriodId);
        }

        /// <summary>
        /// Builds a match stage on period id, the Definite state type and a Temp condition with the
        /// deleted flag false. The period is derived by the same null-or-0 rule as
        /// GetAggregationSourcePeriodAndReference.
        /// </summary>
        public BsonDocument GetAggregationSourceFilter(DynamicDocumentViewModel document, TableViewModel sourceTable)
        {
            var aggregationProperties = document.AggregationProperties();
            var periodId = aggregationProperties.SourcePeriodId == null || aggregationProperties.SourcePeriodId == 0 ? document.PeriodId : aggregationProperties.SourcePeriodId.Value;
            List<BsonDocument> filter = new List<BsonDocument>() { new BsonDocument(BuildPeriodIdElement(periodId)), new BsonDocument(BuildStateTypeElement(StateType.Definite)), new BsonDocument { { DynamicTitles.Temp, new BsonDocument { { BasicFields.IsDeletedFlag, false } } } } };

            // An empty source condition, or one that IsFormulaValid rejects, is left out without
            // any error. The stage then matches every row in the period that meets the base
            // conditions.
            if (string.IsNullOrEmpty(aggregationProperties.SourceTableCondition) || !IsFormulaValid(aggregationProperties.SourceTableCondition, sourceTable.Fields))
                return new BsonDocument { { MongoQueryManagement.Match, AllExpression(filter) } };

            filter.Add(conditionTranslator.TurnConditionPhraseToMatchPhrase(aggregationProperties.SourceTableCondition, sourceTable.Fields));
            return new BsonDocument { { MongoQueryManagement.Match, AllExpression(filter) } };
        }

        /// <summary>
        /// Same as the overload above, except that the caller supplies the source period instead of
        /// having it derived from the document.
        /// </summary>
        public BsonDocument GetAggregationSourceFilter(DynamicDocumentViewModel document, TableViewModel sourceTable, int sourcePeriodId)
        {
            var aggregationProperties = document.AggregationProperties();
            List<BsonDocument> filter = new List<BsonDocument>() { new BsonDocument(BuildPeriodIdElement(sourcePeriodId)), new BsonDocument(BuildStateTypeElement(StateType.Definite)), new BsonDocument { { DynamicTitles.Temp, new BsonDocument { { BasicFields.IsDeletedFlag, false } } } } };

            if (string.IsNullOrEmpty(aggregationProperties.SourceTableCondition) || !IsFormulaValid(aggregationProperties.SourceTableCondition, sourceTable.Fields))
                return new BsonDocument { { MongoQueryManagement.Match, AllExpression(filter) } };

            filter.Add(conditionTranslator.TurnConditionPhraseToMatchPhrase(aggregationProperties.SourceTableCondition, sourceTable.Fields));
            return new BsonDocument { { MongoQueryManagement.Match, AllExpression(filter) } };
        }

        /// <summary>
        /// Checks the process status once and then hands the model to one runner per type; a type
        /// with no case here does nothing.
        /// </summary>
        private void DispatchAggregation(CalculateAggregationModel model, ProcessingUpdateModel cachedModel)
        {
            if (processService.GetProcessStatus(cachedModel.Id) != ProcessStatus.Processing) return;

            switch (model.AggregationType)
            {
                case AggregationType.NoCalculation:
                    RunSegmentedAggregation(model, cachedModel);
                    break;
                case AggregationType.TableCalculation:
                    RunProjectedAggregation(model, cachedModel);
                    break;
                case AggregationType.AutomaticCalculation:
                    ProcessAggregation(model, cachedModel);
                    break;
                case AggregationType.ManualCalculation:
                    CalculateAggregation(model, cachedModel);
                    break;
                case AggregationType.Conditional:
                    RunCalculation(model, cachedModel);
                    break;
                case AggregationType.NotConditional:
                    RunDestinationCalculation(model, cachedModel);
                    break;
                case AggregationType.SourceTableCalculation:
                    RunAggregationPipeline(model, cachedModel);
                    break;
            }
        }

        /// <summary>
        /// Runs match, group and set stages on the source period's collection and loads every
        /// resulting row into memory. It completes unique rows into the destination table, then
        /// hands slices of the rows to ProcessBatch on parallel tasks.
        /// </summary>
        private void RunAggregationPipeline(CalculateAggregationModel model, ProcessingUpdateModel cachedModel)
        {
            var document = model.Document;
            var sourceTable = model.SourceTable;
            var sourceDocumentsFilter = GetAggregationSourceFilter(document, sourceTable, model.SourcePeriodId.Value);
            var groupDocument = BuildGroupDocument(model.Document);
            var setStage = BuildSetStage(model.Document);
            // A status check comes before each heavy phase, so a process that stopped midway skips
            // the aggregation, the row completion or the batching that would follow.
            if (processService.GetProcessStatus(cachedModel.Id) != ProcessStatus.Processing) return;

            PipelineDefinition<BsonDocument, BsonDocument> pipeline = new BsonDocument[] { sourceDocumentsFilter, groupDocument, setStage };
            var aggregateOptions = new AggregateOptions { AllowDiskUse = true };
            var rows = GetDynamicCollection(model.SourceTable.Code, model.SourcePeriodId.Value, model.SourcePeriodReferencePeriodId.Value).Aggregate(pipeline, aggregateOptions).ToList();
            processService.UpdateProcess(cachedModel);
            if (processService.GetProcessStatus(cachedModel.Id) != ProcessStatus.Processing) return;

            CompleteUniqueRows(model.Document, model.DestinationTable, rows, 0);
            if (processService.GetProcessStatus(cachedModel.Id) != ProcessStatus.Processing) return;

            // Halves Share and raises it to at least 1: Share 5 gives 2, and Share 1 gives 0 and
            // then 1. With 50000 rows and a share of 2, tempCount and tempTask are both 25000 and
            // are passed to ProcessBatch.
            var share = cachedModel.Share / 2;
            share = share == 0 ? 1 : share;
            var tempCount = rows.Count / share;
            var tempHistory = 0;
            var tempTask = tempHistory + tempCount;
            int size = 20000;
            var docsCount = GetDataSegmentCount(rows.Count, size);

            var tasks = new List<Task>();
            object locker = new object();
            var source = new CancellationTokenSource();
            var token = source.Token;

            for (int i = 0; i < docsCount; i++)
            {
                // page and skip are declared inside the loop body, so each lambda captures its own
                // pair; the boxed i passed as state is never read. With 50000 rows the skips are
                // 0, 20000 and 40000.
                var page = i + 1;
                var skip = page == 1 ? 0 : (page - 1) * size;
                Task task = new Task(state => ProcessBatch(model, cachedModel, rows, skip, size, tempTask, tempCount, locker, token), i, token);
                tasks.Add(task);
            }

            // The tasks are created unstarted and handed to WaitForTasks; ReportFatalCancel is the
            // failure callback and receives the token source and the process model.
            ExecuteHandler.TryExecute(() => WaitForTasks(tasks), () => ReportFatalCancel(source, cachedModel));
        }
    }
}
