/*
 * Holds the small helper types nested in DynamicTableService. DelegateCache gathers one-argument
 * projections and predicates over field, table, account-code, condition and BSON row models, each
 * usable as a LINQ selector or filter. The other classes pair a few public fields with one or two
 * methods that read them, so the caller must set those fields before calling. Three of them do
 * real work against the service: AggregationPipelineContext runs an aggregation on a dynamic
 * collection, BulkUpdateRunner writes computed field values back row by row, and
 * ApportionProcessor runs an apportion transfer in stages, stopping between stages on errors or a
 * status change.
 */
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Patterns;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Every DelegateCache member shown here depends only on its argument and reads no
            /// instance state, so one instance can supply many selectors and predicates at once.
            /// </summary>
            internal int GetFieldOrder(FieldViewModel field)
            {
                return field.Order;
            }

            internal string GetFieldName(FieldViewModel field)
            {
                return field.FieldName;
            }

            /// <summary>
            /// The integer Code becomes the item Value here, while ToStringSelectItem below uses
            /// the table's Id as text; the two give different keys for the same table.
            /// </summary>
            internal SelectItem ToIntSelectItem(Table table)
            {
                return new SelectItem() { Text = table.Name, Value = table.Code };
            }

            internal CommonSelectItem<string> ToStringSelectItem(Table table)
            {
                return new CommonSelectItem<string>() { Text = table.Name, Value = table.Id.ToString() };
            }

            internal string GetAccountCode(DestinationAccountCode accountCode)
            {
                return accountCode.AccountCode;
            }

            internal int GetFormulaFieldOrder(ComputeFieldFormula formula)
            {
                return formula.FieldOrder;
            }

            internal int GetDestinationField(DestinationValueProperty destinationValue)
            {
                return destinationValue.DestinationField;
            }

            /// <summary>
            /// Maps the pair's Key to the item's Value and the pair's Value to its Text, so a
            /// dictionary of code to label becomes a list of select items.
            /// </summary>
            internal SelectItem GetPairKey(KeyValuePair<int, string> pair)
            {
                return new SelectItem() { Value = pair.Key, Text = pair.Value };
            }

            internal int GetSelectItemValue(SelectItem item)
            {
                return item.Value;
            }

            /// <summary>
            /// The element name is a lookup format string filled with the field order, and its
            /// value is the constant 1. In a MongoDB projection document, 1 is the shape of an
            /// inclusion entry.
            /// </summary>
            internal BsonElement BuildFlagElement(int order)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737411326), order), 1);
            }

            /// <summary>
            /// The name and the value both come from formatting with the same order, so for order 4
            /// the element's name and value each carry 4. This gives a matching pair for one field
            /// order.
            /// </summary>
            internal BsonElement BuildTextElement(int order)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737411326), order), string.Format(StringLookup.GetString(-737418317), order));
            }

            /// <summary>
            /// Wraps the formatted value in a one-key sub-document under a formatted name.
            /// BuildNestedDocumentElement differs only in the format used for the outer name.
            /// </summary>
            internal BsonElement BuildDocumentElement(int order)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737419194), order), new BsonDocument() { { StringLookup.GetString(-737419192), string.Format(StringLookup.GetString(-737418317), order) } });
            }

            internal BsonElement BuildNestedDocumentElement(int order)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737419169), order), new BsonDocument() { { StringLookup.GetString(-737419192), string.Format(StringLookup.GetString(-737418317), order) } });
            }

            /// <summary>
            /// Keys the new state on the document's Id and always starts it as Pending.
            /// ToPendingCalculationState below builds the same result.
            /// </summary>
            internal DynamicDocumentCalculationState ToCalculationState(DynamicDocumentViewModel document)
            {
                return new DynamicDocumentCalculationState() { Id = document.Id, DocumentCalculationState = DocumentCalculationState.Pending };
            }

            internal DynamicDocumentCalculationState ToPendingCalculationState(DynamicDocumentViewModel document)
            {
                return new DynamicDocumentCalculationState() { Id = document.Id, DocumentCalculationState = DocumentCalculationState.Pending };
            }

            internal bool IsDefaultAccount(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsDefaultAccountFlag(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            /// <summary>
            /// This is the complement of IsDefaultAccount, so filtering one list with each of the
            /// two splits it into default and non-default codes.
            /// </summary>
            internal bool IsNonDefaultAccount(DestinationAccountCode accountCode)
            {
                return !accountCode.Default;
            }

            internal bool IsDefaultAccountEntry(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            /// <summary>
            /// A null or empty input is replaced by a fixed lookup string before parsing, so only
            /// non-empty text that is not a number throws FormatException. No format provider is
            /// passed, so separators follow the current culture.
            /// </summary>
            internal decimal ParseDecimalOrZero(string value)
            {
                return decimal.Parse(string.IsNullOrEmpty(value) ? StringLookup.GetString(-737412769) : value);
            }

            internal bool IsDefaultConditionalAccount(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsDefaultConditionalAccountFlag(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsDefaultConditionalAccountEntry(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal string GetSelectItemText(CommonSelectItem<string> item)
            {
                return item.Text;
            }

            internal string GetSelectItemStoredValue(CommonSelectItem<string> item)
            {
                return item.Value;
            }

            internal bool IsConditionalDefaultRow(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsConditionalDefaultCell(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsConditionalDefaultColumn(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            /// <summary>
            /// The key is the text of the integer 7. TryGetElement reports absence as false instead
            /// of throwing, so this can serve as a filter ahead of GetElementSevenText.
            /// </summary>
            internal bool HasElementSeven(BsonDocument row)
            {
                BsonElement element;
                return row.TryGetElement(7.ToString(), out element);
            }

            /// <summary>
            /// GetValue throws when the key is absent, so this is only safe on rows that have
            /// already passed HasElementSeven.
            /// </summary>
            internal string GetElementSevenText(BsonDocument row)
            {
                return row.GetValue(7.ToString()).ToString();
            }

            internal bool HasElementNine(BsonDocument row)
            {
                BsonElement element;
                return row.TryGetElement(9.ToString(), out element);
            }

            internal string GetElementNineText(BsonDocument row)
            {
                return row.GetValue(9.ToString()).ToString();
            }

            /// <summary>
            /// Same as ParseDecimalOrZero: the default NumberStyles.Number style accepts thousands
            /// separators but rejects exponents.
            /// </summary>
            internal decimal ParseDecimalValue(string value)
            {
                return decimal.Parse(string.IsNullOrEmpty(value) ? StringLookup.GetString(-737412769) : value);
            }

            /// <summary>
            /// NumberStyles.Float accepts exponents but not thousands separators, so "1.5E2" parses
            /// to 150 here but throws in ParseDecimalValue. The result is then rounded down through
            /// NumberExtensions.RoundFloor.
            /// </summary>
            internal decimal ParseFloorDecimal(string value)
            {
                return NumberExtensions.RoundFloor(decimal.Parse(string.IsNullOrEmpty(value) ? StringLookup.GetString(-737412769) : value, NumberStyles.Float));
            }

            /// <summary>
            /// Same parse as ParseFloorDecimal, but the parsed value goes through RoundCeiling
            /// instead.
            /// </summary>
            internal decimal ParseCeilingDecimal(string value)
            {
                return NumberExtensions.RoundCeiling(decimal.Parse(string.IsNullOrEmpty(value) ? StringLookup.GetString(-737412769) : value, NumberStyles.Float));
            }

            /// <summary>
            /// The row must hold the row-id field, and it must be an ObjectId. A missing key makes
            /// GetValue throw, and any other BSON type makes AsObjectId throw InvalidCastException.
            /// </summary>
            internal ObjectId GetRowObjectId(BsonDocument row)
            {
                return row.GetValue(DynamicTitles.RowId).AsObjectId;
            }

            internal bool IsDefaultAccountRowFlag(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsDefaultAccountCellFlag(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            internal bool IsNonDefaultAccountRow(DestinationAccountCode accountCode)
            {
                return !accountCode.Default;
            }

            internal bool IsDefaultAccountColumn(DestinationAccountCode accountCode)
            {
                return accountCode.Default;
            }

            /// <summary>
            /// Despite the number in its name, this tests for the Field right-side phrase type.
            /// IsRightSideTypeEighteen tests for Column.
            /// </summary>
            internal bool IsRightSideTypeEight(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideTypeEighteen(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Column;
            }

            internal bool IsCalculationTypeFour(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Column;
            }

            internal bool IsCalculationTypeFive(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Sum;
            }

            internal bool IsCalculationTypeFiveCheck(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Sum;
            }

            /// <summary>
            /// The indexer throws when the looked-up key is missing from the row, so it gives no
            /// default for absent values.
            /// </summary>
            internal BsonValue GetBsonValueByKey(BsonDocument row)
            {
                return row[StringLookup.GetString(-737419167)];
            }

            /// <summary>
            /// True for both the Number and the Text calculation types, the two whose Value is used
            /// as it stands instead of being read from a field or a column.
            /// </summary>
            internal bool IsCalculationTypeOneOrSeven(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Number || destinationValue.CalculationValueType == CalculationValueType.Text;
            }

            internal bool IsCalculationTypeFourCheck(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Column;
            }

            /// <summary>
            /// Convert.ToInt32 on an object returns 0 for null, parses strings, and rounds floating
            /// values to the nearest even integer. For example, 2.5 becomes 2 and 3.5 becomes 4.
            /// </summary>
            internal int GetIntegerValue(DestinationValueProperty destinationValue)
            {
                return Convert.ToInt32(destinationValue.Value);
            }

            internal bool IsRightSideTypeEighteenCheck(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Column;
            }

            /// <summary>
            /// int.Parse throws when RightSidePhrase is null or not an integer, so callers should
            /// first check the phrase type, for example with IsRightSideTypeEighteenCheck.
            /// </summary>
            internal int ParseRightSidePhraseInt(ConditionSet condition)
            {
                return int.Parse(condition.RightSidePhrase);
            }

            internal AggregationResult ToAggregationResult(BsonDocument row)
            {
                return new AggregationResult() { SourceRow = row };
            }

            internal string GetLeftSidePhrase(ConditionSet condition)
            {
                return condition.LeftSidePhrase;
            }

            internal bool IsRightSideTypeEightCheck(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            /// <summary>
            /// Matches the five aggregate-style types: Average, Sum, Formula, Minimum and Maximum.
            /// Field, Column, Number and Text all give false.
            /// </summary>
            internal bool IsCalculationTypeInSet(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Average || destinationValue.CalculationValueType == CalculationValueType.Sum || destinationValue.CalculationValueType == CalculationValueType.Formula || destinationValue.CalculationValueType == CalculationValueType.Minimum || destinationValue.CalculationValueType == CalculationValueType.Maximum;
            }

            /// <summary>
            /// The value is turned into text first, then parsed with thousands separators and
            /// exponents allowed, so "1,250" gives 1250 and "1.2E3" gives 1200. The three
            /// Alt/Third/Fourth variants below parse the same way.
            /// </summary>
            internal decimal ParseBsonDecimal(BsonValue value)
            {
                return decimal.Parse(value.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextCopy(CommonSelectItem<string> item)
            {
                return item.Text;
            }

            internal string GetSelectItemValueCopy(CommonSelectItem<string> item)
            {
                return item.Value;
            }

            internal decimal ParseBsonDecimalAlt(BsonValue value)
            {
                return decimal.Parse(value.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextSecond(CommonSelectItem<string> item)
            {
                return item.Text;
            }

            internal string GetSelectItemValueSecond(CommonSelectItem<string> item)
            {
                return item.Value;
            }

            internal decimal ParseBsonDecimalThird(BsonValue value)
            {
                return decimal.Parse(value.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextThird(CommonSelectItem<string> item)
            {
                return item.Text;
            }

            internal string GetSelectItemValueThird(CommonSelectItem<string> item)
            {
                return item.Value;
            }

            internal decimal ParseBsonDecimalFourth(BsonValue value)
            {
                return decimal.Parse(value.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextFourth(CommonSelectItem<string> item)
            {
                return item.Text;
            }

            internal string GetSelectItemValueFourth(CommonSelectItem<string> item)
            {
                return item.Value;
            }

            internal int GetDestinationFieldCopy(DestinationValueProperty destinationValue)
            {
                return destinationValue.DestinationField;
            }

            internal bool IsCalculationTypeFourAlt(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Column;
            }

            internal int GetIntegerValueCopy(DestinationValueProperty destinationValue)
            {
                return Convert.ToInt32(destinationValue.Value);
            }

            internal int GetDestinationFieldAlt(DestinationValueProperty destinationValue)
            {
                return destinationValue.DestinationField;
            }

            internal bool IsRightSideTypeEightAlt(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideTypeEightSecond(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEight(ConditionSet condition)
            {
                return condition.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightAlt(ConditionSet condition)
            {
                return condition.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightSecond(ConditionSet condition)
            {
                return condition.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightThird(ConditionSet condition)
            {
                return condition.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideEightFlag(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideEightMarker(ConditionSet condition)
            {
                return condition.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsCalculationTypeFive2(DestinationValueProperty destinationValue)
            {
                return destinationValue.CalculationValueType == CalculationValueType.Sum;
            }

            internal int GetDestinationFieldThird(DestinationValueProperty destinationValue)
            {
                return destinationValue.DestinationField;
            }

            /// <summary>
            /// Negates IsTableColumn with the same pattern, so the two predicates split a sequence
            /// of strings between them.
            /// </summary>
            internal bool IsNotTableColumn(string value)
            {
                return !Regex.IsMatch(value, FormulaGeneratorPatterns.TableColumn);
            }

            internal bool IsTableColumn(string value)
            {
                return Regex.IsMatch(value, FormulaGeneratorPatterns.TableColumn);
            }

            /// <summary>
            /// Tests for the Formula compute type. Sum is tested by IsComputeTypeOne.
            /// </summary>
            internal bool IsComputeTypeZero(ComputeFieldFormula formula)
            {
                return formula.ComputeType == ComputeType.Formula;
            }

            internal int GetFormulaFieldOrderAlt(ComputeFieldFormula formula)
            {
                return formula.FieldOrder;
            }

            internal bool IsComputeTypeZeroCheck(ComputeFieldFormula formula)
            {
                return formula.ComputeType == ComputeType.Formula;
            }

            /// <summary>
            /// Uses the text of Value when it is non-null, and falls back to the Formula string
            /// otherwise, before passing it to FormulaExtractor.
            /// </summary>
            internal IEnumerable<KeyValuePair<string, string>> ExtractFormulaCodes(ComputeFieldFormula formula)
            {
                return FormulaExtractor.ExtractCodes(formula.Value?.ToString() ?? formula.Formula);
            }

            /// <summary>
            /// An overload of GetPairKey: the parameter type, string-to-int here against
            /// int-to-string above, decides which one a call binds to.
            /// </summary>
            internal string GetPairKey(KeyValuePair<string, int> pair)
            {
                return pair.Key;
            }

            internal int GetPairValue(KeyValuePair<string, int> pair)
            {
                return pair.Value;
            }

            internal bool IsComputeTypeOne(ComputeFieldFormula formula)
            {
                return formula.ComputeType == ComputeType.Sum;
            }

            internal int GetFormulaFieldOrderThird(ComputeFieldFormula formula)
            {
                return formula.FieldOrder;
            }

            /// <summary>
            /// Builds the same mapping as GetPairKey(KeyValuePair&lt;int, string&gt;): Key to
            /// Value, Value to Text.
            /// </summary>
            internal SelectItem HasLookupKeySecond(KeyValuePair<int, string> pair)
            {
                return new SelectItem() { Value = pair.Key, Text = pair.Value };
            }

            internal int GetSelectItemValueAlt(SelectItem item)
            {
                return item.Value;
            }

            /// <summary>
            /// The element name must be an integer string, such as a node id; any other name makes
            /// int.Parse throw.
            /// </summary>
            internal int ParseElementName(BsonElement element)
            {
                return int.Parse(element.Name);
            }

            internal string FormatElementDecimal(BsonElement element)
            {
                // The custom format is 28 '#' placeholders, a lookup string, then 29 more. Each
                // '#' writes a digit only when it is significant, so no padding zeros are added.
                // ToDecimal converts the numeric BSON value before formatting.
                return element.Value.ToDecimal().ToString(new string('#', 28) + StringLookup.GetString(-737419145) + new string('#', 29));
            }
        }

        /// <summary>
        /// Keeps destination fields whose order is not in ExcludedFieldOrders. The list must be set
        /// before use, because a null list throws, and each test is a linear Contains scan.
        /// </summary>
        private sealed class ExcludedFieldFilter
        {
            public List<int> ExcludedFieldOrders;

            internal bool IsNotExcludedField(DestinationFieldProperties fieldProperties)
            {
                return !ExcludedFieldOrders.Contains(fieldProperties.DestinationField);
            }
        }

        /// <summary>
        /// Carries everything the aggregation needs in fields set by the caller. ErrorResult tells
        /// the caller which of the two methods produced the returned list.
        /// </summary>
        private sealed class AggregationPipelineContext
        {
            public ErrorMessage ErrorResult;
            public DynamicTableService Service;
            public TableViewModel TableModel;
            public DynamicDocumentViewModel DocumentModel;
            public BsonDocument[] Pipeline;

            internal List<BsonDocument> RunAggregationPipeline()
            {
                // Clearing ErrorResult first means a reused instance does not report an error left
                // over from a previous failed run.
                ErrorResult = null;
                // The collection is chosen by table code, document period and reference period.
                // AllowDiskUse lets stages that exceed MongoDB's in-memory limit spill to
                // temporary files instead of failing.
                var cursor = Service.GetDynamicCollection(TableModel.Code, DocumentModel.PeriodId, TableModel.ReferencePeriodId)
                    .Aggregate<BsonDocument>(Pipeline, new AggregateOptions() { AllowDiskUse = true });
                // ToList drains the whole cursor into memory, so the full result set is held at
                // once.
                return cursor.ToList();
            }

            internal List<BsonDocument> BuildEmptyResultWithError()
            {
                // Returns an empty list together with a calculation-error code carrying the
                // document title, so a caller that always takes a list still gets one and sees the
                // failure through ErrorResult.
                ErrorResult = new ErrorMessage() { Code = ErrorCodes.CancelCalculationDueToCalculationError };
                ErrorResult.KeyValues.Add(new KeyValuePair() { Key = StringLookup.GetString(-737411896), Value = DocumentModel.Title });
                return new List<BsonDocument>();
            }
        }

        private sealed class OrderPair
        {
            public int First;
            public int Second;
        }

        /// <summary>
        /// Matches a field whose Order equals the captured DestinationField, so a single field
        /// definition can be found from destination properties.
        /// </summary>
        private sealed class DestinationFieldFilter2
        {
            public DestinationFieldProperties DestinationFieldProperties;

            internal bool MatchesDestinationField(FieldViewModel field)
            {
                return field.Order == DestinationFieldProperties.DestinationField;
            }
        }

        /// <summary>
        /// SourceRows, Document, Service, TableCode and ReferencePeriodId must all be set before
        /// ApplyBulkComputedUpdates runs.
        /// </summary>
        private sealed class BulkUpdateRunner
        {
            public List<BsonDocument> SourceRows;
            public DynamicDocumentViewModel Document;
            public DynamicTableService Service;
            public int TableCode;
            public int ReferencePeriodId;

            internal ErrorMessage ApplyBulkComputedUpdates()
            {
                // With no rows there is nothing to write, and this return also means BulkWrite is
                // never handed an empty list. A null result means no error, here and at the end.
                if (!CollectionHelpers.HasItems(SourceRows))
                {
                    return null;
                }

                UpdateDefinition<BsonDocument> update;
                // The orders come from the document's source field formulas. They are serialized
                // once as JSON, for example [3,5], and the same text is stamped on every row as
                // its updated-fields marker.
                List<int> fieldOrders = Document.ComputationalProperties().SourceFieldFormulas.Select(a => a.FieldOrder).ToList();
                string updatedFields = JsonConvert.SerializeObject(fieldOrders);
                var writeModels = new List<WriteModel<BsonDocument>>();
                FilterDefinition<BsonDocument> filter;
                BsonValue value;
                foreach (var row in SourceRows)
                {
                    // Each row is matched by its row id, giving one UpdateOneModel per source row.
                    filter = Builders<BsonDocument>.Filter.Eq<BsonValue>(DynamicTitles.RowId, row[DynamicTitles.RowId]);
                    update = Builders<BsonDocument>.Update.Set<string>(DynamicTitles.DocumentId, Document.Id)
                        .Set<BsonDocument, string>(DynamicTitles.UpdatedFields, updatedFields);
                    // Only computed fields that are present in the in-memory row are copied;
                    // fields the row lacks keep their stored value in the collection.
                    foreach (int fieldOrder in fieldOrders)
                    {
                        if (row.TryGetValue(string.Format(StringLookup.GetString(-737411326), fieldOrder), out value))
                        {
                            update = update.Set<BsonDocument, BsonValue>(string.Format(StringLookup.GetString(-737411326), fieldOrder), value);
                        }
                    }
                    writeModels.Add(new UpdateOneModel<BsonDocument>(filter, update));
                }
                // The target collection is chosen by table code, document period and reference
                // period. All updates go in one BulkWrite call instead of one round trip per row.
                Service.GetDynamicCollection(TableCode, Document.PeriodId, ReferencePeriodId).BulkWrite(writeModels);
                return null;
            }

            /// <summary>
            /// Builds the update-failure error with the document title. It does not touch the
            /// database.
            /// </summary>
            internal ErrorMessage BuildBulkUpdateError()
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.CancelCalculationDueToUpdateError,
                    KeyValues = { new KeyValuePair() { Key = StringLookup.GetString(-737411896), Value = Document.Title } }
                };
            }
        }

        /// <summary>
        /// Tests whether a formula's field order is one of the captured ComputeOrders. A lazily
        /// built sequence is enumerated again on each call.
        /// </summary>
        private sealed class ComputeOrderFilter
        {
            public IEnumerable<int> ComputeOrders;

            internal bool MatchesComputeOrder(ComputeFieldFormula formula)
            {
                return ComputeOrders.Contains(formula.FieldOrder);
            }
        }

        /// <summary>
        /// Finds the field definition whose Order equals the captured FieldOrder.
        /// </summary>
        private sealed class AccountCodeState
        {
            public int FieldOrder;

            internal bool MatchesFieldOrder(FieldViewModel field)
            {
                return field.Order == FieldOrder;
            }
        }

        private sealed class ColumnValueContext
        {
            public ColumnDestinationValue Column;

            /// <summary>
            /// Element names are strings, so the node id is turned into text for an ordinal,
            /// case-sensitive comparison. Element "12" matches node id 12.
            /// </summary>
            internal bool MatchesColumnNodeId(BsonElement element)
            {
                return element.Name == Column.NodeId.ToString();
            }
        }

        private sealed class FieldOrderContext
        {
            public int OrderNumber;

            /// <summary>
            /// Only Formula-type formulas are searched. The pattern is a lookup format filled with
            /// OrderNumber, so it matches formulas that mention this order; every other compute
            /// type returns false.
            /// </summary>
            internal bool HasOrderReference(ComputeFieldFormula formula)
            {
                if (formula.ComputeType == ComputeType.Formula)
                {
                    return Regex.IsMatch(formula.Value?.ToString() ?? formula.Formula, string.Format(StringLookup.GetString(-737419140), OrderNumber));
                }
                return false;
            }

            internal bool ListContainsOrder(ComputeFieldFormula formula)
            {
                // The && means Value is cast to List<int> only for Sum formulas. A Sum formula
                // whose Value is not a List<int> throws InvalidCastException.
                return formula.ComputeType == ComputeType.Sum && ((List<int>)formula.Value).Contains(OrderNumber);
            }
        }

        private sealed class AccountValueFilter
        {
            public string AccountValue;

            /// <summary>
            /// Uses ordinal, case-sensitive string equality, so "A1" and "a1" are different account
            /// values.
            /// </summary>
            internal bool MatchesAccountValue(ConditionalDestinationAccountCode accountCode)
            {
                return accountCode.Value == AccountValue;
            }
        }

        private sealed class DestinationNodeContext
        {
            public ColumnDestinationValue Column;

            internal bool MatchesElementNodeId(BsonElement element)
            {
                return element.Name == Column.NodeId.ToString();
            }
        }

        private sealed class ColumnFieldOrders
        {
            public IEnumerable<int> FieldOrders;

            /// <summary>
            /// Keeps columns whose FieldOrder is one of the captured orders.
            /// </summary>
            internal bool IsFieldOrderIncluded(ColumnDestinationValue column)
            {
                return FieldOrders.Contains(column.FieldOrder);
            }
        }

        private sealed class ApportionRowState
        {
            public int FieldOrder;

            internal bool MatchesTargetFieldOrder(FieldViewModel field)
            {
                return field.Order == FieldOrder;
            }
        }

        /// <summary>
        /// Being a class, one IndexHolder passed to several places shares a single Index value, so
        /// a change made through one reference is seen through the others.
        /// </summary>
        private sealed class IndexHolder
        {
            public int Index;
        }

        private sealed class ApportionmentFieldContext
        {
            public string SelectedTable;
            public IEnumerable<int> SelectedFields;

            /// <summary>
            /// Matches when the property points at the captured table and at one of the selected
            /// fields. MatchesSelectionOfField below applies the same test.
            /// </summary>
            internal bool MatchesSelection(DestinationFieldProperties fieldProperties)
            {
                return fieldProperties.SelectedTable == SelectedTable && SelectedFields.Contains(fieldProperties.SelectedField);
            }

            internal bool MatchesSelectionOfField(DestinationFieldProperties fieldProperties)
            {
                return fieldProperties.SelectedTable == SelectedTable && SelectedFields.Contains(fieldProperties.SelectedField);
            }

            internal bool HasSelectionOrDestinationField(DestinationFieldProperties fieldProperties)
            {
                // Requires some selection (a non-null table or a non-zero field) and tests
                // DestinationField, not SelectedField, against the captured set.
                return (fieldProperties.SelectedTable != null || fieldProperties.SelectedField != 0) && SelectedFields.Contains(fieldProperties.DestinationField);
            }
        }

        /// <summary>
        /// Runs the apportion transfer as read, apportion, then save. Errors are collected in
        /// Process.Output.Errors rather than thrown.
        /// </summary>
        private sealed class ApportionProcessor
        {
            public DynamicTableService Service;
            public ProcessingUpdateModel Process;
            public CalculateApportionModel Apportion;

            internal void RunApportionTransfer()
            {
                // The process status is checked again before each stage, so a process that stops
                // running is abandoned at the next stage boundary. Nothing is saved unless all
                // three checks pass.
                if (Service.processService.GetProcessStatus(Process.Id) != ProcessStatus.Running)
                {
                    return;
                }
                List<BsonDocument> sourceRows = Service.GetApportionTransferSourceRows(Apportion.Document, Apportion.SourceTable, Process);
                // Errors recorded while reading the source rows stop the run before any
                // apportioning.
                if (CollectionHelpers.HasItems(Process.Output.Errors))
                {
                    return;
                }
                if (Service.processService.GetProcessStatus(Process.Id) != ProcessStatus.Running)
                {
                    return;
                }
                // Without an expense table, source rows are apportioned directly; with one, the
                // expense-based path is used.
                List<BsonDocument> destinationRows = Apportion.ExpenseTable == null
                    ? Service.ApportionSourceRows(Apportion, sourceRows, Process)
                    : Service.ApportionExpenseRows(Apportion, sourceRows, Process);
                if (CollectionHelpers.HasItems(Process.Output.Errors))
                {
                    return;
                }
                if (Service.processService.GetProcessStatus(Process.Id) != ProcessStatus.Running)
                {
                    return;
                }
                // Destination rows are saved first, then the description document, then the source
                // rows are stamped with the document code. The process record is updated last,
                // after all writes.
                Service.SaveDestinationRecords(Apportion.DestinationTable.Code, destinationRows, Apportion.Document.Code, Apportion.Document.PeriodId, Apportion.ReferencePeriodId, Apportion.Document.Id);
                Service.CreateDescriptionDocument(Apportion.ApportionTable.Code, Apportion.ReferencePeriodId, Apportion.Document, sourceRows, Apportion.SourceTable.TableRole);
                Service.UpdateDocumentCodeInSourceRows(sourceRows, Apportion.SourceTable, Apportion.Document.Code, Apportion.Document.PeriodId);
                Service.processService.UpdateProcess(Process);
            }

            /// <summary>
            /// Appends a fatal calculation error carrying the document title to the same error list
            /// that RunApportionTransfer checks between stages.
            /// </summary>
            internal void AddFatalCalculationError()
            {
                ErrorMessage error = new ErrorMessage() { Code = ErrorCodes.CancelCalculationFatalError };
                error.KeyValues.Add(new KeyValuePair() { Key = StringLookup.GetString(-737411896), Value = Apportion.Document.Title });
                Process.Output.Errors.Add(error);
            }
        }

        private sealed class NamedValue
        {
            public string Name;
            public int Number;
        }

        private sealed partial class DestinationFilter
        {
            /// <summary>
            /// Holds the ids that a destination value of Field type is tested against.
            /// </summary>
            public IEnumerable<int> CandidateIds;

            internal bool IsIntValueInFieldOrders(DestinationValueProperty destinationValue)
            {
                // The && means Value is parsed only for Field-type values. A Field value whose
                // text is not an integer throws, and a null Value throws on ToString.
                return destinationValue.CalculationValueType == CalculationValueType.Field && CandidateIds.Contains(int.Parse(destinationValue.Value.ToString()));
            }
        }
    }
}
