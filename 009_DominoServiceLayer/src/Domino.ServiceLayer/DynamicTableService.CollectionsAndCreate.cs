/*
 * Builds MongoDB aggregation expression documents for computed values and conditions, resolves the
 * table-definition, document and per-table data collections, and prepares, validates and inserts
 * new table definitions. CompleteModelBeforeCreate numbers the fields and fills in code, priority
 * and role. ValidateBeforeCreate reads the code and role set there. CreateTable stores the
 * definition and adds ascending sparse indexes on the table's data collection for indexed fields
 * that have no index yet. A data collection is named from a table code and period, and each
 * indexed field's key is its Order prefixed with an underscore. CompleteBeforeUpdate renumbers
 * field orders on an edited model.
 */
using Domino.DomainClasses.DocumentBaseModels;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using System;
using Domino.CommonResource;
using Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region ComputedExpression
        /// <summary>
        /// Produces a single-key document whose operator is MongoQueryManagement.Multiply and whose
        /// operands are a and b, in that order.
        /// </summary>
        private BsonDocument MultiplyExpression(BsonValue a, BsonValue b)
        {
            BsonDocument exp = new BsonDocument();
            exp.Add(MongoQueryManagement.Multiply, new BsonArray { a, b });
            return exp;
        }
        /// <summary>
        /// Guards the division with $cond: $ifNull turns a null or missing divisor into 0, and
        /// $cond treats 0 or null as false, so the expression yields 0 instead of dividing. For
        /// example, b missing gives 0, b = 4 gives a / 4.
        /// </summary>
        private BsonDocument DivideExpression(BsonValue a, BsonValue b)
        {
            BsonDocument exp = new BsonDocument();
            exp.Add("$cond", new BsonArray
            {
                new BsonDocument { { "$ifNull", new BsonArray { b, 0 } } },
                new BsonDocument { { $"${AggregationMultipleCalculations.Divide}", new BsonArray { a, b } } },
                0
            });
            return exp;
        }
        /// <summary>
        /// Maps an operator character to its expression builder; any character other than + - * /
        /// returns null, so callers must handle a null result.
        /// </summary>
        private BsonDocument BuildOperatorExpression(char method, BsonValue a, BsonValue b)
        {
            switch (method)
            {
                case '+':
                    return BuildSumExpression(a, b);
                case '-':
                    return BuildDifferenceExpression(a, b);
                case '*':
                    return MultiplyExpression(a, b);
                case '/':
                    return DivideExpression(a, b);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Wraps the field reference in $ifNull so a missing or null field reads as 0.
        /// </summary>
        private BsonDocument FieldValueExpression(string field)
        {
            BsonDocument exp = new BsonDocument();
            exp.Add("$and", new BsonDocument { { "$ifNull", new BsonArray { "$" + field, 0 } } });

            return exp;
        }
        private BsonDocument FieldNegationExpression(string field)
        {
            BsonDocument exp = new BsonDocument();
            exp.Add("$and", new BsonDocument { { "$ifNull", new BsonArray { "$" + field, 0 } } });

            return exp;
        }
        /// <summary>
        /// Combines the given condition documents into one $and array; AnyExpression is the same
        /// with $or.
        /// </summary>
        private BsonDocument AllExpression(List<BsonDocument> exp)
        {
            BsonArray array = new BsonArray(exp);
            return new BsonDocument
            {
                { "$and", array }
            };
        }
        private BsonDocument AnyExpression(List<BsonDocument> exp)
        {
            BsonArray array = new BsonArray(exp);
            return new BsonDocument
            {
                { "$or", array }
            };
        }
        #endregion

        #region InitialDynamicCollections
        /// <summary>
        /// ObjectId.Parse throws on a string that is not a valid ObjectId; a valid id with no match
        /// in the given period returns null.
        /// </summary>
        public Domino.DomainClasses.DocumentBaseModels.Table GetTable(int referencePeriodId, int periodId, string id)
        {
            var documentCollection = GetTableCollection(referencePeriodId);
            return (from t in documentCollection.AsQueryable()
                    where t.Id == ObjectId.Parse(id) && t.PeriodId == periodId
                    select t).FirstOrDefault();
        }
        /// <summary>
        /// The collection name comes from BuildCollectionName, and organId is passed to the context
        /// as its second argument.
        /// </summary>
        private IMongoCollection<MongoDB.Bson.BsonDocument> GetDynamicCollection(int informationSystemId, int periodId, int organId)
        {
            return noSqlContext.Set<BsonDocument>(BuildCollectionName(informationSystemId, periodId), organId);
        }
        private IMongoCollection<Domino.DomainClasses.DocumentBaseModels.Table> GetTableCollection(int informationSystemId)
        {
            return noSqlContext.Set<Table>("Table", informationSystemId);
        }
        private IMongoCollection<Domino.DomainClasses.DocumentBaseModels.DynamicDocument> GetDynamicDocumentCollection(int informationSystemId)
        {
            return noSqlContext.Set<DynamicDocument>("Document", informationSystemId);
        }
        /// <summary>
        /// For example, code 12 and period 3 give "Tab_12_3".
        /// </summary>
        private string BuildCollectionName(int informationSystemId, int periodId)
        {
            return $"Tab_{informationSystemId}_{periodId}";
        }
        #endregion

        #region GetDynamicTables

        /// <summary>
        /// Returns a deferred query; it runs against the database only when enumerated.
        /// </summary>
        private IQueryable<Table> FindNonPatternTables(int referencePeriodId, int periodId)
        {
            return GetTableCollection(referencePeriodId).AsQueryable()
                   .Where(d => d.PeriodId == periodId && !d.IsPattern);
        }

        #endregion

        #region CRUD Method
        /// <summary>
        /// Orders fields 1..n in list order, so Order here reflects the incoming list position and
        /// later becomes the index key suffix.
        /// </summary>
        public void CompleteModelBeforeCreate(TableAddModel model)
        {
            var index = 1;

            foreach (var field in model.Fields)
            {
                field.SetDefaultFormat();
                field.Order = index;
                index++;
            }

            model.Code = GenerateUniqueTableCode(model.ReferencePeriodId, model.PeriodId);
            // A priority of 0 means unset and is replaced by one more than the period's last
            // priority, e.g. last 7 gives 8; any nonzero value is kept.
            model.Priority = model.Priority == 0 ? GetLastPriority(model.PeriodId, model.ReferencePeriodId) + 1 : model.Priority;
            model.TableRole = FindMatchingTable(model.Fields, model.PeriodId, model.ReferencePeriodId);

            // Only primary fields have their data format values rewritten with
            // Convert2PersianNumber.
            foreach (var fieldModel in model.Fields.Where(c => c.Primary))
            {
                fieldModel.DataFormats.ForEach(c => c.Value = c.Value.Convert2PersianNumber());
            }
        }
        /// <summary>
        /// Stops at the first failing stage and returns its errors: general validation, then name
        /// uniqueness, then the single-table role rule, then the index limit. An empty list means
        /// the model passed.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeCreate(TableAddModel model)
        {
            var validateResult = validationService.Validate(model);
            if (validateResult != null && validateResult.Any())
            {
                return validateResult;
            }

            List<ErrorMessage> errors = new List<ErrorMessage>();

            if (!IsTableNameUnique(model.PeriodId, model.ReferencePeriodId, string.Empty, model.Name))
            {
                errors.Add(new ErrorMessage() { Code = ErrorCodes.RepeatedSchemeName });
                return errors;
            }

            // Per period, at most one non-pattern table may hold the repository or apportionment
            // document role; other roles skip this check.
            switch (model.TableRole)
            {
                case DynamicTableRole.RepositoryDocumentTable:
                    if (GetTableCollection(model.ReferencePeriodId).AsQueryable()
                        .Any(element => element.PeriodId == model.PeriodId && !element.IsPattern && (int)element.TableRole == (int)DynamicTableRole.RepositoryDocumentTable))
                    {
                        errors.Add(new ErrorMessage() { Code = ErrorCodes.AnotherCodeRepositoryAlreadyExist });
                        return errors;
                    }
                    break;
                case DynamicTableRole.ApportionmentDocumentTable:
                    if (GetTableCollection(model.ReferencePeriodId).AsQueryable()
                        .Any(element => element.PeriodId == model.PeriodId && !element.IsPattern && (int)element.TableRole == (int)DynamicTableRole.ApportionmentDocumentTable))
                    {
                        errors.Add(new ErrorMessage() { Code = ErrorCodes.AnotherApportionmentDocumentTableAlreadyExist });
                        return errors;
                    }
                    break;
            }

            // The count of fields flagged Index is checked against the limit for this table code,
            // which is why Code must already be set on the model.
            var indexedFieldsCount = model.Fields.Count(f => f.Index);

            var repeatedCodeError = ValidateIndexLimit(model.Code, model.PeriodId, model.ReferencePeriodId, indexedFieldsCount);

            if (repeatedCodeError == null)
            {
                return errors;
            }
            errors.Add(repeatedCodeError);
            return errors;
        }
        /// <summary>
        /// The definition is inserted before indexes are built, so a failure while creating indexes
        /// leaves the table stored without them.
        /// </summary>
        public TableViewModel CreateTable(TableAddModel model)
        {
            var table = _mapper.Map<Table>(model);

            table.TimeCreated = DateTime.Now;
            GetTableCollection(model.ReferencePeriodId).InsertOne(table);

            // Index keys use field Order values, not names, so the order assigned before create
            // decides the index key names.
            var fieldsThatHaveIndex = table.Fields.Where(x => x.Index).Select(f => f.Order).ToList();
            if (fieldsThatHaveIndex.Any())
            {
                CreateMissingIndexes(table.Code, model.PeriodId, model.ReferencePeriodId, fieldsThatHaveIndex);
            }

            var response = _mapper.Map<TableViewModel>(table);
            response.Added = true;
            return response;
        }
        /// <summary>
        /// Only the orders that GetNewIndexFields reports as missing are built; with none missing,
        /// no index call is made.
        /// </summary>
        private void CreateMissingIndexes(int code, int periodId, int organId, List<int> shouldCreatedIndex)
        {
            var newIndexes = GetNewIndexFields(code, periodId, organId, shouldCreatedIndex);
            if (!newIndexes.Any())
            {
                return;
            }

            var indexModels = AllExpression(newIndexes);
            GetDynamicCollection(code, periodId, organId).Indexes.CreateMany(indexModels);

        }
        /// <summary>
        /// Except also drops duplicates, e.g. requested [2, 5, 5] with existing [5] returns [2].
        /// </summary>
        private List<int> GetNewIndexFields(int code, int periodId, int organId, List<int> fieldsThatHaveIndex)
        {
            var tableIndexes = GetExistingIndexFields(code, periodId, organId);
            return fieldsThatHaveIndex.Except(tableIndexes).ToList();
        }
        /// <summary>
        /// Reads each index's "name" element and keeps only names that parse as integers, so any
        /// index whose name is not a whole number is ignored.
        /// </summary>
        private List<int> GetExistingIndexFields(int code, int periodId, int organId)
        {
            var indexes = GetDynamicCollection(code, periodId, organId).Indexes.List().ToList();
            List<int> fields = indexes.SelectMany(idx => idx.Elements.Where(elm => elm.Name == "name"))
                .Select(elm => elm.Value.ToString())
                .Where(v => int.TryParse(v, out _))
                .ToList()
                .Select(int.Parse).ToList();

            return fields;
        }
        /// <summary>
        /// Builds one ascending index per order on key "_{order}", e.g. order 3 gives key "_3".
        /// Sparse skips documents without that key, and Background asks the server not to block
        /// while building.
        /// </summary>
        private List<CreateIndexModel<BsonDocument>> AllExpression(List<int> fieldsThatHaveIndex)
        {
            var indexModels = new List<CreateIndexModel<BsonDocument>>();
            var builder = Builders<BsonDocument>.IndexKeys;

            foreach (var item in fieldsThatHaveIndex)
            {
                var indexOptions = builder.Ascending($"_{item}");
                indexModels.Add(new CreateIndexModel<BsonDocument>(indexOptions, new CreateIndexOptions() { Background = true, Sparse = true }));
            }
            return indexModels;
        }
        /// <summary>
        /// fixedFieldsChanged is computed before any renumbering, so it compares the model as
        /// received with oldTable.
        /// </summary>
        public void CompleteBeforeUpdate(TableViewModel model, Table oldTable)
        {
            var computedFieldsAdded = model.Fields.Any(f => f.Order == 0);
            var fixedFieldsChanged = CheckIfFixedFieldsChanged(oldTable, model);
            if (computedFieldsAdded)
            {
                // New fields arrive with Order 0 and are placed after the current maximum, e.g.
                // orders [1, 2, 0, 0] become [1, 2, 3, 4]. If every order is 0, the maximum is 0
                // and numbering starts at 1.
                var order = model.Fields.Max(f => f.Order);
                foreach (var field in model.Fields.Where(f => f.Order == 0))
                {
                    field.Order = ++order;
                    field.SetDefaultFormat();
                }
            }

            // When fixed fields change, every field is renumbered 1..n in list order, overriding
            // the orders assigned just above.
            if (fixedFieldsChanged)
            {
                var order = 1;
                foreach (var field in model.Fields)
                {
                    field.Order = order;
                    order++;
                }
            }
        }
        #endregion
    }
}
