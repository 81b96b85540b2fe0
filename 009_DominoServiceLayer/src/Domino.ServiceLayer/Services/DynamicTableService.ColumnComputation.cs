using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Col

        public List<int> ColumnComputationalCalculation(DynamicDocumentViewModel document, ProcessingUpdateModel result, DocumentCalculateModel requirements)
        {
            var nodeIds = new List<int>();

            var properties = document.ColumnProperties();
            var table = FindScheme(properties.SourceTableId, requirements.PeriodId, requirements.ReferencePeriodId);

            var valueDic = CalculateColumnDocument(document, table);

            if (!valueDic.Any())
                return nodeIds;

            if (processService.GetProcessStatus(result.Id) != ProcessStatus.Processing)
                return nodeIds;

            processService.UpdateProcess(result);

            var values = valueDic.Select(x => new SelectItem { Text = x.Value, Value = x.Key }).ToList();

            if (processService.GetProcessStatus(result.Id) != ProcessStatus.Processing)
                return nodeIds;


            treeService.RefreshNodeValues(values, requirements.PeriodId, requirements.CompanyId, requirements.CompanyType, properties.TreeId);
            processService.UpdateProcess(result);
            nodeIds = values.Select(x => x.Value).ToList();

            return nodeIds;
        }

        public Dictionary<int, string> CalculateColumnDocument(DynamicDocumentViewModel document, TableViewModel scheme)
        {
            var properties = document.ColumnProperties();

            //[Stage-1]: Filter
            var firstStage = BuildSourceConditionFilter(properties.SourceTableCondition, scheme.Fields, document.PeriodId);

            //[Stage-2]: Group
            var groupStage = BuildAggregationGroup(properties.DestinationValues);

            //[Stage-3]: InvokeGroup
            var invokeGroupStage = BuildInvokeAggregationGroupFilter(properties.DestinationValues);

            var stages = new BsonDocument[] { firstStage, groupStage, invokeGroupStage };

            var output = GetDynamicCollection(scheme.Code, document.PeriodId, scheme.ReferencePeriodId)
                .Aggregate<BsonDocument>(stages, new AggregateOptions { AllowDiskUse = true })
                .FirstOrDefault();

            if (output == null)
                return new Dictionary<int, string>();

            return output.Elements.ToDictionary(x => Convert.ToInt32(x.Name), x => x.Value.ToString());
        }

        private BsonDocument BuildSourceConditionFilter(string sourceTableCondition, List<FieldViewModel> sourceFields, int periodId)
        {

            var matches = new List<BsonDocument>
            {
                new BsonDocument { BuildPeriodIdElement(periodId) },
                new BsonDocument (BuildStateTypeElement(StateType.Normal)),
                new BsonDocument {
                    { DynamicTitles.Temp, new BsonDocument { { MongoQueryManagement.Ne, false } } }
                }
            };

            if (!string.IsNullOrEmpty(sourceTableCondition) && IsFormulaValid(sourceTableCondition, sourceFields))
                matches.Add(conditionTranslator.TurnConditionPhraseToMatchPhrase(sourceTableCondition, sourceFields));

            return new BsonDocument { { MongoQueryManagement.Match, AllExpression(matches) } };
        }

        private BsonDocument BuildAggregationGroup(List<ColumnDestinationValue> destinationValues)
        {
            var groups = new List<BsonElement>();


            foreach (var item in destinationValues)
            {
                var functionValue = new BsonDocument();
                switch (item.ColumnFunction)
                {
                    case ColumnFunction.Count:
                        {
                            functionValue = new BsonDocument { { MongoQueryManagement.Sum, 1 } };
                            break;
                        }

                    case ColumnFunction.Sum:
                        {
                            functionValue = new BsonDocument { { MongoQueryManagement.Sum, $"${DynamicTitles.Document}.{item.FieldOrder}" } };
                            break;
                        }

                    case ColumnFunction.Min:
                        {
                            functionValue = new BsonDocument { { MongoQueryManagement.Min, $"${DynamicTitles.Document}.{item.FieldOrder}" } };
                            break;
                        }
                    case ColumnFunction.Max:
                        {
                            functionValue = new BsonDocument { { MongoQueryManagement.Max, $"${DynamicTitles.Document}.{item.FieldOrder}" } };
                            break;
                        }
                    case ColumnFunction.Average:
                        {
                            functionValue = new BsonDocument { { MongoQueryManagement.Avg, $"${DynamicTitles.Document}.{item.FieldOrder}" } };
                            break;
                        }
                }

                if (!groups.Any(x => x.Name == item.NodeId.ToString()))
                    groups.Add(new BsonElement(item.NodeId.ToString(), functionValue));
            }

            var idValue = new BsonDocument { { "_id", string.Empty } };

            idValue.AddRange(groups);

            return new BsonDocument { { "$group", idValue } };
        }

        private BsonDocument BuildInvokeAggregationGroupFilter(List<ColumnDestinationValue> destinationValues)
        {
            var groups = new List<BsonElement>();

            foreach (var item in destinationValues)
            {
                var functionValue = 1;

                if (!groups.Any(x => x.Name == item.NodeId.ToString()))
                    groups.Add(new BsonElement(item.NodeId.ToString(), functionValue));
            }

            var idValue = new BsonDocument { { "_id", 0 } };

            idValue.AddRange(groups);

            return new BsonDocument { { "$project", idValue } };
        }

        #endregion

        #region Private

        private List<MongoDB.Bson.BsonElement> BuildColumnComputationElements(DynamicDocumentViewModel document , TableViewModel table)
        {
            var properties = ((DynamicDocumentAddModel)document).ComputationalProperties();

            var result = new List<BsonElement>();

            foreach (var source in properties.SourceFieldFormulas.Where(x => x.Value is List<int>))
            {
                var tableField = ((TableAddModel)table).Fields.FirstOrDefault(x => x.Order == source.FieldOrder);
                if (tableField == null)
                    continue;

                var tableFieldColumnValues = (List<int>)source.Value;

                switch (tableField.DataType)
                {
                    case DataType.Number:
                    case DataType.Numeric:
                    case DataType.Money:
                        {
                            if (tableFieldColumnValues.Count == 1)
                            {
                                result.Add(new BsonElement($"{tableField.Order}", new BsonDocument { { GetDynamicPropertyValue(OperatorMongodb.GetFieldValue), new BsonArray { $"${DynamicTitles.Document}.{tableFieldColumnValues[0]}", 0 } } }));
                            }
                            else
                            {
                                var bsonArray = new BsonArray();
                                foreach (var fieldOrder in tableFieldColumnValues)
                                {
                                    BsonDocument bson = new BsonDocument { { GetDynamicPropertyValue(OperatorMongodb.GetFieldValue), new BsonArray { $"${DynamicTitles.Document}.{fieldOrder}", 0 } } };
                                    bsonArray.Add(bson);
                                }
                                result.Add(new BsonElement($"{tableField.Order}", new BsonDocument { { MongoQueryManagement.Sum, bsonArray } }));
                            }
                            break;
                        }

                    case DataType.Text:
                    case DataType.Bit:
                    case DataType.DateTime:
                        {
                            if (tableFieldColumnValues.Count == 1)
                            {
                                result.Add(new BsonElement($"{tableField.Order}", $"${DynamicTitles.Document}.{tableFieldColumnValues[0]}"));
                            }
                            else
                            {
                                var bsonArray = new BsonArray();
                                foreach (var fieldOrder in tableFieldColumnValues)
                                {
                                    BsonDocument bson = new BsonDocument
                                    {
                                        {
                                            MongoQueryManagement.Concat,new BsonArray
                                            {
                                                $"${DynamicTitles.Document}.{fieldOrder}",
                                                string.Empty
                                            }
                                        }
                                    };
                                    bsonArray.Add(bson);
                                }

                                result.Add(new BsonElement($"{tableField.Order}", new BsonDocument { { MongoQueryManagement.Concat, bsonArray } }));
                            }
                            break;
                        }
                }
            }

            return result;
        }


        private BsonDocument BuildFieldOrderSort(List<ComputeFieldFormula> formulaInfos)
        {
            List<BsonElement> groups = new List<BsonElement>();

            foreach (var destination in formulaInfos)
            {
                if (!groups.Any(x => x.Name == destination.FieldOrder.ToString()))
                {
                    groups.Add(new BsonElement(destination.FieldOrder.ToString(), 1));
                }
            }

            BsonDocument idValue = new BsonDocument { { "_id", 1 } };

            idValue.AddRange(groups);

            return new BsonDocument
            {
                {
                    "$project", idValue
                }
            };
        }

        private ErrorMessage ValidateColumnTable(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            var properties = ((DynamicDocumentAddModel)document).ColumnProperties();

            return CheckTable(periodId, referencePeriodId, properties.SourceTableId, ((DynamicDocumentAddModel)document).Title, DynamicTableUsage.Document);
        }

        private List<BsonDocument> ExecuteAggregationPipeline(DynamicDocumentViewModel document, TableViewModel table, BsonDocument filter, BsonDocument projection, BsonDocument sort, int downloadedFrom, int numberOfDocumentsToDownload, out ErrorMessage errorStore)
        {
            var limit = this.BuildLimitElement(numberOfDocumentsToDownload);
            var skip = this.BuildSkipElement(downloadedFrom, numberOfDocumentsToDownload);
            
            var stages = new BsonDocument[] { filter, skip, limit, projection, sort };
            ErrorMessage errStore = null;
            var finalQueryResult = ExecuteHandler.TryExecute(() =>
            {
                return RunAggregationPipeline(table.Code, document.PeriodId, table.ReferencePeriodId, stages);
            }, () =>
            {
                errStore = new ErrorMessage
                {
                    Code = ErrorCodes.ComputationalLimitationFatalError
                };
                return new List<BsonDocument>();
            });

            errorStore = errStore;

            return finalQueryResult;
        }

// Out of the build: pastes aggregation results into tree nodes through ITreeService.SetNodeValue and the document's
// PaasteSettingType, which no part holds, and nothing calls this method.
#if TREE_PASTE_SETTINGS
        private ErrorMessage SaveTableRecords(DynamicDocumentViewModel document, List<BsonDocument> values, int downloadedFrom, int numberOfDocumentsToDownload)
        {
            return ExecuteHandler.TryExecute(() =>
            {
                List<AggregationResult> doc = values.Select(calcValue =>
                {
                    return new AggregationResult { SourceRow = calcValue };
                }).ToList();

                var properties = document.ColumnProperties();

                return treeService.SetNodeValue(doc, document.PaasteSettingType, document.PeriodId, properties.TreeId);
            }, () =>
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.ComputationalLimitationFatalError
                };
            });
        }
#endif
        #endregion
    }
}
