/*
 * Matches uploaded or edited tables against the pattern tables of a reference period, copies each
 * pattern's primary-field settings onto the matched fields, and keeps a period's dynamic
 * collection indexes in line with the primary fields. FindMatchingTableRole and FindMatchingTable
 * scan the patterns newest first, use the compatibility checks to pick the first fit, and return
 * its role or Other. CompareFieldChanges and RebuildIndexes both compare stored index field orders
 * with primary field orders, and RebuildIndexes also drops and creates MongoDB indexes named Index
 * plus the order. IncreaseOrDecreasePriority moves a non-pattern table in the ordering and then
 * fills in its folders.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Context;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.ViewModels;
using ExcelDataReader;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using DynamicTableRole = Domino.CommonResource.Enums.DynaimcTableEnums.DynamicTableRole;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Reports whether the primary-field orders differ from the stored index orders, and gives
        /// the net change in count. Except works as a set difference, so a repeated order counts
        /// only once.
        /// </summary>
        private Tuple<bool, int> CompareFieldChanges(Table patternTable, TableViewModel referenceTable,
            int tenantId, int referencePeriodId)
        {
            var primaryFieldIndexes =
                patternTable.Fields.Where(x => x.Primary).Select(x => x.Order).ToList();
            var referencePrimaryFields = GetExistingIndexFields(patternTable.Code, referencePeriodId, tenantId)
                .Except(primaryFieldIndexes).ToList();
            var patternPrimaryFields = referenceTable.Fields.Where(x => x.Primary).Select(x => x.Order).ToList();
            var withoutDepertment = referencePrimaryFields.Except(patternPrimaryFields).ToList();
            var withDepertment = patternPrimaryFields.Except(referencePrimaryFields).ToList();
            var needIndexation = withoutDepertment.Any() || withDepertment.Any();
            // Example: stored indexes {1,2,5} and patternTable primaries {1} give
            // referencePrimaryFields {2,5}; referenceTable primaries {2,3} then give
            // withoutDepertment {5} and withDepertment {3}, so the result is (true, 0).
            var count = withDepertment.Count - withoutDepertment.Count;
            return new Tuple<bool, int>(needIndexation, count);
        }

        /// <summary>
        ///     pattern jadvaleii ke saxte shodeash primary fieldash jadid ast
        /// </summary>
        private DynamicTableRole FindMatchingTableRole(Table storedData, int referenceThePeriodId,
            int tenantId)
        {
            // Patterns are read newest Id first, so when several fit, the most recently added one
            // wins.
            var patterns = GetTableCollection(tenantId)
                .AsQueryable()
                .Where(x => x.PeriodId == referenceThePeriodId && x.IsPattern)
                .OrderByDescending(x => x.Id)
                .ToList();
            foreach (var pattern in patterns)
            {
                if (!HasCompatibleFields(storedData, pattern))
                {
                    continue;
                }

                // Settings are copied by position i, not by the Index that the check matched on.
                // The count check in HasCompatibleFields keeps i within storedData.Fields, and
                // fields past the pattern's count are left as they are.
                for (var i = 0; i < pattern.Fields.Count; i++)
                {
                    storedData.Fields[i].Primary = true;
                    storedData.Fields[i].Index = pattern.Fields[i].Index;
                    storedData.Fields[i].DataFormat = pattern.Fields[i].DataFormat;
                    storedData.Fields[i].DataFormats = pattern.Fields[i].DataFormats;
                }
                return pattern.TableRole;
            }
            // Other is returned when the period has no pattern or when no pattern fits.
            return DynamicTableRole.Other;
        }

        /// <summary>
        ///     pattern jadvaleii ke add shode ast
        /// </summary>
        private DynamicTableRole FindMatchingTable(List<FieldViewModel> model,
            int referenceThePeriodId, int tenantId)
        {
            var patterns = GetTableCollection(tenantId)
                .AsQueryable()
                .Where(x => x.PeriodId == referenceThePeriodId && x.IsPattern).OrderByDescending(x => x.Id).ToList();
            foreach (var pattern in patterns)
            {
                if (!HasCompatibleFieldsFromViewModels(model, pattern))
                    continue;
                // Uses the same positional copy as FindMatchingTableRole, but writes onto the view
                // models instead of a stored table.
                for (var i = 0; i < pattern.Fields.Count; i++)
                {
                    model[i].Primary = true;
                    model[i].Index = pattern.Fields[i].Index;
                    model[i].DataFormat = pattern.Fields[i].DataFormat;
                    model[i].DataFormats = pattern.Fields[i].DataFormats;
                }
                return pattern.TableRole;
            }

            return DynamicTableRole.Other;
        }

        /// <summary>
        /// pattern jadvali ke ezafe shode ast
        /// </summary>
        private Boolean HasCompatibleFields(Table model, Table patternInfo)
        {
            // A table with fewer fields than the pattern can never match.
            if (model.Fields.Count < patternInfo.Fields.Count)
                return false;
            foreach (var patternField in patternInfo.Fields)
            {
                // Only the first field with the pattern's Index is compared, and the lookup yields
                // null when no field has that Index.
                var storedPatternField = model.Fields.FirstOrDefault(x => x.Index == patternField.Index)?.DataType;
                if (storedPatternField != patternField.DataType)
                    return false;
            }
            // GeneralInfo patterns demand an exact field count, while other roles accept extra
            // fields.
            if (patternInfo.TableRole == DynamicTableRole.GeneralInfo)
                return model.Fields.Count == patternInfo.Fields.Count;
            return true;
        }

        /// <summary>
        /// pattern jadvali ke ezafe shode ast
        /// </summary>
        private Boolean HasCompatibleFieldsFromViewModels(List<FieldViewModel> model, Table patternInfo)
        {
            // Mirrors HasCompatibleFields, but for a list of field view models.
            if (model.Count < patternInfo.Fields.Count)
                return false;
            foreach (var patternField in patternInfo.Fields)
            {
                var storedPatternField = model.FirstOrDefault(x => x.Index == patternField.Index)?.DataType;
                if (storedPatternField != patternField.DataType)
                    return false;
            }
            if (patternInfo.TableRole == DynamicTableRole.GeneralInfo)
                return model.Count == patternInfo.Fields.Count;
            return true;
        }

        /// <summary>
        ///     primaryFieldha dar create ta mashakhas shavad
        /// </summary>
        private void ApplyPrimaryFieldsForRole(List<Field> field,
            DynamicTableRole dynamicTableRole, int periodId, int tenantId)
        {
            // Takes the first pattern for this period and role that the query returns, with no
            // ordering applied. When no such pattern exists, the fields are left untouched.
            var value = GetTableCollection(tenantId)
                .AsQueryable()
                .FirstOrDefault(x => x.PeriodId == periodId && x.IsPattern == true && x.TableRole == dynamicTableRole);
            if (value == null)
                return;
            // Only Primary and Index are copied, by position. No count check is made here, so
            // field must hold at least as many entries as the pattern.
            for (var i = 0; i < value.Fields.Count; i++)
            {
                field[i].Primary = true;
                field[i].Index = value.Fields[i].Index;
            }
        }

        /// <summary>
        /// Drops stale indexes on the period's dynamic collection and creates indexes for the
        /// primary fields, keyed by field Order.
        /// </summary>
        private void RebuildIndexes(Table storedData, int tenanatId)
        {
            var periodId = storedData.PeriodId;
            var primaryIndexes = storedData.Fields
                .Where(x => x.Primary)
                .Select(x => x.Order)
                .ToList();
            // existingIndexes already excludes every primary order, so oldIndexes below equals
            // existingIndexes and newIndexes is every primary order. Example: stored {1,4} with
            // primaries {1,2} drops Index4 and passes {1,2} to AllExpression.
            var existingIndexes = GetExistingIndexFields(storedData.Code, periodId, tenanatId)
                .Except(primaryIndexes)
                .ToList();
            var currentIndexes = storedData.Fields
                .Where(x => x.Primary)
                .Select(x => x.Order)
                .ToList();
            var oldIndexes = existingIndexes.Except(currentIndexes).ToList();
            var newIndexes = currentIndexes.Except(existingIndexes).ToList();

            if (oldIndexes.Any())
            {
                foreach (var i in oldIndexes)
                {
                    // Indexes are dropped by name, which is Index followed by the order.
                    GetDynamicCollection(storedData.Code, periodId, tenanatId).Indexes.DropOne($"Index{i}");
                }
            }

            if (newIndexes.Any())
            {
                var indexes = AllExpression(newIndexes);
                GetDynamicCollection(storedData.Code, periodId, tenanatId).Indexes.CreateMany(indexes);
            }
        }

        public ResponseWithPriorityModel<TableViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model)
        {

            #region Changing Priority

            // The scheme name is looked up, and the change set is stored on model.InputData before
            // the move.
            var setupChanges = model.GetDynamicTableChangePriorityModel();
            setupChanges.Name = FindScheme(setupChanges.Id, setupChanges.PeriodId, setupChanges.ReferencePeriodId).Name;
            model.InputData = setupChanges;

            // Only non-pattern tables of the given period take part in the reordering. The
            // collection is obtained with ReferencePeriodId.
            var result = IncreaseOrDecreasePriority<Table, TableViewModel>(
               GetTableCollection(model.ReferencePeriodId),
               Builders<Table>.Filter.Where(z => z.PeriodId == model.PeriodId && !z.IsPattern), setupChanges.Id, setupChanges.Direction);

            #endregion

            #region Folders

            // Folder data is filled onto the returned models after the reorder, with both extra
            // arguments passed as null.
            SetTableFolders(result.Models, null, null);

            #endregion

            return result;
        }
    }
}
