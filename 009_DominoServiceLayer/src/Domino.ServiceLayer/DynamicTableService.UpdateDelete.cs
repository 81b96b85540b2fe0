/*
 * Updates and deletes dynamic table schemas held in a per-reference-period table collection, and
 * keeps the priority order of non-pattern tables consistent. Update rewrites the schema document.
 * When the schema changed and data documents already exist for the period, it also edits the data
 * collection, whose keys are field Order values, so that later fields shift down into the freed
 * slots. Delete removes the schema document and drops its data collection. The priority methods
 * hand the same period filter, which excludes pattern tables, to generic helpers.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        public TableViewModel Update(TableViewModel model, Table oldTable)
        {
            var dynamicTableChanged = CheckDynamicTableChanged(oldTable, model);
            // Fields are handled highest Order first, so shifting later keys never moves a field
            // that is still waiting to be handled. Example: removing orders 2 and 4 from 1..5
            // unsets "4" and renames 5→4, then unsets "2" and renames 3→2 and 4→3, leaving keys 1,
            // 2 and 3.
            var deletedFields = GetMatchingTableFields(oldTable, model).OrderByDescending(f => f.Order).ToList();
            var changePriorityModel = CompareFieldChanges(oldTable, model, model.ReferencePeriodId, model.PeriodId);
            // Kept before Fields is overwritten, because the renames below depend on the old order
            // numbers.
            var oldFields = oldTable.Fields;
            oldTable.Name = model.Name;
            oldTable.FolderId = model.FolderId.GetValueOrDefault();
            oldTable.Fields = model.Fields.Select(MapToField)
                .ToList();
            oldTable.Priority = model.Priority;

            var schemaIsExistInPeriod = HasDocumentsForPeriod(oldTable.Code, model.PeriodId, model.ReferencePeriodId);
            // With no data documents for this period, the role is worked out again. Otherwise a
            // role other than Normal keeps its role and only has its primary fields applied again.
            if (!schemaIsExistInPeriod)
            {
                oldTable.TableRole = FindMatchingTableRole(oldTable, model.PeriodId, model.ReferencePeriodId);
            }
            else if (oldTable?.TableRole != DynaimcTableEnums.DynamicTableRole.Normal)
            {
                ApplyPrimaryFieldsForRole(oldTable.Fields, oldTable.TableRole, model.PeriodId, model.ReferencePeriodId);
            }
            // Matches on both Id and PeriodId, so the same schema Id in another period is left
            // untouched.
            GetTableCollection(model.ReferencePeriodId).ReplaceOne(x => x.Id == ObjectId.Parse(model.Id) && x.PeriodId == model.PeriodId, oldTable);
            if (dynamicTableChanged && schemaIsExistInPeriod)
            {
                foreach (var deletedField in deletedFields)
                {
                    // Data documents store each value under its field's Order as a string key, so
                    // the field's value is removed from every document.
                    var filterUnset = Builders<BsonDocument>.Update.Unset(deletedField.Order.ToString());

                    GetDynamicCollection(oldTable.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(new BsonDocument(), filterUnset);

                    // Ascending order frees each target key before it is used. Renaming 3→2 must
                    // come before 4→3. A key that has already moved is gone, so renaming it again
                    // has no effect.
                    foreach (var field in oldFields.Where(f => f.Order > deletedField.Order).OrderBy(f => f.Order).ToList())
                    {
                        var filter = Builders<BsonDocument>.Update.Rename(field.Order.ToString(), (field.Order - 1).ToString());

                        GetDynamicCollection(oldTable.Code, model.PeriodId, model.ReferencePeriodId).UpdateMany(new BsonDocument(), filter);
                    }
                }
            }

            // Indexes are rebuilt only when the first flag of the comparison result is set.
            if (changePriorityModel.Item1)
            {
                RebuildIndexes(oldTable, model.ReferencePeriodId);
            }

            return _mapper.Map<TableViewModel>(oldTable);
        }

        public ErrorMessage ValidateBeforeDelete(string id, int periodId, int referencePeriodId)
        {
            if (FindScheme(id, periodId, referencePeriodId) == null)
            {
                return new ErrorMessage
                {
                    Code = CommonResource.Constants.ErrorCodes.RecordNotFound
                };
            }

            return TableHasReport(id, periodId);
        }

        public void Delete(string id, int periodId, int referencePeriodId, int? code = null)
        {
            // An explicit code takes precedence. Otherwise the stored schema's code is used, and 0
            // if no schema is found.
            code = code ?? FindScheme(id, periodId, referencePeriodId)?.Code ?? 0;

            var filter =
                Builders<Table>.Filter.Eq(x => x.Id, ObjectId.Parse(id)) &
                Builders<Table>.Filter.Eq(x => x.PeriodId, periodId);

            GetTableCollection(referencePeriodId).DeleteOne(filter);

            // The collection name comes from the code and the period, so the drop still runs when
            // the code fell back to 0.
            noSqlContext.DropCollection(BuildCollectionName(code.Value, periodId), referencePeriodId);
        }

        public int GetLastPriority(int periodId, int referencePeriodId)
        {
           return  GetLastPriority<Table>(FindNonPatternTables(referencePeriodId, periodId));
        }

        public List<TableViewModel> RearrangePrioritiesBeforeCreate(int referencePeriodId, int periodId, int priority)
        {
            return DecreasePriorityIfFoundRepetitivePriority<Table, TableViewModel>(GetTableCollection(referencePeriodId), Builders<Table>.Filter.Where(x =>
                x.PeriodId == periodId && !x.IsPattern), priority, 23).ToList();
        }

        public List<TableViewModel> RearrangePrioritiesBeforeUpdate(int referencePeriodId, int periodId, int oldPriority, int newPriority)
        {
            return ChangePriority<Table, TableViewModel>(GetTableCollection(referencePeriodId), Builders<Table>.Filter.Where(x =>
                x.PeriodId == periodId && !x.IsPattern), oldPriority, newPriority, 23).ToList();
        }

        public bool IsLowerPriorityExist(int periodId, int referencePeriodId, int targetPriority)
        {
            return FindNonPatternTables(referencePeriodId, periodId).IsLowerPriorityExist(targetPriority);
        }

        public List<TableViewModel> RearrangePrioritiesAfterDelete(int periodId, int referencePeriodId, int targetPriority)
        {
            return IncreasePriorityAfterDelete<Table, TableViewModel>(GetTableCollection(referencePeriodId), Builders<Table>.Filter.Where(x =>
                x.PeriodId == periodId && !x.IsPattern), targetPriority, 24).ToList();
        }

        public void FillResponseModel(ResponseWithPriorityModel<TableViewModel> response, int referencePeriodId, int periodId)
        {
            response.LastPriority = GetLastPriority<Table>(FindNonPatternTables(referencePeriodId, periodId));
            // Folders are attached only when there are models; a null or empty list is left as it
            // is.
            if (response.Models?.Any() == true)
            {
                SetTableFolders(response.Models, periodId, null);
            }
        }
    }
}
