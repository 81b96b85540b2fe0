/*
 * Looks up dynamic table schemes per period and reference period, and reads or cleans up the
 * records stored in those tables' dynamic collections. Account-code lookups (search, fetch by
 * code, existence check, conditional destination mapping) all go through FindRecords, which is
 * scoped to the table whose role is AccountCodeRepository. ProcessDocumentType dispatches a
 * document to a cleanup routine by its type. A computational document clears the fields it wrote
 * in its source table. An accurate or transferor document first deletes its records and then
 * blanks the value that points at it.
 */
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource.Constants;
using Domino.DomainClasses;
using Table =  Domino.DomainClasses.DocumentBaseModels.Table;
using Field = Domino.DomainClasses.DocumentBaseModels.Field;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Takes the first table in the reference period's collection with this code and period and
        /// maps it; ReferencePeriodId is set on the mapped result only when it is not null.
        /// </summary>
        public TableViewModel FindScheme(int code, int periodId, int referencePeriodId)
        {
            var scheme = GetTableCollection(referencePeriodId).AsQueryable()
                .FirstOrDefault(x => x.Code == code && x.PeriodId == periodId);
            var result = _mapper.Map<TableViewModel>(scheme);
            if (result != null) result.ReferencePeriodId = referencePeriodId;
            return result;
        }

        /// <summary>
        /// Returns the first non-pattern table of the given role for the period, or null when there
        /// is none; roles are compared by their numeric values.
        /// </summary>
        private Table FindTable(int periodId, int referencePeriodId, DynamicTableRole repositoryRole)
        {
            return GetTableCollection(referencePeriodId).AsQueryable()
                .FirstOrDefault(x => x.PeriodId == periodId &&
                                     !x.IsPattern &&
                                     (int)x.TableRole == (int)repositoryRole);
        }
        
        /// <summary>
        /// Same filter as FindTable but returns every match, giving an empty list when nothing
        /// matches.
        /// </summary>
        private List<Table> FindTables(int periodId, int referencePeriodId, DynamicTableRole repositoryRole)
        {
            return GetTableCollection(referencePeriodId).AsQueryable()
                .Where(x => x.PeriodId == periodId &&
                                     !x.IsPattern &&
                                     (int)x.TableRole == (int)repositoryRole).ToList();
        }
        
        /// <summary>
        /// Returns repository records whose key "1" value is one of the given codes; an empty list
        /// when no repository table exists.
        /// </summary>
        public List<BsonDocument> GetAccountCustomRecords(List<string> codes, int periodId, int referencePeriodId)
        {
            FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.In(1.ToString(), codes);
            return FindRecords(periodId, referencePeriodId, filter);
        }
        
        /// <summary>
        /// Case-insensitive substring search restricted to Active records; the key is escaped, so
        /// "a.b" matches "xa.by" but not "axb".
        /// </summary>
        public List<CommonSelectItem<string>> AccountCodesFinding(string searchKey, int periodId, int referencePeriodId)
        {
            List<CommonSelectItem<string>> accountCodes = new List<CommonSelectItem<string>>();
             FilterDefinition<BsonDocument> filters =
                Builders<BsonDocument>.Filter.Regex(1.ToString(),
                    BsonRegularExpression.Create(new Regex(Regex.Escape(searchKey), RegexOptions.IgnoreCase))) &
                Builders<BsonDocument>.Filter.Eq(DynamicTitles.StateType, StateType.Active);
             #region TextCreation
             foreach (BsonDocument record in FindRecords(periodId, referencePeriodId, filters))
             {
                 // GetValue requires keys "1" and "2" to be present in every returned record.
                 string accountCode = record.GetValue(1.ToString()).ToString();
                 var accountTitle = record.GetValue(2.ToString());
                 // For title "Cash" and code "101" the option text is "Cash-101"; when key "2"
                 // holds BSON null the text is just the code.
                 string text = accountTitle != BsonNull.Value ? $"{accountTitle}-{accountCode}" : accountCode ?? string.Empty;
                 accountCodes.Add(new CommonSelectItem<string> { Text = text, Value = accountCode });
             }
            #endregion
            return accountCodes;
        }

        /// <summary>
        /// Returns an empty list, not null, when the period has no AccountCodeRepository table. The
        /// period filter is always applied, and a non-null extra filter is ANDed onto it.
        /// </summary>
        private List<BsonDocument> FindRecords(int periodId, int referencePeriodId, FilterDefinition<BsonDocument> filters)
        {
            var repositoryResult = new List<BsonDocument>();
            var scheme = FindTable(periodId, referencePeriodId, DynamicTableRole.AccountCodeRepository);
            if (scheme == null) return repositoryResult;
            FilterDefinition<BsonDocument> filter = BuildPeriodIdFilter(periodId);
            if (filters != null) filter &= filters;
            return GetDynamicCollection(scheme.Code, periodId, referencePeriodId).Find(filter).ToList();
        }

        /// <summary>
        /// Returns null when every code is found. It returns an error when the repository table is
        /// missing, or when a code is absent, naming the first such code. The key searched is the
        /// Order of the scheme's first field, so the scheme must have at least one field.
        /// </summary>
        public ErrorMessage IsCodeExistedInRepository(List<string> codes, int periodId, int referencePeriodId)
        {
            var scheme = FindTable(periodId, referencePeriodId, DynamicTableRole.AccountCodeRepository);
            if (scheme == null)
            {
                return new ErrorMessage {Code = ErrorCodes.AccountCodeRepositoryNotFound};
            }
            var dynamicAccountCode = scheme.Fields.First().Order;
            FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.In(dynamicAccountCode.ToString(), codes) &
                                                    Builders<BsonDocument>.Filter.Eq("periodid", new BsonInt32(periodId));
            var repositoryResult = GetDynamicCollection(scheme.Code, periodId, referencePeriodId).Find(filter).ToList();
            // Success is judged by count. With codes ["101","102"] and only "101" stored, 1
            // differs from 2, and "102" is reported.
            if (repositoryResult.Count == codes.Count) return null;
            var existedCodes = repositoryResult.Select(x =>
                x.GetValue(dynamicAccountCode.ToString()).ToString()).ToList();
            var faultyCode = codes.FirstOrDefault(x => !existedCodes.Contains(x));
            return new ErrorMessage { Code = ErrorCodes.AccountCodeNotFoundInRepository, KeyValues = { new KeyValuePair { Key = "Code" , Value = faultyCode}} };
        }
        
        /// <summary>
        /// Returns null for null or empty input, but an empty list when nothing matches. Only
        /// Active records without the Temp key are considered. Destinations keep their input order,
        /// unmatched ones are dropped, and the whole matching record becomes AccountCode.
        /// </summary>
        private List<ConditionalDestinationAccountCode> BuildConditionalAccountCodes(List<DestinationAccountCode> destinationAccountCodes, int periodId,int referencePeriodId)
        {
            if (destinationAccountCodes == null || !destinationAccountCodes.Any()) return null;
            var repositoryAccountCode = new List<ConditionalDestinationAccountCode>();
            var filter = Builders<BsonDocument>.Filter.In(1.ToString(), destinationAccountCodes.Select(x=>x.AccountCode).ToList())
                         & Builders<BsonDocument>.Filter.Eq(DynamicTitles.StateType,StateType.Active) 
                         & Builders<BsonDocument>.Filter.Exists(DynamicTitles.Temp, false);
            var result = FindRecords(periodId, referencePeriodId, filter);
            foreach (var destination in destinationAccountCodes)
            {
                var finded = result.FirstOrDefault(x =>
                    destination.AccountCode == (string) x.GetValue(1.ToString()));
                if (finded != null)
                {
                    repositoryAccountCode.Add(new ConditionalDestinationAccountCode
                    {
                        Value = destination.Value,
                        Default = destination.Default,
                        AccountCode = finded
                    });
                }
            }

            return repositoryAccountCode;
        }

        /// <summary>
        /// Only FinancialConditions adds field ids to the result, and it needs formType to have a
        /// value, since .Value on a null nullable throws. Other handled types return an empty list,
        /// and unlisted types do nothing.
        /// </summary>
        private List<int> ProcessDocumentType(DynamicDocumentViewModel document, int periodId, int referencePeriodId,
                                                   CompanyType? formType, string userId)
        {
            var updatedFieldId = new List<int>();
            switch (document.DynamicDocumentType)
            {
                case DynamicDocumentType.Computational:
                    UpdateComputedFields(document, periodId,referencePeriodId);
                    break;
                case DynamicDocumentType.Accurate:
                case DynamicDocumentType.Transferor:
                    RemoveDocumentData(document, referencePeriodId);
                    break;
                case DynamicDocumentType.Temporary:
                    ProcessAggregationDocument(document, referencePeriodId);
                    break;
                case DynamicDocumentType.FinancialConditions:
                    updatedFieldId.AddRange(RefreshDestinationNodes(document, formType.Value));
                    break;
                case DynamicDocumentType.SubFormulaLevel2:
                    DeleteCostDocuments(document, referencePeriodId);
                    break;
            }

            return updatedFieldId;
        }

        /// <summary>
        /// The formula field orders are only a fallback list. ClearUpdatedFields prefers the list
        /// stored on the record itself.
        /// </summary>
        private void UpdateComputedFields(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            var computationalProperites = document.ComputationalProperties();
            var table = FindScheme(computationalProperites.SourceTableId, periodId, referencePeriodId);
            ClearUpdatedFields(table.Code, document.Id, document.PeriodId, referencePeriodId,
                computationalProperites.SourceFieldFormulas.Select(x => x.FieldOrder).ToList());
        }

        /// <summary>
        /// Finds a record of the period that carries this document id. It then unsets, on every
        /// record matching the same filter, the document id, the UpdatedFields marker and each
        /// listed field key.
        /// </summary>
        private void ClearUpdatedFields(int tableCode, string updatedDocumentId,int periodId,int referencePeriodId, List<int> updatedFieldIds)
        {
            var documentCalculation = GetDynamicCollection(tableCode, periodId, referencePeriodId);
            FilterDefinition<BsonDocument> filter = BuildPeriodIdFilter(periodId) &
                                                    Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId,
                                                        updatedDocumentId);
            var document = documentCalculation.Find(filter).FirstOrDefault();
            // No record tied to the document means nothing was written, so nothing is unset.
            if (document == null) return;
            BsonValue updatedFields;
            // A non-empty stored UpdatedFields JSON list overrides the passed ids. For "[3,5]",
            // keys "3" and "5" are unset.
            updatedFieldIds = document.TryGetValue(DynamicTitles.UpdatedFields, out updatedFields) &&
                              !string.IsNullOrEmpty(updatedFields.ToString())
                ? JsonConvert.DeserializeObject<List<int>>(updatedFields.ToString())
                : updatedFieldIds;
            var updateDefinition = Builders<BsonDocument>.Update.Unset(DynamicTitles.DocumentId).Unset(DynamicTitles.UpdatedFields);
            foreach (var field in updatedFieldIds) updateDefinition = updateDefinition.Unset($"{field}");
            documentCalculation.UpdateMany(filter, updateDefinition);
        }

        /// <summary>
        /// Deletes the document's repository record, then its apportionment records in the
        /// destination table, then blanks the matching key in the source table.
        /// </summary>
        private void RemoveDocumentData(DynamicDocumentViewModel document, int referencePeriodId)
        {
            DeleteDocumentRecord(document.PeriodId, referencePeriodId, document.Id);
            DeleteApportionmentRecords(document, referencePeriodId);
            ResetDestinationFields(document, referencePeriodId);
        }

        /// <summary>
        /// Silently does nothing when the period has no ConditionalDocumentRepository table.
        /// </summary>
        private void DeleteDocumentRecord(int periodId, int referencePird, string documentId)
        {
            var repositoryTable = FindTable(periodId,referencePird, DynamicTableRole.ConditionalDocumentRepository);
            if (repositoryTable == null) return;
            FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.Eq("periodid", new BsonInt32(periodId)) &
                                                    Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId, documentId);
            GetDynamicCollection(repositoryTable.Code, periodId, referencePird).DeleteMany(filter);
        }

        /// <summary>
        /// Deletes every record in the apportionment destination table that is tied to this
        /// document id for the document's period.
        /// </summary>
        private void DeleteApportionmentRecords(DynamicDocumentViewModel document, int referencePeriodId)
        {
            var apportionment = document.ApportionmentProperties();
            var table = FindScheme(apportionment.DestinationTableId, document.PeriodId, referencePeriodId);
            int periodIdCopy = document.PeriodId; 
            FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.Eq("periodid", new BsonInt32(periodIdCopy)) &
                                                    Builders<BsonDocument>.Filter.Eq(DynamicTitles.DocumentId, new BsonString(document.Id));
            GetDynamicCollection(table.Code, document.PeriodId, referencePeriodId).DeleteMany(filter);
        }
        
        /// <summary>
        /// Uses key "22" for tables whose role is not SingleSchema and "12" for SingleSchema
        /// tables. Records in the source table whose key equals the document code get that same key
        /// set to an empty string, so they no longer match the code afterwards.
        /// </summary>
        private void ResetDestinationFields(DynamicDocumentViewModel document, int referencePeriodId)
        {
            var apportionment = document.ApportionmentProperties();
            var table = FindScheme(apportionment.SourceTableId, document.PeriodId, referencePeriodId);
            int periodIdCopy = document.PeriodId; 
            FilterDefinition<BsonDocument> filter = Builders<BsonDocument>.Filter.Eq("periodid", periodIdCopy) &
                                                    (table.TableRole != DynamicTableRole.SingleSchema ? Builders<BsonDocument>.Filter.Eq(22.ToString(), document.Code) : 
                                                                                                        Builders<BsonDocument>.Filter.Eq(12.ToString(), document.Code));
            var securedUpdate = table.TableRole != DynamicTableRole.SingleSchema ? 
                                            Builders<BsonDocument>.Update.Set(22.ToString(), string.Empty) : 
                                            Builders<BsonDocument>.Update.Set(12.ToString(), string.Empty);
            GetDynamicCollection(table.Code, document.PeriodId, referencePeriodId)
                .UpdateMany(filter, securedUpdate);
        }
    }
}
