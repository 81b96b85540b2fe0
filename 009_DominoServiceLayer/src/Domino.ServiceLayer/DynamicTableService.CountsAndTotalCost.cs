/*
 * Counts, cleans up and reports on the MongoDB collections behind dynamic tables. FindScheme
 * resolves a table's schema, and GetDynamicCollection opens that table's document collection for a
 * period and reference period. The estimate methods count matching source and expense-center
 * documents to predict how many records a calculation document will produce. The report path
 * builds an aggregation pipeline: a period/state match, an optional sort, then either a projection
 * or a group, with totals computed by a second aggregation. Period helpers count table schemes,
 * count tables holding data, and delete a period's data or its schemes.
 */
using Domino.CommonResource.Enums.DynaimcTableEnums;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using SortDirection = Domino.CommonResource.Enums.SortDirection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static Domino.Utility.Utility;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Extra Table Data

        /// <summary>
        /// Undoes what an aggregation document wrote to its destination table. The Document type
        /// deletes every record the document produced, the Row type clears the fields it updated
        /// for the companies listed in its destination values, and any other calculation type does
        /// nothing.
        /// </summary>
        private void ProcessAggregationDocument(DynamicDocumentViewModel document, int targetCompanyId)
        {
            var aggregationProperties = document.AggregationProperties();

            var destinationTable = FindScheme(aggregationProperties.DestinationTableId, document.PeriodId,
                targetCompanyId);
            switch (aggregationProperties.DestinationCalculationType)
            {
                case DestinationCalculationType.Document:
                    DeleteDocumentRecords(destinationTable.Code, document.Id, document.PeriodId, targetCompanyId);
                    break;
                case DestinationCalculationType.Row:
                    ClearUpdatedFields(destinationTable.Code, document.Id, document.PeriodId, targetCompanyId,
                        aggregationProperties.DestinationValues.Select(dv => dv.CompanyId).ToList());
                    break;
            }
        }

        /// <summary>
        /// Deletes every document in the table's collection that matches the period filter and
        /// whose document id field equals documentId, so only this document's output for that
        /// period is removed.
        /// </summary>
        private void DeleteDocumentRecords(int sourceTableId, string documentId, int periodId, int referencePeriodId)
        {
            var filter =
                BuildPeriodIdFilter(periodId) &
                Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId, documentId);

            GetDynamicCollection(sourceTableId, periodId, referencePeriodId).DeleteMany(filter);
        }

        /// <summary>
        /// Builds one SelectItem per destination node with null Text so the tree service clears the
        /// value the document had given each node, and returns the refreshed node ids.
        /// Dictionary.Add throws ArgumentException if two destination values share a NodeId.
        /// </summary>
        private List<int> RefreshDestinationNodes(DynamicDocumentViewModel document, CompanyType currCompanyType)
        {
            var specifierColumns = document.ColumnProperties();

            var idNameDictionary = new Dictionary<int, string>();
            foreach (var destinationValue in specifierColumns.DestinationValues)
                idNameDictionary.Add(destinationValue.NodeId, null); // the value the document gave the node is cleared
            // Order of the resulting list follows the dictionary's enumeration, not necessarily
            // the order of DestinationValues.
            var destinationValues = idNameDictionary.Select(idName => new SelectItem
            { Value = idName.Key, Text = idName.Value }).ToList();


            treeService.RefreshNodeValues(destinationValues, document.PeriodId, document.CreatedByCategoryId, currCompanyType, specifierColumns.TreeId);

            return destinationValues.Select(dv => dv.Value).ToList();
        }

        /// <summary>
        /// Removes the cost records this document wrote into its source table for the document's
        /// period.
        /// </summary>
        private void DeleteCostDocuments(DynamicDocumentViewModel document, int targetCompanyId)
        {
            var deleteCostProperties = document.DeleteCostProperties();

            var sourceTable = FindScheme(deleteCostProperties.SourceTableId, document.PeriodId, targetCompanyId);

            // The period condition is built here on the lower-cased PeriodId title rather than
            // through BuildPeriodIdFilter, and the document id is matched as a BSON string.
            var filter = Builders<BsonDocument>.Filter.Eq(DynamicTitles.PeriodId.ToLower(), document.PeriodId) &
                        Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId, new BsonString(document.Id));

            GetDynamicCollection(sourceTable.Code, document.PeriodId, targetCompanyId).DeleteMany(filter);
        }

        /// <summary>
        /// Predicts how many records running the document would create, without writing anything.
        /// Panel documents and unrecognised types yield 0. For ClassicApportionment, document.Code
        /// is passed as the targetCompanyId argument.
        /// </summary>
        public long EstimateCalculatedRecords(DynamicDocumentViewModel document, TableViewModel sourceTable, int referencePeriodId)
        {
            switch (document.DynamicDocumentType)
            {
                case DynamicDocumentType.Panel:
                    return 0;
                case DynamicDocumentType.ClassicApportionment:
                    var apportionmentProperties = document.ApportionmentProperties();
                    return CountExpenseCenterRecords(sourceTable, apportionmentProperties, document.PeriodId, document.Code, referencePeriodId);
                case DynamicDocumentType.DrivenApportionment:
                    var apportionmentProperties2 = document.ApportionmentProperties();
                    return CountApportionedRecords(sourceTable, apportionmentProperties2, document.PeriodId, document.Code);
                case DynamicDocumentType.Aggregation:
                    var aggregationProperties = document.AggregationProperties();
                    return CountSourceRecords(sourceTable, aggregationProperties.SourceTableCondition, document.PeriodId);
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Counts source documents that satisfy the document's source table condition for the
        /// period.
        /// </summary>
        private long CountSourceRecords(TableViewModel sourceTable, string sourceTableCondition, int periodId)
        {
            var filter = BuildConditionFilter(sourceTable, sourceTableCondition, periodId);
            return GetDynamicCollection(sourceTable.Code, periodId, sourceTable.ReferencePeriodId).CountDocuments(filter);
        }

        private long CountApportionedRecords(TableViewModel sourceTable, ApportionmentDocumentProperties apportionmentProperties, int periodId, int targetCompanyId)
        {
            return CountApportionmentSourceRecords(sourceTable, apportionmentProperties, periodId, targetCompanyId);
        }
        /// <summary>
        /// Returns 0 when the expense-center table cannot be found or its condition contains "#".
        /// Otherwise the result is sourceCount × (matches + 1). For example, 10 source records and
        /// 3 expense-center matches give 10 × 3 + 10 = 40.
        /// </summary>
        private long CountExpenseCenterRecords(TableViewModel sourceTable, ApportionmentDocumentProperties apportionmentProperties, int periodId, int targetCompanyId, int referencePeriodId)
        {
            var expenseCenterTable = FindScheme(apportionmentProperties.ExpenseCenterTableId, periodId, referencePeriodId);
            if (expenseCenterTable == null)
                return 0;

            if (apportionmentProperties.ExpenseCenterTableCondition.Contains("#"))
                return 0;

            var sourceCount = CountApportionmentSourceRecords(sourceTable, apportionmentProperties, periodId, targetCompanyId);

            var expenseCenterRecordsCount = CountExpenseCenterMatches(expenseCenterTable, sourceTable, apportionmentProperties, periodId);

            return sourceCount * expenseCenterRecordsCount + sourceCount;
        }

        /// <summary>
        /// Narrows the source count to companies mapped under the chosen tree branch. The list
        /// stays empty unless TreeId is set and non-zero and NodeIdList has at least one node;
        /// BuildRoleFilter receives the empty list in that case.
        /// </summary>
        private long CountApportionmentSourceRecords(TableViewModel sourceTable, ApportionmentDocumentProperties apportionmentProperties, int periodId, int targetCompanyId)
        {
            var sourceCompanyIds = new List<string>();

            if (apportionmentProperties.TreeId != null && apportionmentProperties.TreeId != 0 && apportionmentProperties.NodeIdList != null && apportionmentProperties.NodeIdList.Any())
                sourceCompanyIds = mappingService.GetMappingOnTreeBranch(periodId, (int)apportionmentProperties.TreeId, apportionmentProperties.NodeIdList);

            var sourceFilter =
                BuildRoleFilter(sourceTable, sourceCompanyIds,
                    apportionmentProperties.SourceTableCondition, periodId, targetCompanyId);
            return GetDynamicCollection(sourceTable.Code, periodId, sourceTable.ReferencePeriodId).CountDocuments(sourceFilter);
        }

        /// <summary>
        /// Counts mapping-table documents that satisfy the expense-center condition, evaluated
        /// against the target table's fields together with the destination account codes. An empty
        /// BsonDocument is passed as the extra context.
        /// </summary>
        private long CountExpenseCenterMatches(TableViewModel mappingTable, TableViewModel targetTable, ApportionmentDocumentProperties apportionmentProperties, int periodId)
        {
            var mappingFilter = BuildTableFilter(mappingTable.Fields, targetTable, apportionmentProperties.ExpenseCenterTableCondition, periodId, targetTable.ReferencePeriodId, new BsonDocument(),
                apportionmentProperties.DestinationAccountCode, apportionmentProperties.DestinationAccountCodeWithFlow);
            return GetDynamicCollection(mappingTable.Code, periodId, mappingTable.ReferencePeriodId).CountDocuments(mappingFilter);
        }

        /// <summary>
        /// Returns null when the table's role-filtered document count for the period is at most
        /// 50,000, and an error when it is larger. For example, 50,000 rows pass and 50,001 rows
        /// fail.
        /// </summary>
        public ErrorMessage HasReportableDataCount(string tableId, int periodId, int referencePeriodId)
        {
            var table = FindScheme(tableId, periodId, referencePeriodId);
            var filter = BuildPeriodIdFilter(periodId) & BuildRoleFilter(table.TableRole);
            var dataCount = CountMatchingDocuments(table.Code, periodId, referencePeriodId, filter);

            return dataCount <= 50000 ? null : new ErrorMessage { Code = ErrorCodes.TableHasMoreThanAcceptedRowsCount };
        }

        /// <summary>
        /// Produces the rows and optional grand totals for a total-cost report. When the table is
        /// over the row limit, the fields are returned with an empty record list instead of running
        /// the aggregation.
        /// </summary>
        public TableReportData GetTotalCostReportData(TotalCostTemplateRequirement requirement)
        {
            var table = FindScheme(requirement.TableId, requirement.PeriodId, requirement.ReferencePeriodId);

            if (HasReportableDataCount(requirement.TableId, requirement.PeriodId, requirement.ReferencePeriodId) != null)
                return new TableReportData
                {
                    Fields = table.Fields,
                    Records = new List<BsonDocument>()
                };

            // Stage order matters: the match comes first, then an optional sort, then project or
            // group. A sort placed before a group only orders the documents pushed into each
            // group's data array.
            var pipeline = new List<BsonDocument> { BuildReportMatch(requirement.PeriodId) };

            if (requirement.SortColumns != null && requirement.SortColumns.Any())
                pipeline.Add(BuildReportSort(requirement.SortColumns));

            if (requirement.GroupColumn == null)
                pipeline.Add(BuildReportProject(requirement.ProjectList));
            else
            {
                pipeline.Add(BuildReportGroup(requirement.GroupColumn, requirement.ProjectList, requirement.GroupSumList));
                // Grouped output is re-sorted only when the sort columns include the group column.
                // In that case the groups are ordered by _id in that column's direction, falling
                // back to ascending.
                if (requirement.SortColumns != null && requirement.SortColumns.Any(sc => sc.Id == requirement.GroupColumn.Id))
                {
                    var sortDirection = requirement.SortColumns.FirstOrDefault(sc => sc.Id == requirement.GroupColumn.Id)?.SortDirection ?? SortDirection.ASC;
                    pipeline.Add(BuildReportGroupSort(sortDirection));
                }
            }
            // AllowDiskUse lets MongoDB spill large sort or group stages to temporary files
            // instead of failing on its in-memory limit. ToList then loads the whole result into
            // memory.
            var cursor = GetDynamicCollection(table.Code, requirement.PeriodId, requirement.ReferencePeriodId).Aggregate<BsonDocument>(pipeline, new AggregateOptions
            {
                AllowDiskUse = true
            });
            var result = cursor.ToList();

            var data = new TableReportData
            {
                Fields = table.Fields,
                Records = result
            };

            // Totals come from a separate aggregation over the same match, so they ignore the sort
            // and grouping above. FirstOrDefault yields null when no document matches, because a
            // $group stage over empty input emits nothing.
            if (requirement.TotalSumList != null && requirement.TotalSumList.Any())
            {
                var sumPipeline = new BsonDocument[] { BuildReportMatch(requirement.PeriodId), BuildReportSumProject(requirement.TotalSumList) };

                var sumResult = GetDynamicCollection(table.Code, requirement.PeriodId, requirement.ReferencePeriodId)
                                .Aggregate<BsonDocument>(sumPipeline, new AggregateOptions
                                {
                                    AllowDiskUse = true
                                }).FirstOrDefault();

                data.TotalSums = sumResult;
            }

            return data;
        }
        #endregion

        #region Templates

        /// <summary>
        /// Counts the period's table schemes, excluding pattern and archived ones.
        /// </summary>
        public SelectItem NumberOfTablesInPeriod(int periodId, int referencePeriodId)
        {
            var dynamicTablesCount = GetTableCollection(referencePeriodId)
                                    .AsQueryable().Count(table => table.PeriodId == periodId && !table.IsPattern && !table.Archived);
            return new SelectItem
            {
                Text = PeriodSummaryFields.DynamicTableScheme,
                Value = dynamicTablesCount
            };
        }

        /// <summary>
        /// Runs one count query per non-pattern, non-archived table and counts the tables with at
        /// least one document for the period.
        /// </summary>
        public SelectItem NumberOfTablesWithDataInPeriod(int periodId, int referencePeriodId)
        {
            var tables = GetTableCollection(referencePeriodId)
                        .AsQueryable().Where(table => table.PeriodId == periodId && !table.IsPattern && !table.Archived);

            var filter = BuildPeriodIdFilter(periodId);
            var dynamicTableDataCount = 0;
            foreach (var table in tables)
            {
                if (CountMatchingDocuments(table.Code, periodId, referencePeriodId, filter) > 0)
                    dynamicTableDataCount++;
            }
            return new SelectItem
            {
                Text = PeriodSummaryFields.DynamicTableData,
                Value = dynamicTableDataCount
            };
        }

        /// <summary>
        /// Removes only the period's documents from each table's collection; the schemes themselves
        /// remain.
        /// </summary>
        public void DeletePeriodDataFromTables(int periodId, int referencePeriodId)
        {
            GetTablesForPeriod(periodId, referencePeriodId).ForEach(table =>
            {
                GetDynamicCollection(table.Code, periodId, referencePeriodId).DeleteMany(BuildPeriodIdFilter(periodId));
            });
        }

        /// <summary>
        /// Deletes by PeriodId alone, so pattern and archived schemes for the period are removed as
        /// well.
        /// </summary>
        public void DeletePeriodTableSchemes(int periodId, int referencePeriodId)
        {
            GetTableCollection(referencePeriodId).DeleteMany(table => table.PeriodId == periodId);
        }

        #endregion

        #region Report queries

        /// <summary>
        /// Matches completed documents of the period whose Temp field is not true. Documents
        /// lacking Temp also pass, because $ne matches missing fields.
        /// </summary>
        public BsonDocument BuildReportMatch(int periodId)
        {
            var matchDocument = new BsonDocument
            {
                BuildPeriodIdElement(periodId),
                BuildStateTypeElement(StateType.Completed),
                {
                    DynamicTitles.Temp, new BsonDocument
                    {
                        { "$ne", true }
                    }
                }
            };

            return new BsonDocument
            {
                { AggregateOperators.Match, matchDocument }
            };
        }

        /// <summary>
        /// Sort field names are column ids as strings. Elements keep list order, so earlier columns
        /// take precedence; for example, ids 5 then 2 sort by column 5 first.
        /// </summary>
        public BsonDocument BuildReportSort(List<SortColumn<int>> sortColumns)
        {
            var sortlist = new List<BsonElement>();
            foreach (var sortColumn in sortColumns)
            {

                sortlist.Add(BuildSortElement(sortColumn.Id.ToString(), sortColumn.SortDirection));

            }
            return new BsonDocument
            {
                { AggregateOperators.Sort, new BsonDocument(sortlist) }
            };
        }
        /// <summary>
        /// Sorts grouped output on its _id, which holds the group key built by BuildReportGroup.
        /// </summary>
        public BsonDocument BuildReportGroupSort(SortDirection sortDirection)
        {
            return new BsonDocument
            {
                { AggregateOperators.Sort, new BsonDocument(BuildSortElement(DynamicTitles.Id, sortDirection)) }
            };
        }
        /// <summary>
        /// Distinct avoids repeating a field name in the projection. Each column id maps to its own
        /// field path, and _id is kept because $project includes it unless it is excluded.
        /// </summary>
        public BsonDocument BuildReportProject(List<int> projectColumns)
        {
            var projectDocument = projectColumns.Distinct().Select(column => new BsonElement(column.ToString(), $"${column}")).ToList();

            return new BsonDocument
            {
                { AggregateOperators.Project, new BsonDocument(projectDocument) }
            };
        }
        /// <summary>
        /// Builds a $group stage whose _id is the group key. Each group's data array collects a
        /// sub-document of the projected columns from every member, and each requested sum column
        /// becomes a per-group total named by its id.
        /// </summary>
        public BsonDocument BuildReportGroup(GroupColumn groupColumn, List<int> projectList, List<int> groupSumList)
        {
            BsonElement idElement;
            switch (groupColumn.GroupType)
            {
                case GroupType.Year:
                    // For Year grouping, the key element is named by AggregateOperators.Year and
                    // its value array holds the column's field path followed by 0 and 1.
                    var dateTimeOperator = new BsonArray();
                    dateTimeOperator.Add($"${groupColumn.Id}");
                    dateTimeOperator.Add(0);
                    dateTimeOperator.Add(1);
                    idElement = new BsonElement(AggregateOperators.Year, dateTimeOperator);
                    break;
                default:
                    // Default grouping keys on the raw column value, giving an _id such as { "7":
                    // <value of field 7> }.
                    idElement = new BsonElement(groupColumn.Id.ToString(), $"${groupColumn.Id}");
                    break;
            }

            // Field name and path are both the column id, so pushed entries keep the same keys as
            // the source fields; Distinct avoids duplicate keys.
            var countElement = projectList.Distinct().Select(projectId => new BsonElement(projectId.ToString(), $"${projectId}"));
            var groupElement = new BsonElement(DynamicTitles.Id, new BsonDocument { idElement });
            var projectElement = new BsonElement(DynamicTitles.Data, new BsonDocument { { "$push", new BsonDocument(countElement) } });
            var sumElement = groupSumList.Distinct().Select(sumId => new BsonElement(sumId.ToString(), new BsonDocument(AggregateOperators.Sum, $"${sumId}"))).ToList();

            var document = new BsonDocument{
                    groupElement,
                    projectElement
                };
            // Sum accumulators are added after _id and data, and their names are column ids so
            // they do not clash with those two fields.
            document.AddRange(sumElement);

            return new BsonDocument
            {
                { AggregateOperators.Group, document }
            };
        }

        /// <summary>
        /// Grouping on a null _id folds every matched document into a single result holding one
        /// total per distinct column id.
        /// </summary>
        public BsonDocument BuildReportSumProject(List<int> totalSumList)
        {
            var sumDocument = totalSumList.Distinct().Select(sum => new BsonElement(sum.ToString(), new BsonDocument(AggregateOperators.Sum, $"${sum}"))).ToList();

            var idElement = new BsonElement(DynamicTitles.Id, BsonNull.Value);
            var document = new BsonDocument();
            document.Add(idElement);
            document.AddRange(sumDocument);
            return new BsonDocument
            {
                { AggregateOperators.Group, document }
            };
        }
        #endregion
    }
}
