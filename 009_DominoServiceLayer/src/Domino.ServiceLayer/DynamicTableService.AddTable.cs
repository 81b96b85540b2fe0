/*
 * Imports a table scheme from a spreadsheet, tags it with the caller's company, user and periods,
 * and checks it before storing it in the Mongo collection for its reference period. After storing,
 * it creates indexes for flagged fields and returns a view model with the folder name filled in.
 * Other methods group tables into folder-based pages and mark which ones are archived. The
 * remaining methods work out which field order of a table a dynamic document refers to, choosing a
 * resolver by document type; 0 means no reference was found.
 */
using Domino.CommonResource.Enums.TableEnums;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO.Excel;
using Domino.FileStorage;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Schemes

        /// <summary>
        /// Any import error with a non-empty Code is returned inside the response, and nothing is
        /// stored. Otherwise the scheme is tagged with the company, user, period and reference
        /// period, because AddTable uses those periods to validate the scheme and to choose its
        /// collection.
        /// </summary>
        public ResponseWithPriorityModel<TableViewModel> AddDynamicScheme(DynamicTableAddModel model)
        {
            var tableService = new ResponseWithPriorityModel<TableViewModel>();

            var scheme = excelReader.ImportDynamicTableScheme(model, out ErrorMessage error);

            if (!string.IsNullOrEmpty(error?.Code))
            {
                tableService.Errors.Add(error);
                return tableService;
            }

            scheme.CreatedByCategoryId = model.CompanyId;
            scheme.CreatedByUserId = model.UserId;
            scheme.PeriodId = model.PeriodId;
            scheme.ReferencePeriodId = model.ReferencePeriodId;

            return AddTable(scheme);
        }

        /// <summary>
        /// Groups are built only when GroupProperty, lowercased, equals TableSort.FolderId. In that
        /// case OrganizeFolders pages the folders that hold these tables and returns the page plus
        /// a total, and each folder becomes a group of the mapped tables with its id. For any other
        /// group property the group list stays empty and Total stays 0.
        /// </summary>
        private PageModel<TableViewModel> BuildTablePage(List<Table> schemes, TableFilterModel filters, List<Folder> folders)
        {
            int newTotal = 0;
            List<Group<TableViewModel>> groupList = new List<Group<TableViewModel>>();

            schemes.OrderBy(filters.GroupProperty, (int)filters.GroupDirection).ToList();

            if (filters.GroupProperty.ToLower() == TableSort.FolderId)
            {
                var sectionIds = schemes.Select(c => c.FolderId).Distinct().ToList();
                var result = folderService.OrganizeFolders(folders, sectionIds, filters.GroupDirection, filters.PageNumber, filters.PageSize);
                newTotal = result.Item2;

                result.Item1.ForEach(fvm =>
                {
                    groupList.Add(new Group<TableViewModel>
                    {
                        Title = fvm.Title,
                        List = _mapper.Map<List<TableViewModel>>(schemes.Where(s => s.FolderId == fvm.Id).ToList())
                    });
                });
            }

            // OrganizeFolders can return more than one folder titled UnCategorized. Those groups
            // are merged into one group placed last. For example, [A, Uncat(2), B, Uncat(1)]
            // becomes [A, B, Uncat(3)]. A single uncategorized group keeps its position.
            var hasSeveralUncategorizedGroups = groupList.Count(c => c.Title == Titles.UnCategorized) > 1;

            if (hasSeveralUncategorizedGroups)
            {
                List<TableViewModel> unCategorizedSchemes = groupList.Where(c => c.Title == Titles.UnCategorized).SelectMany(c => c.List).ToList();
                groupList.RemoveAll(c => c.Title == Titles.UnCategorized);
                groupList.Add(new Group<TableViewModel>
                {
                    Title = Titles.UnCategorized,
                    List = unCategorizedSchemes
                });
            }

            PageModel<TableViewModel> response = new PageModel<TableViewModel>
            {
                Total = newTotal,
                GroupList = groupList
            };

            // Archived status is recalculated only when archived tables are shown. Each view model
            // is matched back to its scheme by comparing against the string form of the Mongo Id.
            if (filters.ShowArchived)
            {
                foreach (var g in response.GroupList)
                {
                    foreach (var item in g.List)
                    {
                        var scheme = schemes.FirstOrDefault(m => m.Id.ToString() == item.Id);
                        // A table counts as archived if it is archived outright or if the filter
                        // period is in its ArchivedPeriods. The == true comparison treats a null
                        // ArchivedPeriods as not archived.
                        item.Archived = scheme.Archived || scheme.ArchivedPeriods?.Contains(filters.PeriodId) == true;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Sets FolderName on each view model in place. A null or empty list returns at once.
        /// </summary>
        private void SetTableFolders(List<TableViewModel> tableDTOs, int? periodId, List<Folder> folders)
        {
            if (!CollectionHelpers.HasItems(tableDTOs))
                return;

            // When no period is given, the first table's PeriodId is used, and 0 if that is
            // missing too.
            periodId = periodId ?? tableDTOs.FirstOrDefault()?.PeriodId ?? 0;

            // Folders are loaded only when the caller passes none. If there are still no folders,
            // every FolderName is left as it was.
            folders = folders ?? folderService.GetSectionFolders(ControllerName.DynamicTable, periodId.Value, 0);
            if (!CollectionHelpers.HasItems(folders))
                return;

            tableDTOs.ForEach(t =>
            {
                // A table whose FolderId matches no folder gets a null FolderName.
                t.FolderName = folders.FirstOrDefault(f => f.Id == t.FolderId)?.Title;
            });
        }

        /// <summary>
        /// The steps run in order: map, validate, insert, create indexes, then build the view
        /// model. Validation happens before InsertOne, so a rejected table is never written, and
        /// its errors are returned with no models.
        /// </summary>
        private ResponseWithPriorityModel<TableViewModel> AddTable(TableAddModel model)
        {
            var schemeService = new ResponseWithPriorityModel<TableViewModel>();

            var dbScheme = MapNewTable(model);
            var error = ValidateTable(dbScheme, model.PeriodId, model.ReferencePeriodId);

            if (error != null)
            {
                schemeService.Errors.Add(error);
                return schemeService;
            }

            var dCollection = GetTableCollection(model.ReferencePeriodId);
            dCollection.InsertOne(dbScheme);

            // Indexed fields are identified by their Order values. Indexes are created only when
            // at least one field has the Index flag.
            var indexedFields = dbScheme.Fields.Where(f => f.Index).Select(f => f.Order).ToList();
            if (CollectionHelpers.HasItems(indexedFields))
                CreateMissingIndexes(dbScheme.Code, model.PeriodId, model.ReferencePeriodId, indexedFields);

            var dto = _mapper.Map<TableViewModel>(dbScheme);
            dto.Added = true;
            schemeService.Models.Add(dto);
            // Passing null for both period and folders makes SetTableFolders use the new table's
            // own PeriodId and load that period's folders.
            SetTableFolders(schemeService.Models, null, null);

            return schemeService;
        }

        /// <summary>
        /// Each new table gets a freshly generated code and the local creation time. The requested
        /// priority is kept unless it is 0 or ValidatePriority rejects it. In that case the table
        /// goes last: with a last priority of 7, it gets 8.
        /// </summary>
        private Table MapNewTable(TableAddModel model)
        {
            var dbScheme = _mapper.Map<Table>(model);
            dbScheme.Code = GenerateUniqueTableCode(model.ReferencePeriodId, model.PeriodId);
            dbScheme.TimeCreated = DateTime.Now;
            if (model.Priority == 0 || !ValidatePriority(model.PeriodId, model.ReferencePeriodId, "", model.Priority))
                dbScheme.Priority = GetLastPriority(model.PeriodId, model.ReferencePeriodId) + 1;
            // The role is found only after code and priority are set, and ValidateTable then
            // checks it.
            dbScheme.TableRole = FindMatchingTableRole(dbScheme, model.PeriodId, model.ReferencePeriodId);

            // On String fields, each data format keeps its entry but has its Value cleared to
            // null.
            dbScheme.Fields.Where(f => f.DataType == DataType.String).ToList().ForEach(f =>
            {
                f.DataFormats.ForEach(d => d.Value = null);
            });

            return dbScheme;
        }

        /// <summary>
        /// Returns the first error found, or null when the table passes. The name must be unique
        /// within the period. After that, the index limit is checked for the table's indexed
        /// fields.
        /// </summary>
        private ErrorMessage ValidateTable(Table model, int periodId, int referencePeriodId)
        {
            if (!IsTableNameUnique(periodId, referencePeriodId, "", model.Name))
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.RepeatedSchemeName
                };
            }

            // Company and DocumentTablePattern roles allow at most one non-pattern table per
            // period in the reference period's collection. Tables with IsPattern set do not count
            // toward that limit.
            switch (model.TableRole)
            {
                case DynamicTableRole.Company:
                    if (GetTableCollection(referencePeriodId)
                        .AsQueryable().Any(t => t.PeriodId == periodId && t.TableRole == DynamicTableRole.Company
                        && !t.IsPattern))
                    {
                        return new ErrorMessage
                        {
                            Code = ErrorCodes.AnotherCodeRepositoryAlreadyExist
                        };
                    }
                    break;

                case DynamicTableRole.DocumentTablePattern:
                    if (GetTableCollection(referencePeriodId)
                        .AsQueryable().Any(t => t.PeriodId == periodId && t.TableRole == DynamicTableRole.DocumentTablePattern
                        && !t.IsPattern))
                    {
                        return new ErrorMessage
                        {
                            Code = ErrorCodes.AnotherApportionmentDocumentTableAlreadyExist
                        };
                    }
                    break;
            }

            var indexedCount = model.Fields.Count(f => f.Index);
            return ValidateIndexLimit(model.Code, periodId, referencePeriodId, indexedCount);
        }

        /// <summary>
        /// The table's dynamic collection may hold at most 14 counted indexes, existing and new
        /// combined. For example, 10 existing plus 5 new gives 15, which fails with TooMuchIndexed
        /// and MaximumIndexes 14. 10 plus 4 gives 14, which passes.
        /// </summary>
        private ErrorMessage ValidateIndexLimit(int tableCode, int periodId, int referencePeriodId, int indexCount)
        {
            if (CountIndexedFields(tableCode, periodId, referencePeriodId) + indexCount > 14)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.TooMuchIndexed,
                    KeyValues =
                            new List<KeyValuePair>
                            {
                                new KeyValuePair
                                {
                                    Key = "MaximumIndexes",
                                    Value = 14.ToString()
                                }
                            }
                };
            }

            return null;
        }

        private int CountIndexedFields(int tableCode, int periodId, int referencePeriodId)
        {
            // Flattens every element of every index spec, keeps the "key" elements, and takes the
            // first field name of each key document. Only names that parse as integers are
            // counted, so the default _id index is not counted.
            return GetDynamicCollection(tableCode, periodId, referencePeriodId).Indexes.List()
                    .ToList()
                    .SelectMany(x => x)
                    .Where(b => b.Name == "key")
                    .Select(y => y.Value.AsBsonDocument.Names.FirstOrDefault())
                    .Count(z => int.TryParse(z, out _));
        }

        /// <summary>
        /// Allocate and Assign documents share the apportionment resolver. Document types not
        /// listed here, like every resolver that finds nothing, return 0.
        /// </summary>
        private int ResolveFieldOrder(DynamicDocumentViewModel model, string tableId, List<Field> fields)
        {
            switch ((DynamicDocumentType)model.DynamicDocumentType)
            {
                case DynamicDocumentType.Compute:
                    return ResolveComputationalFieldOrder(model, tableId, fields);

                case DynamicDocumentType.Allocate:
                case DynamicDocumentType.Assign:
                    return ResolveApportionmentFieldOrder(model, tableId, fields);

                case DynamicDocumentType.Delete:
                    return ResolveDeleteCostFieldOrder(model, tableId, fields);

                case DynamicDocumentType.Column:
                    return ResolveColumnFieldOrder(model, tableId, fields);

                case DynamicDocumentType.Lookup:
                    return ResolveDynamicValue(model, tableId, fields);
            }

            return 0;
        }

        /// <summary>
        /// Only the source table is checked. The checks run in order: source condition, source
        /// condition by usage, a formula whose own FieldOrder belongs to the table, then each table
        /// field order in turn. The first match wins.
        /// </summary>
        private int ResolveComputationalFieldOrder(DynamicDocumentViewModel model, string tableId, List<Field> fields)
        {
            var document = model.ComputationalProperties();
            var fieldOrders = fields.Select(c => c.Order);

            if (document.SourceTableId == tableId)
            {
                int result = FindMatchingOrder(document.SourceTableCondition, fields);
                if (result != 0)
                {
                    return result;
                }
                result = FindMatchingOrderForUsage(document.SourceTableCondition, fields, model.DynamicDocumentType, DynamicTableUsage.Source);
                if (result != 0)
                {
                    return result;
                }

                var sourceFieldFormula = document.SourceFieldFormulas.FirstOrDefault(f => fieldOrders.Contains(f.FieldOrder));
                if (sourceFieldFormula != null)
                {
                    return sourceFieldFormula.FieldOrder;
                }
                foreach (var order in fieldOrders)
                {
                    // A field is counted as referenced when a formula's text names its column. The
                    // text is the formula's Value as a string when Value is non-null, otherwise
                    // its Formula, otherwise an empty string.
                    sourceFieldFormula = document.SourceFieldFormulas.FirstOrDefault(c => Domino.Utility.Helper.FormulaExtractor.ExtractTableColumns((c.Value?.ToString()) ?? c.Formula ?? string.Empty).Any(column => column.Value == order));
                    if (sourceFieldFormula != null)
                    {
                        return order;
                    }
                    // A Column-type formula also refers to a field when its Value, as a string,
                    // equals the field's order.
                    sourceFieldFormula = document.SourceFieldFormulas.FirstOrDefault(c => c.ComputeType == ComputeType.Column && Convert.ToString(c.Value) == order.ToString());
                    if (sourceFieldFormula != null)
                    {
                        return order;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The source condition is checked only when the table is the source, but destination
        /// values are checked for any table. Within each item, the source order is tried before the
        /// destination order. For example, with field orders [3, 5], an item {Source 9, Destination
        /// 5} returns 5.
        /// </summary>
        private int ResolveDeleteCostFieldOrder(DynamicDocumentViewModel model, string tableId, List<Field> fields)
        {
            var document = model.DeleteCostProperties();
            var fieldOrders = fields.Select(c => c.Order).ToList();

            if (document.SourceTableId == tableId)
            {
                int result = FindMatchingOrder(document.SourceTableCondition, fields);
                if (result != 0)
                {
                    return result;
                }
            }

            foreach (var item in document.DestinationValues)
            {
                if (fieldOrders.Contains(item.SourceFieldOrder))
                {
                    return item.SourceFieldOrder;
                }
                if (fieldOrders.Contains(item.DestinationFieldOrder))
                {
                    return item.DestinationFieldOrder;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 at once unless the table is the source. Otherwise it checks the source
        /// condition and then the first destination value whose FieldOrder belongs to the table.
        /// </summary>
        private int ResolveColumnFieldOrder(DynamicDocumentViewModel model, string tableId, List<Field> fields)
        {
            var document = model.ColumnProperties();
            var fieldOrders = fields.Select(c => c.Order).ToList();

            if (document.SourceTableId != tableId)
            {
                return 0;
            }

            var result = FindMatchingOrder(document.SourceTableCondition, fields);
            if (result != 0)
            {
                return result;
            }

            var destinationValue = document.DestinationValues.FirstOrDefault(c => fieldOrders.Contains(c.FieldOrder));
            if (destinationValue != null)
            {
                return destinationValue.FieldOrder;
            }

            return 0;
        }

        /// <summary>
        /// A table can fill several roles in one document, so the source, expense-center and
        /// destination branches are tried in that order. The first match found is returned.
        /// </summary>
        private int ResolveApportionmentFieldOrder(DynamicDocumentViewModel model, string tableId, List<Field> fields)
        {
            var document = model.ApportionmentProperties();
            var fieldOrders = fields.Select(c => c.Order).ToList();

            if (document.SourceTableId == tableId)
            {
                int result = FindMatchingOrder(document.SourceTableCondition, fields);
                if (result != 0)
                {
                    return result;
                }
                // In the source branch, the usage-based lookup reads ExpenseCenterTableCondition
                // with Source usage.
                result = FindMatchingOrderForUsage(document.ExpenseCenterTableCondition, fields, model.DynamicDocumentType, DynamicTableUsage.Source);
                if (result != 0)
                {
                    return result;
                }

                var property = document.OtherFields.FirstOrDefault(o => fieldOrders.Contains(o.SelectedField));
                if (property != null)
                {
                    return property.SelectedField;
                }
            }

            if (document.ExpenseCenterTableId == tableId)
            {
                int result = FindMatchingOrder(document.ExpenseCenterTableCondition, fields);
                if (result != 0)
                {
                    return result;
                }

                var property = document.OtherFields.FirstOrDefault(o => fieldOrders.Contains(o.SelectedField));
                if (property != null)
                {
                    return property.SelectedField;
                }
            }

            // For the destination table, only the DestinationField of OtherFields is compared.
            // Conditions are not checked for this table.
            if (document.DestinationTableId == tableId)
            {
                var property = document.OtherFields.FirstOrDefault(o => fieldOrders.Contains(o.DestinationField));
                if (property != null)
                {
                    return property.DestinationField;
                }
            }

            return 0;
        }

        #endregion Schemes
    }
}
