/*
 * Serves pages of dynamic-table rows and copies table schemes between periods, using MongoDB
 * collections chosen by reference period. CopyPeriodTables clones a source period's non-pattern,
 * unarchived schemes into a destination period and returns old-to-new id pairs for later copy
 * steps. DynamicDataFilterBy is the entry point for page requests: it picks one builder from the
 * ids and document type in the filter model. Each builder loads a scheme with FindScheme, composes
 * a FilterDefinition, and passes both to BuildDynamicPage or BuildDynamicPageForPeriod. Expense
 * center and calculation pages also read one source row by its row id, so that condition
 * expressions can be resolved against its values.
 */
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ServiceLayer;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region CopyPeriodTables
        /// <summary>
        /// Returns one pair per copied table, holding the old and new ids as strings, or an empty
        /// list when the source period has no matching tables; folders maps old folder ids to new
        /// ones, and a table whose folder is not in it gets FolderId 0.
        /// </summary>
        public List<CopyRecordsConnection<string>> CopyPeriodTables(int sourcePeriodId, int destinationPeriodId, int sourceReferencePeriodId, int destinationReferencePeriodId, string userId, List<CopyRecordsConnection<int>> folders)
        {
            var result = new List<CopyRecordsConnection<string>>();

            var tables = GetTableCollection(sourceReferencePeriodId).Find(t => t.PeriodId == sourcePeriodId && !t.IsPattern && !t.Archived).ToList();
            if (tables?.Count > 0)
            {
                // Copied tables get priorities after the destination's highest one, e.g. a
                // destination maximum of 7 and three source tables gives 8, 9 and 10; an empty
                // destination starts at 1.
                var maxPriority = 0;

                var sourceTableNames = new List<string>();
                var sourceTablesWhoseNamesNeedChange = new List<int>();
                // This query has no Archived condition, so archived destination tables also count
                // when checking for clashing names and codes.
                if (GetTableCollection(destinationReferencePeriodId).Find(t => t.PeriodId == destinationPeriodId && !t.IsPattern).Any())
                {
                    var dbFieldsInDestinationPeriod = GetTableCollection(destinationReferencePeriodId)
                        .Find(t => t.PeriodId == destinationPeriodId && !t.IsPattern).ToList();

                    maxPriority = dbFieldsInDestinationPeriod.Max(t => t.Priority);

                    // Despite its name, this list holds the destination's table names; a source
                    // table whose name appears here gets Titles.CopyPostfix appended.
                    sourceTableNames = dbFieldsInDestinationPeriod.Select(t => t.Name).ToList();

                    // The list first holds every destination code and is then narrowed to the
                    // source codes already used there; only those tables receive a newly generated
                    // code.
                    sourceTablesWhoseNamesNeedChange = dbFieldsInDestinationPeriod.Select(t => t.Code).ToList();
                    sourceTablesWhoseNamesNeedChange = tables.Where(t=> sourceTablesWhoseNamesNeedChange.Contains(t.Code)).Select(t => t.Code).ToList();
                }


                foreach (var table in tables)
                {
                    var newTable = _mapper.Map<Table>(table);
                    newTable.CreatedByUserId = userId;
                    newTable.PeriodId = destinationPeriodId;
                    // The pre-increment is applied before each assignment, so no copied table
                    // shares the destination's current maximum.
                    newTable.Priority = ++maxPriority;
                    newTable.TimeCreated = DateTime.Now;
                    newTable.FolderId = folders.FirstOrDefault(t => t.OldRecordId == table.FolderId)?.NewRecordId ?? 0;
                    newTable.Code = sourceTablesWhoseNamesNeedChange.Contains(table.Code) ? GenerateUniqueTableCode(destinationReferencePeriodId, destinationPeriodId) : table.Code;
                    newTable.Name = sourceTableNames.Contains(table.Name) ? table.Name + Titles.CopyPostfix : table.Name;

                    // Each table is inserted on its own, and newTable.Id is read after the insert,
                    // so the returned pair refers to the stored copy.
                    GetTableCollection(destinationReferencePeriodId).InsertOne(newTable);

                    result.Add(new CopyRecordsConnection<string>
                    {
                        OldRecordId = table.Id.ToString(),
                        NewRecordId = newTable.Id.ToString()
                    });
                }
            }

            return result;
        }
        #endregion

        #region DynamicDataFilterBy
        /// <summary>
        /// The checks run in order and the first match wins: TableId, then Accounting or Currency,
        /// then SubLedger or Note with a SourceTableId, then expense center, then calculation, and
        /// otherwise the period page.
        /// </summary>
        public DynamicTablePageModel DynamicDataFilterBy(DynamicTableFilterModel model)
        {
            if (!string.IsNullOrEmpty(model.TableId)) return GetTablePage(model);
            if (model.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.Accounting || model.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.Currency)
                return GetDynamicTablePage(model);
            // A SubLedger or Note request without SourceTableId is not handled here and falls
            // through to the checks below.
            if (model.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.SubLedger || model.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.Note)
                if (!string.IsNullOrWhiteSpace(model.SourceTableId))
                    return GetDynamicTablePageForTree(model);

            //if user chosen Expense Center table, this condition will be executed
            //Else This condition will face for Calculation tables. 
            if (!string.IsNullOrEmpty(model.ExpenseCenterTableId)) return GetExpenseCenterTablePage(model);
            if (!string.IsNullOrEmpty(model.CalculationTableId)) return GetCalculationTablePage(model);
            return GetDynamicTablePageForPeriods(model);
        }

        /// <summary>
        /// Filter by table id. It is used most in dynamic table views.
        /// </summary>
        private DynamicTablePageModel GetTablePage(DynamicTableFilterModel filterModel)
        {
            // FindScheme returning null yields an empty page model instead of an error.
            var table = FindScheme(filterModel.TableId, filterModel.PeriodId, filterModel.ReferencePeriodId);
            if (table == null) return new DynamicTablePageModel();
            var filter = BuildPeriodIdFilter(filterModel.PeriodId);
            return BuildDynamicPage(table, filter, filterModel);
        }

        private DynamicTablePageModel GetExpenseCenterTablePage(DynamicTableFilterModel filterModel)
        {
            var expCenterTable = FindScheme(filterModel.ExpenseCenterTableId, filterModel.PeriodId, filterModel.ReferencePeriodId);
            if (expCenterTable == null) return new DynamicTablePageModel();

            var sourceTable = FindScheme(filterModel.SourceTableId, filterModel.PeriodId, filterModel.ReferencePeriodId);

            // SourceRowId must be a valid ObjectId string, because ObjectId.Parse throws
            // otherwise; FirstOrDefault gives null when no row has that id.
            var sourceTableRowSet = GetDynamicCollection(sourceTable.Code, filterModel.PeriodId, filterModel.ReferencePeriodId).Find(new BsonDocument(DynamicTitles.RowId, ObjectId.Parse(filterModel.SourceRowId))).FirstOrDefault();

            var filter = BuildTableFilter(expCenterTable.Fields, sourceTable, filterModel.ExpenseCenterTableCondition,
                filterModel.PeriodId, filterModel.ReferencePeriodId, sourceTableRowSet, filterModel.DestinationAccountCode, filterModel.DestinationAccountCodeWithFlow);

            return BuildDynamicPage(expCenterTable, filter, filterModel);
        }

        /// <summary>
        /// Every filter built here requires the period, either the primary state type or field "1"
        /// true, and no Temp field; the account-flow branch and the condition expression can only
        /// narrow that further.
        /// </summary>
        private FilterDefinition<BsonDocument> BuildTableFilter(List<FieldViewModel> expCenterTableFields, TableViewModel sourceTable, string expression, int periodId, int referencePeriodId, BsonDocument sourceTableRow, string destinationAccountCode, bool destinationAccountCodeWithFlow)
        {
            var builders = Builders<BsonDocument>.Filter;

            var validFields = new List<string>();
            if (destinationAccountCodeWithFlow) 
            {
                // An empty destinationAccountCode falls back to field "4" of the source row, and
                // AsString throws if that value is not a string.
                var accountCode = string.IsNullOrEmpty(destinationAccountCode)?
                    sourceTableRow.GetValue("4").AsString:destinationAccountCode;
                var filter = builders.Eq(DynamicTitles.PeriodId.ToLower(), periodId) &
                    builders.Exists(DynamicTitles.Temp, false);

                // Calculation sources match the account code on field "4" with flag "1", and
                // accounting sources on field "3" with flag "11"; other roles are filtered only by
                // period and Temp.
                if (sourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Calculation)
                    filter = filter &
                        (builders.Eq(DynamicTitles.StateType, StateType.Primary) | builders.Eq("1", true)) &
                        builders.Eq("4", new BsonString(accountCode));
                else if (sourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Accounting)
                    filter = filter &
                        (builders.Eq(DynamicTitles.StateType, StateType.Primary) | builders.Eq("11", true)) &
                        builders.Eq("3", new BsonString(accountCode));
                
                var dbFields = GetDynamicCollection(sourceTable.Code, periodId, referencePeriodId).Find(filter).ToList();
                var dynamicSourceTable = ConvertToDynamicRows(dbFields, periodId, sourceTable);

                // The display value of cell order 11 for calculation sources, or order 10 for
                // accounting sources, is gathered from each matching row; other roles leave the
                // list empty.
                if (sourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Calculation)
                    validFields = dynamicSourceTable
                        .SelectMany(t => t.Cells.Where(c => c.Order == 11))
                        .Select(c => c.ValueToDisplay).ToList();
                else if (sourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Accounting)
                    validFields = dynamicSourceTable
                        .SelectMany(t => t.Cells.Where(c => c.Order == 10))
                        .Select(c => c.ValueToDisplay).ToList();
            }

            var filter2 = BuildPeriodIdFilter(periodId) &
                (builders.Eq(DynamicTitles.StateType, StateType.Primary) | builders.Eq("1", true)) &
                builders.Exists(DynamicTitles.Temp, false);

            // An In on an empty validFields list matches no documents, so when the flow flag is
            // set and no source rows matched, the page has no rows.
            if (destinationAccountCodeWithFlow)
                filter2 &= builders.In("2", validFields);

            // IsValidExpression returning null means the expression passed, and only then is it
            // translated, with field references resolved against the expense center fields and the
            // source row values.
            if (!string.IsNullOrEmpty(expression) && conditionTranslator.IsValidExpression(expression, expCenterTableFields, ((TableViewModel)sourceTable).Fields) == null)
                filter2 &= conditionTranslator.TurnConditionPhraseToBsonFilters(expression, expCenterTableFields, sourceTableRow);

            return filter2;        
        }
        
        /// <summary>
        /// The filtering is based upon table condition.
        /// </summary>
        private DynamicTablePageModel GetCalculationTablePage(DynamicTableFilterModel filterModel)
        {
            var sourceTable = FindScheme(filterModel.CalculationTableId, filterModel.PeriodId, filterModel.ReferencePeriodId);
            if (sourceTable == null) return new DynamicTablePageModel();
            // A CalculationPeriodId that is set and non-zero replaces both periods, e.g. 5 with a
            // null reference period gives period 5 and reference period 0; null or 0 keeps the
            // model's PeriodId and ReferencePeriodId.
            var periodId = filterModel.CalculationPeriodId != null && filterModel.CalculationPeriodId != 0 ? filterModel.CalculationPeriodId.Value : filterModel.PeriodId;
            var referencePeriodId = filterModel.CalculationPeriodId != null && filterModel.CalculationPeriodId != 0 ? filterModel.CalculationPeriodReferencePeriodId ?? 0 : filterModel.ReferencePeriodId;
            var filter = BuildCalculationFilter(filterModel.CalculationTableId, filterModel.SourceTableId,
                filterModel.SourceRowId, filterModel.CalculationTableCondition, periodId, referencePeriodId);
            // The resolved periods are passed on, so rows are read from the calculation period's
            // collection instead of the request's.
            return BuildDynamicPageForPeriod(sourceTable, filter, filterModel, periodId, referencePeriodId);
        }

        /// <summary>
        /// cretea mongo filter by codition on calculation tables
        /// </summary>
        /// <param name="calculationTableCode"></param>
        /// <param name="sourceTableId"></param>
        /// <param name="sourceRowId"></param>
        /// <param name="calculationTableCondition"></param>
        /// <param name="periodId"></param>
        /// <param name="referencePeriodId"></param>
        private FilterDefinition<BsonDocument> BuildCalculationFilter(string calculationTableCode, string sourceTableId, string sourceRowId, string calculationTableCondition, int periodId, int referencePeriodId)
        {
            // A missing calculation scheme returns a null filter rather than an empty one.
            var calculationTable = FindScheme(calculationTableCode, periodId, referencePeriodId);
            if (calculationTable == null) return null;
            var sourceTable = FindScheme(sourceTableId, periodId, referencePeriodId);
            var sourceTableRowSet = GetDynamicCollection(sourceTable.Code, periodId, referencePeriodId).Find(new BsonDocument(DynamicTitles.RowId, ObjectId.Parse(sourceRowId))).FirstOrDefault();

            // The base filter keeps the period's rows and applies BuildRoleFilter for the
            // calculation table's role.
            var filter = BuildPeriodIdFilter(periodId) & BuildRoleFilter(((TableViewModel)calculationTable).TableRole);

            // When the condition is empty or fails validation, only the period and role filters
            // apply, so the page shows every such row of the period.
            if (!string.IsNullOrEmpty(calculationTableCondition) &&
                conditionTranslator.IsValidExpression(calculationTableCondition, ((TableViewModel)calculationTable).Fields, ((TableViewModel)sourceTable).Fields) == null)
                filter &= conditionTranslator.TurnConditionPhraseToBsonFilters(calculationTableCondition, ((TableViewModel)calculationTable).Fields, sourceTableRowSet);
            return filter;
        }
        #endregion
    }
}
