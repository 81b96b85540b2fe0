/*
 * Builds destination-table rows from a dynamic source table for an aggregation document, and saves
 * them in MongoDB segment by segment. ProcessAggregation pages through the filtered source rows.
 * When a calculation table is set, it runs a per-row aggregate query
 * (GetAggregationCalculationFilter, GetAggregationCalculationGroup,
 * AddCalculationFirstRowNeedsToGroup, GetCalculationGroupOutputOld) or a plain first-row query
 * (GetCalculationFirstRow) for that row. It then builds each row with BuildAggregationRow and
 * stamps it with CompleteBuiltAggregationRow. When destination keys exist, rows whose key
 * combination is already stored or already queued are dropped. Values from the calculation table
 * travel under FirstNeeded-formatted names, so both query paths feed BuildAggregationRow the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.Utility.Extensions;
using Domino.ActionLogger;
using Domino.CommonResource.Enums;
using Domino.FileStorage;
using Domino.Utility;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using FluentValidation;
using Newtonsoft.Json;
using ExcelDataReader;
using MongoDB.Driver;
using Domino.Cache;
using Domino.FileIO;
using DynamicTitles = Domino.CommonResource.Constants.DynamicTitles;
using CalculationValueType = Domino.CommonResource.Enums.DynaimcTableEnums.CalculationValueType;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Aggregation

        /// <summary>
        /// Stops quietly, with no error added, whenever the process status is no longer Started. It
        /// stops with an error in the process output when a segment fails to save, and then reads
        /// no later segment.
        /// </summary>
        private void ProcessAggregation(CalculateAggregationModel input,ProcessingUpdateModel process)
        {
            var properties = input.Document.AggregationProperties();
            var document = input.Document;
            var sourceTable = input.SourceTable;
            var sourcePeriodId = input.SourcePeriodId;
            var aggregationSourceFilter = GetAggregationSourceFilter(document, sourceTable, sourcePeriodId.Value);
            var allDataCount = GetMatchedCount(input.SourceTable.Code, input.SourcePeriodId.Value, input.SourcePeriodReferencePeriodId.Value, aggregationSourceFilter);
            if (processService.GetProcessStatus(process.Id) != ProcessStatus.Started)
                return;
            // Progress is reported every allDataCount / Share rows; for example, 1000 rows with
            // Share 10 gives updates at rows 100, 200 and so on up to 1000. With fewer rows than
            // Share this is 0, and the counter, which starts at 1, never matches, so no update is
            // sent.
            var skipUpdateCounter = allDataCount / process.Share;
            long step = skipUpdateCounter;
            int updateCounter = 0;
            bool existDestinationKeys = properties.DestinationKeys != null && properties.DestinationKeys.Any();
            // Calculation-table field ids whose first matching row value is needed; the list is
            // empty when no calculation table is configured.
            var calcFirstRowNeeds = GetCalculationFirstRowNeeds(properties);
            // Serial number handed to the next built row; it advances only when a row is accepted,
            // so serial numbers stay contiguous over inserted rows.
            int destinationIndex = 1;
            // Page size for reading source rows; GetDataSegment takes a 1-based segment number.
            var skip = 20000;
            var dataSegmentCount = GetDataSegmentCount(allDataCount, skip);
            for (int i = 0; i < dataSegmentCount; i++)
            {
                var data = GetDataSegment(input.SourceTable.Code, input.SourcePeriodId.Value, input.SourcePeriodReferencePeriodId.Value, i + 1, skip, aggregationSourceFilter);
                if (!data.Any()) break;
                List<BsonDocument> existingCombinations = new List<BsonDocument>();
                List<BsonDocument> destinationAlreadyUnique = new List<BsonDocument>();
                if (existDestinationKeys)
                {
                    // Re-read for every segment from the destination collection, filtered by this
                    // document's period and id, so that rows from earlier segments count as
                    // existing once they are saved.
                    existingCombinations =
                         AlreadyUniqueCombinations(input.DestinationTable.Code,
                         input.Document.PeriodId, input.ReferencePeriodId, input.Document.Id,
                         properties.DestinationKeys);
                }
                List<BsonDocument> insertBatchDocuments = new List<BsonDocument>();
                foreach (var sourceRow in data)
                {
                    if (processService.GetProcessStatus(process.Id) !=
                       ProcessStatus.Started) return;
                    updateCounter++;
                    if (updateCounter == step)
                    {
                        processService.UpdateProcess(process);
                        step += skipUpdateCounter;
                    }
                    BsonDocument calcFirstRow = null;
                    BsonDocument insertRow = null;
                    BsonDocument diskUseTest = null;
                    if (input.CalculationTable != null)
                    {
                        // The calculation filter is built for each source row because the
                        // condition may refer to that row's values.
                        var calcFilter = GetAggregationCalculationFilter(input.Document, input.SourceTable,
                            input.CalculationPeriodId.Value, input.CalculationTable, sourceRow);
                        var groupFirst = GetAggregationCalculationGroup(properties.DestinationValues, new BsonDocument());
                        if (groupFirst != null)
                        {
                            AddCalculationFirstRowNeedsToGroup(groupFirst, calcFirstRowNeeds);
                            diskUseTest = GetCalculationGroupOutputOld(input.CalculationTable.Code, input.CalculationPeriodId.Value, input.CalculationPeriodReferencePeriodId.Value, calcFilter, groupFirst,
                                properties.DestinationValues, calcFirstRowNeeds);
                            // When no first-row fields are needed, an empty (non-null) row is
                            // produced even if the aggregate returned nothing, so the source row
                            // is still processed. When fields are needed but no calculation rows
                            // matched, the result is null and the source row is skipped.
                            calcFirstRow = diskUseTest == null && calcFirstRowNeeds.Any() ? null : ExtractFirstCalculationRow(diskUseTest, calcFirstRowNeeds);

                        }
                        else
                            calcFirstRow = GetCalculationFirstRow(input.CalculationTable.Code, input.CalculationPeriodId.Value, input.CalculationPeriodReferencePeriodId.Value, calcFilter, calcFirstRowNeeds);
                        if (calcFirstRow == null) continue;
                        insertRow = BuildAggregationRow(input.DestinationTable, sourceRow, properties, destinationIndex,
                            calcFirstRow, diskUseTest);
                    }
                    else
                        insertRow = BuildAggregationRow(input.DestinationTable, sourceRow, properties, destinationIndex);

                    if (insertRow == null) continue;
                    // Stamping happens before the key check; key extraction reads only the key
                    // fields, and the stamp is what later lets AlreadyUniqueCombinations find
                    // these rows.
                    CompleteBuiltAggregationRow(insertRow, input.Document.Id, input.Document.PeriodId);
                    if (existDestinationKeys)
                    {
                        var destination = ExtractKeyElements(properties.DestinationKeys, insertRow);
                        // BsonDocument equality compares element names, values and order; both
                        // sides list keys in DestinationKeys order, so a combination matches only
                        // when every extracted key value is equal. A rejected row does not advance
                        // destinationIndex, so the next row reuses that serial number.
                        if (destinationAlreadyUnique.All(x => !x.Equals(destination)) && existingCombinations.All(x => !x.Equals(destination)))
                        {
                            insertBatchDocuments.Add(insertRow);
                            destinationAlreadyUnique.Add(destination);
                            destinationIndex++;
                        }
                    }
                    else
                    {
                        insertBatchDocuments.Add(insertRow);
                        destinationIndex++;
                    }
                }
                // Each segment's accepted rows are saved as one batch before the next segment is
                // read; the returned error, if any, ends the whole run.
                var error = SaveAggregationRows(insertBatchDocuments, input.DestinationTable, input.Document.PeriodId, input.Document.Title);
                if(error!=null)
                {
                    process.Output.Errors.Add(error);
                    return;
                }
            }
        }
        /// <summary>
        /// Example: calculation-table destination values 3 and 5, plus condition right-hand sides 5
        /// and 7, give [3, 5, 7]. A value that is not numeric makes Convert.ToInt32 or int.Parse
        /// throw.
        /// </summary>
        public List<int> GetCalculationFirstRowNeeds(AggregationDocumentProprties properties)
        {
            if (string.IsNullOrEmpty(properties.CalculationTableId))
                return new List<int>();
            var fieldIdsFromProperties = properties.DestinationValues.Where(x => x.CalculationValueType == CalculationValueType.FromCalculationTable).Select(x => Convert.ToInt32(x.Value)).ToList();
            var fieldIdsFromFilter = conditionTranslator.GetConditionPresentationForm(properties.DestinationTableCondition).ConditionSets.Where(x => x.RightSidePhraseType == Domino.CommonResource.Enums.DynaimcTableEnums.DocumentConditionalPhraseType.CalculationTable).Select(x => int.Parse(x.RightSidePhrase)).ToList();
            var neededFields = new List<int>();
            neededFields.AddRange(fieldIdsFromProperties);
            neededFields.AddRange(fieldIdsFromFilter);
            return neededFields.Distinct().ToList();
        }
        /// <summary>
        /// Returns one document per distinct combination of the key fields among rows stored for
        /// this period and document id; referencePeriodId only selects the collection.
        /// </summary>
        public List<BsonDocument> AlreadyUniqueCombinations(int destTableCode, int periodId, int referencePeriodId,
            string documentId, List<int> destinationKeys)
        {
            var uniqueCondition = new BsonDocument
            {
                {
                    DynamicTitles.Match, new BsonDocument
                    {
                        BuildPeriodIdElement(periodId),
                        BuildDocumentIdElement(documentId)
                    }
                }
            };
            // The group _id is a sub-document of all key fields, so the grouping is by the whole
            // combination and not by each key alone.
            var projections = new BsonDocument();
            foreach (var key in destinationKeys)
            {
                projections.Add(new BsonElement(key.ToString(), string.Format(DynamicTitles.Single, key)));
            }

            var groupPhrase = new BsonDocument
            {
                {
                    DynamicTitles.Group, new BsonDocument
                    {
                        {DynamicTitles.ID, projections}
                    }
                }
            };
            // _id is excluded and the key fields are lifted to the top level, giving the same
            // shape ExtractKeyElements builds for comparison.
            var countPhrase = new BsonDocument
            {
                {DynamicTitles.ID, 0}
            };
            foreach (var key in destinationKeys)
            {
                countPhrase.Add(new BsonElement(key.ToString(), string.Format(DynamicTitles.Firsts, key)));
            }

            var projectPhrase = new BsonDocument
            {
                {
                    DynamicTitles.Project, countPhrase
                }
            };
            var pipeline = new[]
            {
                uniqueCondition,
                groupPhrase,
                projectPhrase
            };
            // AllowDiskUse lets MongoDB spill large group stages to disk instead of failing on its
            // memory limit.
            var options = new AggregateOptions
            {
                AllowDiskUse = true
            };
            var aggregation = GetDynamicCollection(destTableCode, periodId, referencePeriodId)
                .Aggregate<BsonDocument>(pipeline, options);
            return aggregation.ToList();
        }
        /// <summary>
        /// Uses the properties' CalculationPeriodId when it is set and non-zero, and otherwise the
        /// document's own period.
        /// </summary>
        public BsonDocument GetAggregationCalculationFilter(DynamicDocumentViewModel document, TableViewModel sourceTable, 
            TableViewModel calcTable = null, BsonDocument sourceRow = null)
        {
            var properties = document.AggregationProperties();
            var calcPeriodId = properties.CalculationPeriodId != null && properties.CalculationPeriodId != 0
                ? properties.CalculationPeriodId.Value : document.PeriodId;
            // The base filter keeps only rows in the calculation period that are active and whose
            // temp deleted flag is false.
            var filter = new List<BsonDocument> { new BsonDocument(BuildPeriodIdElement(calcPeriodId)),
                new BsonDocument(BuildStateTypeElement(StateType.Active)),
                new BsonDocument {{
                        DynamicTitles.Temp, new BsonDocument
                        {{BasicFields.IsDeletedFlag, false}}
                    }
                } };
            // An empty condition, or one that fails validation against the calculation and source
            // fields, leaves only the base filter. calcTable must be supplied whenever a condition
            // is set, because its Fields are read here.
            if (string.IsNullOrEmpty(properties.CalculationTableCondition) ||
                !IsFormulaValid(properties.CalculationTableCondition, calcTable.Fields,
                    sourceTable.Fields)
            )
            {
                return new BsonDocument
                {
                    {
                        DynamicTitles.Match, AllExpression(filter)
                    }
                };
            }

            // The condition is translated with the current source row, so the match depends on
            // that row's values.
            var calcFilter =
                (BsonDocument)conditionTranslator.TurnConditionPhraseToMatchPhrase(
                    properties.CalculationTableCondition,
                    calcTable.Fields, sourceRow);
            filter.Add(calcFilter);
            return new BsonDocument
            {
                {
                    DynamicTitles.Match, AllExpression(filter)
                }
            };

        }
        /// <summary>
        /// Same filter as the overload above, except that the caller passes the calculation period
        /// explicitly instead of having it derived from the properties.
        /// </summary>
        public BsonDocument GetAggregationCalculationFilter(DynamicDocumentViewModel document, TableViewModel sourceTable,int calcPeriodId,
            TableViewModel calcTable = null, BsonDocument sourceRow = null)
        {
            var properties = document.AggregationProperties();
            var filter = new List<BsonDocument> { new BsonDocument(BuildPeriodIdElement(calcPeriodId)),
                                        new BsonDocument(BuildStateTypeElement(StateType.Active)),
                                        new BsonDocument {{
                        DynamicTitles.Temp, new BsonDocument
                        {{BasicFields.IsDeletedFlag, false}}
                    }
                } };
            if (string.IsNullOrEmpty(properties.CalculationTableCondition) ||
                !IsFormulaValid(properties.CalculationTableCondition, calcTable.Fields,
                    sourceTable.Fields)
            )
            {
                return new BsonDocument
                {
                    {
                        DynamicTitles.Match, AllExpression(filter)
                    }
                };
            }

            var calcFilter =
                (BsonDocument)conditionTranslator.TurnConditionPhraseToMatchPhrase(
                    properties.CalculationTableCondition,
                    calcTable.Fields, sourceRow);
            filter.Add(calcFilter);
            return new BsonDocument
            {
                {
                    DynamicTitles.Match, AllExpression(filter)
                }
            };

        }
        /// <summary>
        /// Builds a single $group stage with one accumulator per destination field. Types other
        /// than Count, Min, Max, Sum and Average add nothing.
        /// </summary>
        public BsonDocument GetAggregationCalculationGroup(List<DestinationValueProperty> propertiesDestinationValues)
        {
            var groupDocuments = new List<BsonElement>();
            foreach (var destinationValue in propertiesDestinationValues)
            {
                BsonDocument groupInner = null;
                switch (destinationValue.CalculationValueType)
                {
                    case CalculationValueType.Count:
                        groupInner = new BsonDocument { { "$sum", 1 } };
                        break;
                    case CalculationValueType.Min:
                        groupInner = new BsonDocument
                            {{ "$min", string.Format(DynamicTitles.Single, destinationValue.Value) }};
                        break;
                    case CalculationValueType.Max:
                        groupInner = new BsonDocument
                            {{ "$max", string.Format(DynamicTitles.Single, destinationValue.Value) }};
                        break;
                    case CalculationValueType.Sum:
                        groupInner = FieldValueExpression(destinationValue.Value.ToString());
                        break;
                    case CalculationValueType.Average:
                        groupInner = FieldNegationExpression(destinationValue.Value.ToString());
                        break;
                }
                // If two destination values target the same field, only the first accumulator is
                // kept.
                if (groupInner == null || groupDocuments.Any(x => x.Name == destinationValue.DestinationField.ToString())) continue;

                groupDocuments.Add(new BsonElement($"{destinationValue.DestinationField}", groupInner));
            }
            // Null tells the caller that no aggregate is configured, and it falls back to
            // GetCalculationFirstRow.
            if (!groupDocuments.Any()) return null;
            // A constant _id collapses every matched row into one group, so the stage yields at
            // most one document.
            var innerGroup = new BsonDocument { { DynamicTitles.ID, "" } };
            innerGroup.AddRange(groupDocuments);
            var countPhrase = new BsonDocument
                        {
                            {
                                DynamicTitles.Group, innerGroup
                            }
                        };
            return countPhrase;
        }

        /// <summary>
        /// Extends the group stage in place with a $first accumulator for each needed field, so one
        /// query returns both the aggregates and the first-row values. The stage must already
        /// contain a group element.
        /// </summary>
        public void AddCalculationFirstRowNeedsToGroup(BsonDocument groupPhrase, List<int> neededFields)
        {
            if (!neededFields.Any()) return;
            groupPhrase.TryGetValue(DynamicTitles.Group, out BsonValue firstGroup);
            var innerFirst = firstGroup.AsBsonDocument;
            foreach (var field in neededFields)
            {
                innerFirst.Add(new BsonElement(string.Format(DynamicTitles.FirstNeededIndex, field), new BsonDocument { { "$first", string.Format(DynamicTitles.Single, field) } }));
            };
            groupPhrase.SetElement(new BsonElement(DynamicTitles.Group, innerFirst));
        }
        /// <summary>
        /// Runs match, group and project on the calculation collection. Returns null when the group
        /// stage is null, or when no row matches, because $group over no input produces no
        /// document.
        /// </summary>
        public BsonDocument GetCalculationGroupOutputOld(int tableCode, int periodId, int referencePeriodId, BsonDocument matchPhrase, BsonDocument groupPhrase,
            List<DestinationValueProperty> propertiesDestinationValues, List<int> calcFirstRowFields)
        {
            if (groupPhrase == null) return null;
            var projectPhrase = GetCalculationGroupProject(propertiesDestinationValues, calcFirstRowFields);
            var pipeline = new[] { matchPhrase, groupPhrase, projectPhrase };
            var options = new AggregateOptions { AllowDiskUse = true };
            var aggregation = GetDynamicCollection(tableCode, periodId, referencePeriodId).Aggregate<BsonDocument>(pipeline, options);
            return aggregation.FirstOrDefault();
        }
        /// <summary>
        /// Keeps each destination field once and each first-needed field; _id is not excluded, so
        /// MongoDB includes it by default.
        /// </summary>
        public BsonDocument GetCalculationGroupProject(List<DestinationValueProperty> propertiesDestinationValues,
            List<int> calcFirstRowFields)
        {
            List<BsonElement> projectElements = new List<BsonElement>();
            foreach (var destinationValue in propertiesDestinationValues)
            {
                if (!projectElements.Any(x => x.Name == destinationValue.DestinationField.ToString()))
                {
                    projectElements.Add(new BsonElement(destinationValue.DestinationField.ToString(), 1));
                }
            }
            foreach (var field in calcFirstRowFields)
            {
                projectElements.Add(new BsonElement(string.Format(DynamicTitles.FirstNeededIndex, field), 1));
            }
            var inner = new BsonDocument();
            inner.AddRange(projectElements);
            var projectPhrase = new BsonDocument
            {
                {
                    DynamicTitles.Project, inner
                }
            };
            return projectPhrase;
        }
        /// <summary>
        /// Renames each FirstNeededIndex output to its FirstNeeded name, which is the name
        /// GetCalculationFirstRow produces, so BuildAggregationRow reads both paths alike. Fields
        /// absent from the result are left out. The input must be non-null whenever neededFields is
        /// not empty.
        /// </summary>
        public BsonDocument ExtractFirstCalculationRow(BsonDocument groupCalculatedPhrase, List<int> neededFields)
        {
            var firstRow = new BsonDocument();
            foreach (var field in neededFields)
            {
                if (groupCalculatedPhrase.TryGetElement(string.Format(DynamicTitles.FirstNeededIndex, field),
                    out BsonElement firstValue))
                {
                    firstRow.Add(new BsonElement(string.Format(DynamicTitles.FirstNeeded, field), firstValue.Value));
                }
            }
            return firstRow;
        }
        /// <summary>
        /// Projects only the needed FirstNeeded-named fields, with _id removed, from the first
        /// matched calculation row; returns null when nothing matches.
        /// </summary>
        public BsonDocument GetCalculationFirstRow(int tableCode, int periodId, int referencePeriodId, BsonDocument matchPhrase, List<int> calcFirstRowFields)
        {
            var projectElements = new List<BsonElement>();
            foreach (var field in calcFirstRowFields)
            {
                projectElements.Add(new BsonElement(string.Format(DynamicTitles.FirstNeeded, field), 1));
            }
            var inner = new BsonDocument { { DynamicTitles.ID, 0 } };
            inner.AddRange(projectElements);
            var projectPhrase = new BsonDocument
            {
                {
                    DynamicTitles.Project, inner
                }
            };
            var pipeline = new[] { matchPhrase, projectPhrase };
            var options = new AggregateOptions { AllowDiskUse = true };
            var aggregation = GetDynamicCollection(tableCode, periodId, referencePeriodId)
                .Aggregate<BsonDocument>(pipeline, options);
            return aggregation.FirstOrDefault();
        }
        /// <summary>
        /// Walks the destination values, matching each one to the destination field whose Order
        /// equals its DestinationField; values with no such field are skipped. Returns a possibly
        /// empty document, never null.
        /// </summary>
        public BsonDocument BuildAggregationRow(TableViewModel desTable, BsonDocument sourceRow,
           AggregationDocumentProprties properties, int index, BsonDocument calcRow = null,
           BsonDocument calcGroupResult = null)
        {
            var insertRow = new BsonDocument();

            foreach (var destinationValue in properties.DestinationValues)
            {
                var desField = desTable.Fields.FirstOrDefault(x => x.Order == destinationValue.DestinationField);
                if (desField != null)
                {
                    bool existElement = false;
                    BsonValue bsonValue = BsonNull.Value;

                    switch (destinationValue.CalculationValueType)
                    {
                        case CalculationValueType.SerialNumber:
                            // The serial number is converted to the destination field's data type
                            // and format.
                            bsonValue = index.CheckToBsonValue(desField.DataType, desField.DataFormat);
                            existElement = true;

                            break;
                        case CalculationValueType.Count:
                        case CalculationValueType.Min:
                        case CalculationValueType.Max:
                        case CalculationValueType.Sum:
                        case CalculationValueType.Average:
                            // Aggregate results are read from the group output under the
                            // FirstNeeded-formatted destination field name; without a group result
                            // the field is omitted.
                            existElement = calcGroupResult != null &&
                     calcGroupResult.TryGetValue(string.Format(DynamicTitles.FirstNeeded, destinationValue.DestinationField), out bsonValue);
                            break;
                        case CalculationValueType.FromSourceTable:
                            existElement = sourceRow.TryGetValue(destinationValue.SourceField.ToString(), out bsonValue);
                            if (existElement && HasValueRange(destinationValue))
                            {
                                var text = bsonValue.ToString();
                                // ValueFrom and ValueTo form a 1-based inclusive range, clamped to
                                // the text. For example, "ABCDEFG" with range 3..5 gives start 2,
                                // length 3, "CDE"; "AB" with the same range gives start 2, length
                                // 0, "".
                                var start = Math.Min(destinationValue.ValueFrom - 1, text.Length);
                                bsonValue = text.Substring(start,
                                    Math.Min(destinationValue.ValueTo - destinationValue.ValueFrom + 1, text.Length - start));
                            }
                            break;
                        case CalculationValueType.FromCalculationTable:
                            existElement = calcRow != null &&
                                              calcRow.TryGetValue(string.Format(DynamicTitles.FirstNeeded, destinationValue.Value), out bsonValue);
                            if (existElement && HasValueRange(destinationValue))
                            {
                                // Cuts the same 1-based inclusive range from the calculation
                                // value, using ValueFrom and ValueTo directly.
                                bsonValue = bsonValue.ToString().Substring(destinationValue.ValueFrom - 1,
                                    destinationValue.ValueTo - destinationValue.ValueFrom + 1);
                            }
                            break;
                        case CalculationValueType.ConstantValue:
                            bsonValue = destinationValue.Value.CheckToBsonValue(desField.DataType, desField.DataFormat);
                            existElement = true;
                            break;
                    }
                    // Missing values and BSON null leave the field out of the row entirely instead
                    // of storing null.
                    if (existElement && bsonValue != BsonNull.Value)
                    {
                        insertRow.Add(new BsonElement(destinationValue.DestinationField.ToString(), bsonValue));
                    }
                }
            }

            return insertRow;
        }
        /// <summary>
        /// Adds the document id, the active state and the period id that AlreadyUniqueCombinations
        /// and the calculation filters match on.
        /// </summary>
        public void CompleteBuiltAggregationRow(BsonDocument doc, string documentId, int periodId)
        {
            doc.Add(BuildDocumentIdElement(documentId));
            doc.Add(BuildStateTypeElement(StateType.Active));
            doc.Add(BuildPeriodIdElement(periodId));
        }

        /// <summary>
        /// Copies the key fields in DestinationKeys order, so results compare equal to the
        /// projections from AlreadyUniqueCombinations. Keys missing from the row are omitted.
        /// </summary>
        private BsonDocument ExtractKeyElements(List<int> destinationKeys, BsonDocument insertRow)
        {
            var filter = new BsonDocument();
            foreach (var field in destinationKeys)
            {
                if (insertRow.TryGetElement(field.ToString(), out BsonElement val))
                {
                    filter.Add(val);
                }
            }
            return filter;
        }
        #endregion



    }
}
