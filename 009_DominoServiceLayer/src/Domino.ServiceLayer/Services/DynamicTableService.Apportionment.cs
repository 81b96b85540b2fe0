/*
 * Turns an apportionment document into new temporary rows in a destination dynamic table, and
 * builds the filter used to check a delete-cost document. ValidateApportionment and
 * BuildApportionModel2 gather the tables and account codes into a CalculateApportionModel.
 * ExecuteApportionment reads the document's rows, maps each one through BuildApportionRow and
 * CopyMappedFields, and stamps the document code back onto the rows it read. It then inserts the
 * results with SaveDestinationRecords. The row loops report progress through processService at
 * fixed checkpoints and stop early when the process is no longer in progress.
 */
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using static Domino.CommonResource.Constants.CommonFormat;
using static Domino.CommonResource.Constants.DynamicTitles;
using static Domino.CommonResource.Constants.ErrorCodes;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using StateType = Domino.CommonResource.Enums.StateType;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Rounds the decimal held in element "9" in place, down when floor is true and up
        /// otherwise. It replaces the element under the same name. A row without element "9" is
        /// left unchanged.
        /// </summary>
        private void RoundDecimalElement(BsonDocument matchedPhrase, bool floor)
        {
            if (matchedPhrase.TryGetElement(9.ToString(), out BsonElement bsonElement))
            {
                var number = bsonElement.Value.AsDecimal;
                number = floor ? NumberExtensions.RoundFloor(number) : NumberExtensions.RoundCeiling(number);
                matchedPhrase.SetElement(new BsonElement(bsonElement.Name, new BsonDecimal128(number)));
            }
        }

        /// <summary>
        /// Each row is stamped with the document code as a string in field "1", plus the period,
        /// the document id and the Temporary state, before being written. The whole list goes to
        /// the destination collection in one InsertMany, so the rows are changed in place as well
        /// as stored.
        /// </summary>
        public void SaveDestinationRecords(int destinationTableCode, List<BsonDocument> destinationRows, int documentCode, int periodId, int referencePeriodId, string documentId)
        {
            foreach (var item in destinationRows)
            {
                item.Add(new BsonElement(1.ToString(), documentCode.ToString()));
                item.Add(BuildPeriodIdElement(periodId));
                item.Add(BuildDocumentIdElement(documentId));

                item.Add(BuildStateTypeElement(StateType.Temporary));
            }

            GetDynamicCollection(destinationTableCode, periodId, referencePeriodId).InsertMany(destinationRows);
        }

        /// <summary>
        /// With exactly one source row, the description title is extended from that row's detail
        /// fields. With zero or several rows, no row is passed, so the title stays the document
        /// title and the FirstSegail role has no effect.
        /// </summary>
        public void CreateDescriptionDocument(int apportionTableCode, int referencePeriodId, DynamicDocumentViewModel document, List<BsonDocument> sourceRows, DynamicTableRole sourceRole)
        {
            if (sourceRows.Count == 1)
            {
                InsertDescriptionDocument(apportionTableCode, referencePeriodId, document, sourceRows.First(), sourceRole);
            }
            else
            {
                InsertDescriptionDocument(apportionTableCode, referencePeriodId, document, null, DynamicTableRole.FirstSegail);
            }
        }

        private void InsertDescriptionDocument(int apportionTableCode, int referencePeriodId, DynamicDocumentViewModel document, BsonDocument sourceRow, DynamicTableRole sourceRole)
        {
            var descriptionDocument = BuildDescriptionDocument(document, sourceRow, sourceRole);

            GetDynamicCollection(apportionTableCode, document.PeriodId, referencePeriodId).InsertOne(descriptionDocument);
        }

        /// <summary>
        /// The fields read for the title depend on the role. For a FirstSegail source they are "11"
        /// then "4"; for any other role they are "10" then "3". Missing or BSON-null fields are
        /// skipped. For example, a non-FirstSegail row with "10" = "A" and "3" = "B" gives the
        /// title Title + "A" + "B". The document's code, effective date and that title go into
        /// fields "1" to "3".
        /// </summary>
        private BsonDocument BuildDescriptionDocument(DynamicDocumentViewModel document, BsonDocument sourceRow, DynamicTableRole sourceRole)
        {
            var properties = document.ApportionmentProperties();
            var title = document.Title;

            if (sourceRow != null)
            {
                var secondSegailDtl = sourceRole != DynamicTableRole.FirstSegail ? sourceRow.TryGetValue(10.ToString(), out BsonValue secondSegailDtlValue) : sourceRow.TryGetValue(11.ToString(), out secondSegailDtlValue);
                var firstSegailDtl = sourceRole != DynamicTableRole.FirstSegail ? sourceRow.TryGetValue(3.ToString(), out BsonValue firstSegailDtlValue) : sourceRow.TryGetValue(4.ToString(), out firstSegailDtlValue);
                if (secondSegailDtl && secondSegailDtlValue != BsonNull.Value)
                {
                    title += secondSegailDtlValue.AsString;
                }
                if (firstSegailDtl && firstSegailDtlValue != BsonNull.Value)
                {
                    title += firstSegailDtlValue.AsString;
                }
            }

            return new BsonDocument
            {
                BuildPeriodIdElement(document.PeriodId),
                BuildStateTypeElement(StateType.Temporary),
                BuildDocumentIdElement(document.Id),
                new BsonElement(1.ToString(), document.Code),
                new BsonElement(2.ToString(), properties.EffectiveDate),
                new BsonElement(3.ToString(), title),
            };
        }

        /// <summary>
        /// Rows are matched by their row ids with a single $in filter and updated together with one
        /// UpdateMany. The document code goes into field "12" when the table role is FirstSegail
        /// and into field "22" otherwise, so the two roles keep the link in different fields.
        /// </summary>
        public void UpdateDocumentCodeInSourceRows(List<BsonDocument> sourceRows, TableViewModel sourceTable, int documentCode, int periodId)
        {
            var rowIdsForUpdate = sourceRows.Select(row => row.GetRowId()).ToList();
            var filter = Builders<BsonDocument>.Filter.In(RowId, rowIdsForUpdate);

            var update = sourceTable.TableRole == DynamicTableRole.FirstSegail ? Builders<BsonDocument>.Update.Set(12.ToString(), documentCode) : Builders<BsonDocument>.Update.Set(22.ToString(), documentCode);

            GetDynamicCollection(sourceTable.Code, periodId, sourceTable.ReferencePeriodId).UpdateMany(filter, update);
        }

        /// <summary>
        /// Returns the first error found, or null when every check passes. The order is the
        /// apportion table (looked up with an empty id), then the destination table, then the
        /// source table. The record estimate comes next, and the expense center table last. The
        /// estimate runs only after the source table has passed its check, and any estimate of
        /// 5,000,000 or more is rejected.
        /// </summary>
        private ErrorMessage ValidateApportionment(DynamicDocumentViewModel document, int orgUnitStructureId, int referencePeriodId)
        {
            ApportionmentDocumentProperties properties = document.ApportionmentProperties();

            var error = CheckTable(orgUnitStructureId, referencePeriodId, string.Empty, document.Title, DynamicTableUsage.ApportionTable);
            if (error != null)
            {
                return error;
            }

            error = CheckTable(orgUnitStructureId, referencePeriodId, properties.DestinationTableId, document.Title, DynamicTableUsage.DestinationTable);
            if (error != null)
            {
                return error;
            }

            error = CheckTable(orgUnitStructureId, referencePeriodId, properties.SourceTableId, document.Title, DynamicTableUsage.SourceTable);
            if (error != null)
            {
                return error;
            }

            var sourceTable = FindScheme(properties.SourceTableId, orgUnitStructureId, referencePeriodId);
            if (EstimateCalculatedRecords(document, sourceTable, referencePeriodId) >= 5000000L)
            {
                return new ErrorMessage { Code = ErrorCodes.DocumentWillGenerateUnacceptableRecords, KeyValues = { new KeyValuePair { Key = CommonFormat.NameCommentLabel, Value = document.Title } } };
            }

            // The expense center table is optional and is validated only when the document names
            // one.
            if (!string.IsNullOrEmpty(properties.ExpenseCenterTableId))
            {
                var error3 = CheckTable(orgUnitStructureId, referencePeriodId, properties.ExpenseCenterTableId, document.Title, DynamicTableUsage.ExpenseCenterTable);
                if (error3 != null)
                {
                    return error3;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves every table the calculation needs once, so the row loops can reuse the schemes.
        /// The expense table, default account code and flow flag are set only when an expense
        /// center table is configured; otherwise they keep their defaults.
        /// </summary>
        private CalculateApportionModel BuildApportionModel2(DynamicDocumentViewModel document, int orgUnitStructureId, int referencePeriodId)
        {
            ApportionmentDocumentProperties properties = document.ApportionmentProperties();
            var apportionTable = FindTable(orgUnitStructureId, referencePeriodId, DynamicTableRole.Apportionment);
            var model = new CalculateApportionModel
            {
                Document = document,
                SourceTable = FindScheme(properties.SourceTableId, orgUnitStructureId, referencePeriodId),
                DestinationTable = FindScheme(properties.DestinationTableId, orgUnitStructureId, referencePeriodId),
                ApportionTable = _mapper.Map<TableViewModel>(apportionTable),
                AccountCodes = BuildConditionalAccountCodes(properties.DestinationAccountCodes, document.PeriodId, referencePeriodId),
                ReferencePeriodId = referencePeriodId
            };

            if (!string.IsNullOrEmpty(properties.ExpenseCenterTableId))
            {
                model.ExpenseTable = FindScheme(properties.ExpenseCenterTableId, orgUnitStructureId, referencePeriodId);
                // DefaultAccountCode is the code of the first account marked WithFlow, or the
                // empty string when none is marked, including when the list is null.
                model.DefaultAccountCode = properties.DestinationAccountCodes?.Any(accountCode => accountCode.WithFlow) != true ? string.Empty : properties.DestinationAccountCodes?.FirstOrDefault(accountCode => accountCode.WithFlow)?.AccountCode;
                // WithFlow is true only when the list is non-null, non-empty and every entry is
                // WithFlow. For example, codes [flow, flow] give true, and [flow, no-flow] give
                // false.
                model.WithFlow = properties.DestinationAccountCodes?.Any(accountCode => !accountCode.WithFlow) != true && (properties.DestinationAccountCodes?.FirstOrDefault(accountCode => accountCode.WithFlow)?.WithFlow ?? false);
            }
            return model;
        }

        /// <summary>
        /// The first delegate computes and saves the rows. The second deletes the destination rows
        /// that RecordsExistInTable matches for this document and period.
        /// </summary>
        private void ExecuteApportionment(CalculateApportionModel model, ProcessingUpdateModel process)
        {

            ExecuteHandler.TryExecute(() =>
            {
                List<BsonDocument> newRows;
                IMongoCollection<BsonDocument> collection;
                // A FirstSegail source is read from the source table. For any other source role,
                // the rows are read from the destination table itself. In both cases the rows read
                // are the ones stamped afterwards with the document code.
                if (model.SourceTable.TableRole == DynamicTableRole.FirstSegail)
                {
                    collection = GetDynamicCollection(model.SourceTable.Code, model.Document.PeriodId, model.ReferencePeriodId);

                    var sourceRows = collection.Find(RecordsExistInTable(model.SourceTable.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id, null)).ToList();
                    newRows = ApportionSourceRows(model, sourceRows, process);
                    // Stamping runs after the rows are mapped, so the mapping sees the rows as
                    // they were read. The code is converted with Convert.ToInt32 here but cast
                    // with (int) below.
                    UpdateDocumentCodeInSourceRows(sourceRows, model.SourceTable, Convert.ToInt32(model.Document.Code), model.Document.PeriodId);
                }
                else
                {
                    collection = GetDynamicCollection(model.DestinationTable.Code, model.Document.PeriodId, model.ReferencePeriodId);

                    var sourceRows = collection.Find(RecordsExistInTable(model.DestinationTable.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id, null)).ToList();
                    newRows = ApportionSourceRows(model, sourceRows, process);
                    UpdateDocumentCodeInSourceRows(sourceRows, model.DestinationTable, Convert.ToInt32(model.Document.Code), model.Document.PeriodId);
                }
                // If ApportionSourceRows stopped early because the process left InProgress, only
                // the rows built so far are saved. All rows that were read are still stamped.
                SaveDestinationRecords(model.DestinationTable.Code, newRows, (int)model.Document.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id);
            },
            () =>
            {
                GetDynamicCollection(model.DestinationTable.Code, model.Document.PeriodId, model.ReferencePeriodId).DeleteMany(RecordsExistInTable(model.DestinationTable.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id, null));
            });
        }

        /// <summary>
        /// Maps each source row to one destination row with no expense row. This is why the
        /// account-code phrase is computed once, before the loop, from null row and table
        /// arguments.
        /// </summary>
        private List<BsonDocument> ApportionSourceRows(CalculateApportionModel model, List<BsonDocument> sourceRows, ProcessingUpdateModel output)
        {
            var properties = model.Document.ApportionmentProperties();
            List<BsonDocument> newRows = new List<BsonDocument>();
            var apportionApportionAccountTypePhrase = GetDestinationAccountCode(null, null, model.AccountCodes, properties.ReferenceColumn);
            // Progress checkpoints split the rows into Share - 1 parts, with 0 treated as 1. For
            // example, 10 rows with Share 3 give share 2 and shareRange 5, so the status is
            // checked after rows 5 and 10. When there are fewer rows than parts, shareRange is 0,
            // max stays 0 and no checkpoint is ever reached.
            var share = output.Share - 1;
            share = share == 0 ? 1 : share;
            var i = 0;
            var shareRange = sourceRows.Count / share;
            var max = i + shareRange;

            foreach (var item in sourceRows)
            {
                i++;
                var matchedPhrase = BuildApportionRow(model, item, null, apportionApportionAccountTypePhrase, properties.ApportionAccountType);
                CopyMappedFields(model.DestinationTable, matchedPhrase, item, null, properties.OtherFields, properties.SourceTableId, properties.ExpenseCenterTableId);
                newRows.Add(matchedPhrase);
                // At each checkpoint the process status is read first. A process that is no longer
                // InProgress ends the loop and returns the partial list; otherwise progress is
                // recorded and the next checkpoint is moved one range further.
                if (i == max)
                {
                    if (processService.GetProcessStatus(output.Id) != ProcessStatus.InProgress)
                    {
                        return newRows;
                    }
                    processService.UpdateProcess(output);
                    max = max + shareRange;
                }

            }
            return newRows;
        }

        /// <summary>
        /// Like ApportionSourceRows, but each source row must match exactly one expense center row
        /// through BuildTableFilter. That costs one query per source row. Zero or several matches
        /// add an error to the process output and return null rather than a partial list.
        /// </summary>
        private List<BsonDocument> ApportionExpenseRows(CalculateApportionModel model, List<BsonDocument> sourceRows, ProcessingUpdateModel output)
        {
            var errorMessage = new ErrorMessage();

            var properties = model.Document.ApportionmentProperties();
            var share = output.Share - 1;
            share = share == 0 ? 1 : share;
            var i = 0;
            var shareRange = sourceRows.Count / share;
            var max = i + shareRange;

            List<BsonDocument> newRows = new List<BsonDocument>();
            foreach (var item in sourceRows)
            {
                i++;
                var filters = BuildTableFilter(model.ExpenseTable.Fields, model.SourceTable, properties.ExpenseCenterTableCondition, model.Document.PeriodId, model.ReferencePeriodId, item, model.DefaultAccountCode, model.WithFlow);
                var collection = GetDynamicCollection(model.ExpenseTable.Code, model.Document.PeriodId, model.ReferencePeriodId);
                var matchedPhrases = collection.Find(filters).ToList();
                if (matchedPhrases.Count == 0)
                {
                    errorMessage.Code = ErrorCodes.CancelCalculationLessThanOneRecordForTransferor;
                    errorMessage.KeyValues.Add(new KeyValuePair { Key = CommonFormat.NameCommentLabel, Value = model.Document.Title });
                    output.Output.Errors.Add(errorMessage);
                    return default;
                }
                if (matchedPhrases.Count > 1)
                {
                    errorMessage.Code = ErrorCodes.CancelCalculationMoreThanOneRecordForTransferor;
                    errorMessage.KeyValues.Add(new KeyValuePair { Key = CommonFormat.NameCommentLabel, Value = model.Document.Title });
                    output.Output.Errors.Add(errorMessage);
                    return default;
                }

                var matchedPhrase = matchedPhrases.Single();
                // The account-code phrase depends on the matched expense row, so here it is
                // resolved per row instead of once.
                var apportionAccountTypePhrase = GetDestinationAccountCode(matchedPhrase, model.ExpenseTable, model.AccountCodes, properties.ReferenceColumn);
                var newRow = BuildApportionRow(model, item, matchedPhrase, apportionAccountTypePhrase, properties.ApportionAccountType);
                CopyMappedFields(model.DestinationTable, newRow, item, matchedPhrase, properties.OtherFields, properties.SourceTableId, properties.ExpenseCenterTableId);
                newRows.Add(newRow);

                if (i == max)
                {
                    if (processService.GetProcessStatus(output.Id) != ProcessStatus.InProgress)
                    {
                        return newRows;
                    }
                    processService.UpdateProcess(output);
                    max = max + shareRange;

                }

            }
            return newRows;
        }

        /// <summary>
        /// Builds a destination row for orders 2 to 21, filling only the orders the destination
        /// table defines. When the source is FirstSegail, most values come from the field one
        /// position higher. For example, destination order 7 reads source "8" from a FirstSegail
        /// row and source "7" from any other row.
        /// </summary>
        private BsonDocument BuildApportionRow(CalculateApportionModel model, BsonDocument sourcePharse, BsonDocument sourceExpensePhrase, BsonDocument apportionAccountTypePhrase, ApportionAccountType apportionSource)
        {
            var isFirst = model.SourceTable.TableRole == DynamicTableRole.FirstSegail;
            var matchedPhrase = new BsonDocument();
            for (var codeIndex = 2; codeIndex <= 21; codeIndex++)
            {
                // Orders with no destination field are skipped, so the new row holds only the
                // destination's own columns.
                if (model.DestinationTable.Fields.FirstOrDefault(x => x.Order == codeIndex) == null)
                {
                    continue;
                }
                var matches = false;
                BsonElement value = default;
                switch (codeIndex)
                {
                    case 2:
                    case 7:
                    case 8:
                    case 9:
                        matches = isFirst ? sourcePharse.TryGetElement((codeIndex + 1).ToString(), out value) : sourcePharse.TryGetElement(codeIndex.ToString(), out value);
                        break;
                    case 3:
                        // An account-code phrase, when present, takes priority and supplies its
                        // field "1". Without one, the value comes from source "4" for FirstSegail
                        // sources. For other sources it is "15", or "3" when the apportion account
                        // type is FirstSegail.
                        matches = apportionAccountTypePhrase != null ? apportionAccountTypePhrase.TryGetElement((1).ToString(), out value) : isFirst ? sourcePharse.TryGetElement((4).ToString(), out value) : apportionSource != ApportionAccountType.FirstSegail ? sourcePharse.TryGetElement((15).ToString(), out value) : sourcePharse.TryGetElement((3).ToString(), out value);
                        break;
                    case 4:
                        // Order 4 follows the same priority with fields "2" and "5". For a
                        // non-FirstSegail source without an account phrase, it is filled only when
                        // the account type is FirstSegail, from source "4".
                        matches = apportionAccountTypePhrase != null ? apportionAccountTypePhrase.TryGetElement((2).ToString(), out value) : isFirst ? sourcePharse.TryGetElement((5).ToString(), out value) : apportionSource == ApportionAccountType.FirstSegail && sourcePharse.TryGetElement((4).ToString(), out value);
                        break;
                    case 5:
                    case 10:
                        // Orders 5 and 10 both take the expense row's field "2", so they stay
                        // empty when no expense row is supplied, as in ApportionSourceRows.
                        matches = sourceExpensePhrase != null && sourceExpensePhrase.TryGetElement((2).ToString(), out value);
                        break;
                    case 11:
                        // Orders 11, 13, 14, 18 and 19 are constants: true, the document title,
                        // CommonFormat.SupposedValue, the literal "ApportionDescription" and the
                        // double 1.0. Order 12 has no case, so it is never filled here.
                        value = new BsonElement(codeIndex.ToString(), true);
                        matches = true;
                        break;
                    case 13:
                        value = new BsonElement(codeIndex.ToString(), model.Document.Title);
                        matches = true;
                        break;
                    case 14:
                        value = new BsonElement(codeIndex.ToString(), CommonFormat.SupposedValue);
                        matches = true;
                        break;
                    case 15:
                        matches = isFirst ? sourcePharse.TryGetElement((4).ToString(), out value) : apportionSource != ApportionAccountType.FirstSegail ? sourcePharse.TryGetElement((15).ToString(), out value) : sourcePharse.TryGetElement((3).ToString(), out value);
                        break;
                    case 16:
                        matches = isFirst ? sourcePharse.TryGetElement((6).ToString(), out value) : apportionSource != ApportionAccountType.FirstSegail ? sourcePharse.TryGetElement((16).ToString(), out value) : sourcePharse.TryGetElement((5).ToString(), out value);
                        break;
                    case 17:
                        matches = isFirst ? sourcePharse.TryGetElement((11).ToString(), out value) : apportionSource != ApportionAccountType.FirstSegail ? sourcePharse.TryGetElement((17).ToString(), out value) : sourcePharse.TryGetElement((10).ToString(), out value);
                        break;
                    case 18:
                        value = new BsonElement(codeIndex.ToString(), "ApportionDescription");
                        matches = true;
                        break;
                    case 19:
                        value = new BsonElement(codeIndex.ToString(), new BsonDouble(1d));
                        matches = true;
                        break;
                    case 20:
                        matches = isFirst ? sourcePharse.TryGetElement((8).ToString(), out value) : sourcePharse.TryGetElement((7).ToString(), out value);
                        break;
                    case 21:
                        matches = isFirst ? sourcePharse.TryGetElement((10).ToString(), out value) : sourcePharse.TryGetElement((9).ToString(), out value);
                        break;
                }
                // A default BsonElement has a null Value, so this check leaves out every case
                // where the lookup found nothing.
                if (matches && value.Value != null)
                {
                    matchedPhrase.Add(new BsonElement(codeIndex.ToString(), value.Value));
                }

            }
            return matchedPhrase;

        }

        /// <summary>
        /// Returns null when the source table passes its check and at least one record matches the
        /// delete-cost filter. Otherwise it returns the table error or a no-source-record error
        /// carrying the document title.
        /// </summary>
        private ErrorMessage ValidateDeleteCost(DynamicDocumentViewModel document, int orgUnitStructureId, int referencePeriodId)
        {
            var properties = document.DeleteCostProperties();

            var error = CheckTable(orgUnitStructureId, referencePeriodId, properties.SourceTableId, document.Title, DynamicTableUsage.SourceTable);
            if (error != null)
            {
                return error;
            }

            var sourceTable = FindScheme(properties.SourceTableId, orgUnitStructureId, referencePeriodId);
            var filterDefinitionBuilder = BuildDeleteCostFilter(document, sourceTable);
            var numberOfSourceRecords = GetMatchedCount(sourceTable.Code, orgUnitStructureId, referencePeriodId, filterDefinitionBuilder);
            if (numberOfSourceRecords == 0)
            {
                return new ErrorMessage { Code = ErrorCodes.CancelCalculationNoSourceRecord, KeyValues = { new KeyValuePair { Key = CommonFormat.NameCommentLabel, Value = document.Title } } };

            }
            return null;
        }

        /// <summary>
        /// Always combines the period, Temporary state, Temp and document-id conditions with $and.
        /// The $ne false test on Temp also matches documents that lack the field, and the
        /// document-id part accepts either of two alternatives through AnyExpression.
        /// </summary>
        private BsonDocument BuildDeleteCostFilter(DynamicDocumentViewModel document, TableViewModel sourceTable)
        {
            var properties = document.DeleteCostProperties();
            var filters = new List<BsonDocument>
            {
                new BsonDocument { BuildPeriodIdElement(document.PeriodId) },
                new BsonDocument(BuildStateTypeElement(StateType.Temporary)),
                new BsonDocument{ { Temp , new BsonDocument { { "$ne", false } } } },
                AnyExpression(
                    new List<BsonDocument> { new BsonDocument { { DocumentId , new BsonDocument { { KeConstants.CommonTitles.InputFlag, false } } } },new BsonDocument { { DocumentId , new BsonDocument { { "$eq", document.Id } } } } })
            };
            // An empty or invalid source condition is dropped, not reported, so the filter then
            // matches every temporary row of the period that meets the other conditions.
            if (string.IsNullOrEmpty(properties.SourceTableCondition) || (!IsFormulaValid(properties.SourceTableCondition, sourceTable.Fields, Array.Empty<List<FieldViewModel>>())))
            {
                return new BsonDocument { { "$and", AllExpression(filters) } };

            }
            else
            {
                // A valid condition is translated against the source table's fields and added as
                // one more $and term.
                var matchedPhraseConditions = conditionTranslator.TurnConditionPhraseToMatchPhrase(properties.SourceTableCondition, sourceTable.Fields);
                filters.Add(matchedPhraseConditions);
                return new BsonDocument { { "$and", AllExpression(filters) } };

            }
        }
    }
}
