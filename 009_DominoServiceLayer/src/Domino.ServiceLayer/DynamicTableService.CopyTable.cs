/*
 * Archives or unarchives tables in bulk and copies a single table, working on the table-definition
 * collection chosen by a reference period. A copy first gets an unused name, a new code and the
 * next priority, and is inserted before any rows are copied. If rows are requested, they are
 * copied by an aggregation that writes into a collection named after the copy's code. Every public
 * method maps its results to view models and passes them to SetTableFolders before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        public ResponseWithPriorityModel<TableViewModel> UpdateArchivedTables(DynamicTableArchiveModel model)
        {
            // ObjectId.Parse throws on any malformed id, so one bad entry fails the whole call
            // before anything is updated.
            var TableObjectIds = model.IdList.Select(ObjectId.Parse).ToList();
            var response = new ResponseWithPriorityModel<TableViewModel>();

            // Ids that don't exist or belong to another period are silently dropped, so the
            // response holds only the tables actually matched.
            List<Table> Tables = GetTableCollection(model.ReferencePeriodId).AsQueryable().Where(current => TableObjectIds.Contains(current.Id) && current.PeriodId == model.PeriodId).ToList();

            foreach (Table Table in Tables)
            {
                Table.Archived = model.Archive;
                // Each matched table is written back whole, one ReplaceOne per table. The filter
                // repeats the period check so a document with the same id in another period is not
                // overwritten.
                this.GetTableCollection(model.ReferencePeriodId).ReplaceOne(current => current.Id == Table.Id && current.PeriodId == model.PeriodId, Table);
            }
            foreach (Table Table in Tables)
            {
                // Mapping runs after all the replaces, so every returned model carries the new
                // Archived value.
                TableViewModel dynamicModel = _mapper.Map<TableViewModel>(Table);
                response.Models.Add(dynamicModel);
            }
            this.SetTableFolders(response.Models, null, null);
            return response;
        }
        public ResponseWithPriorityModel<TableViewModel> CopyTable(DynamicTableCopyModel model)
        {
            var response = new ResponseWithPriorityModel<TableViewModel>();

            Table copyTable;
            // The copy is looked up by both id and working period. Missing either gives
            // RecordNotFound and an empty model list.
            var currentTable = GetTableCollection(model.ReferencePeriodId).AsQueryable().FirstOrDefault(x => x.Id == ObjectId.Parse(model.Id) && x.PeriodId == model.PeriodId);
            if (currentTable == null)
            {
                response.Errors.Add(new ErrorMessage()
                {
                    Code = ErrorCodes.RecordNotFound
                });
                return response;
            }
            // Account-repository tables are refused before any document is inserted.
            if (currentTable.TableRole == DynamicTableRole.AccountRepository)
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.ForbiddenAccountRepositoryCopy });
                return response;
            }

            copyTable = new Table();
            // Both branches create and insert the definition copy. TableWithData also copies the
            // rows, and a failure there adds an error but keeps the already inserted copy in the
            // response.
            if (model.CopyType == DynamicTableCopyType.TableWithData)
            {
                copyTable = CreateUniqueCopy(currentTable, model.ReferencePeriodId);
                var errorMessage = this.CleanCopiedTableData(currentTable.Code, copyTable, model.PeriodId, model.ReferencePeriodId);
                if (errorMessage != null)
                    response.Errors.Add(errorMessage);
            }
            else
                copyTable = CreateUniqueCopy(currentTable, model.ReferencePeriodId);

            var tableViewModel = _mapper.Map<TableViewModel>(copyTable);
            // Added marks the returned model as a newly created table.
            tableViewModel.Added = true;
            response.Models.Add(tableViewModel);
            this.SetTableFolders(response.Models, null, null);
            return response;
        }

        #region LocalMethods

        private Table CreateUniqueCopy(Table table, int referencePeriodId)
        {
            Table copy;

            // Counts tables in the same period whose name starts with the source name,
            // case-insensitive. For example, "Sales" alongside one earlier copy of it gives 2, so
            // the first candidate name ends in 2.
            var filter = Builders<Table>.Filter.Eq(x => x.PeriodId, table.PeriodId) &
                               Builders<Table>.Filter.Regex(x => x.Name,
                                   new BsonRegularExpression(new Regex("^" + Regex.Escape(table.Name), RegexOptions.IgnoreCase)));
            var longness = this.GetTableCollection(referencePeriodId).CountDocuments(filter);

            var copyName = $"{table.Name} (رونوشت {longness})";

            filter = Builders<Table>.Filter.Eq(x => x.PeriodId, table.PeriodId) &
                     Builders<Table>.Filter.Regex(x => x.Name,
                         new BsonRegularExpression(new Regex("^" + Regex.Escape(copyName), RegexOptions.IgnoreCase)));

            var count = GetTableCollection(referencePeriodId).CountDocuments(filter);
            // Each pass bumps the number until no name in the period starts with the candidate. So
            // if "Sales (… 2)" is taken, "Sales (… 3)" is tried next.
            while (count > 0)
            {
                longness++;

                copyName = $"{table.Name} (رونوشت {longness})";

                filter = Builders<Table>.Filter.Eq(x => x.PeriodId, table.PeriodId) &
                         Builders<Table>.Filter.Regex(x => x.Name,
                             new BsonRegularExpression(new Regex("^" + Regex.Escape(copyName), RegexOptions.IgnoreCase)));

                count = GetTableCollection(referencePeriodId).CountDocuments(filter);
            }

            // set copy properties
            copy = _mapper.Map<Table>(table);
            // The copy keeps every mapped field except those reset here: a fresh code, the current
            // time, the next priority after the last one, the new name and an empty
            // archived-periods list.
            copy.Code = this.GenerateUniqueTableCode(referencePeriodId, table.PeriodId);
            copy.TimeCreated = DateTime.Now;
            copy.Priority = this.GetLastPriority(copy.PeriodId, referencePeriodId) + 1;
            copy.Name = copyName;
            copy.ArchivedPeriods = new List<int>();

            this.GetTableCollection(referencePeriodId).InsertOne(copy);

            return copy;
        }
        private ErrorMessage CleanCopiedTableData(int code, Table copyTable, int workingPeriodId, int referencePeriodId)
        {
            // Takes the source rows of the working period whose Temp field is not false, which
            // includes rows lacking Temp. $out then writes them into the collection named after
            // the copy's code, replacing whatever that collection held.
            var pipeline = new BsonDocument[]
            {
                new BsonDocument
                {
                    {
                        "$match",
                        new BsonDocument
                        {
                            BuildPeriodIdElement(workingPeriodId),
                            {
                                DynamicTitles.Temp,
                                new BsonDocument {{"$ne", false}}
                            }
                        }
                    }
                },
                new BsonDocument
                {
                    {
                        "$out",
                        BuildCollectionName(copyTable.Code, workingPeriodId)
                    }
                }
            };

            try
            {
                this.GetDynamicCollection(code, workingPeriodId, referencePeriodId).Aggregate<BsonDocument>((PipelineDefinition<BsonDocument, BsonDocument>)pipeline, new AggregateOptions()
                {
                    AllowDiskUse = new bool?(true)
                }, new CancellationToken());

                // Only General and Public copies are cleaned. Every row loses DocumentId, plus
                // field 12 for Public or field 22 for General.
                if (copyTable.TableRole == DynamicTableRole.General || copyTable.TableRole == DynamicTableRole.Public)
                {
                    var filter = Builders<BsonDocument>.Filter.Empty;
                    var updateDoc = Builders<BsonDocument>.Update.Unset(DynamicTitles.DocumentId);
                    updateDoc = copyTable.TableRole == DynamicTableRole.Public
                        ? updateDoc.Unset($"{12}")
                        : updateDoc.Unset($"{22}");
                    this.GetDynamicCollection(copyTable.Code, workingPeriodId, referencePeriodId).UpdateMany(filter, updateDoc);
                }

                return null;
            }
            catch (Exception)
            {
                // Any exception from the aggregation or the cleanup is turned into
                // CopyTableDataFailed instead of propagating.
                return new ErrorMessage() { Code = ErrorCodes.CopyTableDataFailed };
            }
        }

        #endregion
    }
}
