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
            internal int GetFieldOrder(FieldViewModel a)
            {
                return a.Order;
            }

            internal string GetFieldName(FieldViewModel a)
            {
                return a.FieldName;
            }

            internal SelectItem ToIntSelectItem(Table a)
            {
                return new SelectItem() { Text = a.Name, Value = a.Code };
            }

            internal CommonSelectItem<string> ToStringSelectItem(Table a)
            {
                return new CommonSelectItem<string>() { Text = a.Name, Value = a.Id.ToString() };
            }

            internal string GetAccountCode(DestinationAccountCode a)
            {
                return a.AccountCode;
            }

            internal int GetFormulaFieldOrder(ComputeFieldFormula a)
            {
                return a.FieldOrder;
            }

            internal int GetDestinationField(DestinationValueProperty a)
            {
                return a.DestinationField;
            }

            internal SelectItem GetPairKey(KeyValuePair<int, string> a)
            {
                return new SelectItem() { Value = a.Key, Text = a.Value };
            }

            internal int GetSelectItemValue(SelectItem a)
            {
                return a.Value;
            }

            internal BsonElement BuildFlagElement(int a)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737411326), a), 1);
            }

            internal BsonElement BuildTextElement(int a)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737411326), a), string.Format(StringLookup.GetString(-737418317), a));
            }

            internal BsonElement BuildDocumentElement(int a)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737419194), a), new BsonDocument() { { StringLookup.GetString(-737419192), string.Format(StringLookup.GetString(-737418317), a) } });
            }

            internal BsonElement BuildNestedDocumentElement(int a)
            {
                return new BsonElement(string.Format(StringLookup.GetString(-737419169), a), new BsonDocument() { { StringLookup.GetString(-737419192), string.Format(StringLookup.GetString(-737418317), a) } });
            }

            internal DynamicDocumentCalculationState ToCalculationState(DynamicDocumentViewModel a)
            {
                return new DynamicDocumentCalculationState() { Id = a.Id, DocumentCalculationState = DocumentCalculationState.Pending };
            }

            internal DynamicDocumentCalculationState ToPendingCalculationState(DynamicDocumentViewModel a)
            {
                return new DynamicDocumentCalculationState() { Id = a.Id, DocumentCalculationState = DocumentCalculationState.Pending };
            }

            internal bool IsDefaultAccount(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsDefaultAccountFlag(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsNonDefaultAccount(DestinationAccountCode a)
            {
                return !a.Default;
            }

            internal bool IsDefaultAccountEntry(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal decimal ParseDecimalOrZero(string a)
            {
                return decimal.Parse(string.IsNullOrEmpty(a) ? StringLookup.GetString(-737412769) : a);
            }

            internal bool IsDefaultConditionalAccount(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsDefaultConditionalAccountFlag(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsDefaultConditionalAccountEntry(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal string GetSelectItemText(CommonSelectItem<string> a)
            {
                return a.Text;
            }

            internal string GetSelectItemStoredValue(CommonSelectItem<string> a)
            {
                return a.Value;
            }

            internal bool IsConditionalDefaultRow(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsConditionalDefaultCell(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsConditionalDefaultColumn(ConditionalDestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool HasElementSeven(BsonDocument a)
            {
                BsonElement element;
                return a.TryGetElement(7.ToString(), out element);
            }

            internal string GetElementSevenText(BsonDocument a)
            {
                return a.GetValue(7.ToString()).ToString();
            }

            internal bool HasElementNine(BsonDocument a)
            {
                BsonElement element;
                return a.TryGetElement(9.ToString(), out element);
            }

            internal string GetElementNineText(BsonDocument a)
            {
                return a.GetValue(9.ToString()).ToString();
            }

            internal decimal ParseDecimalValue(string a)
            {
                return decimal.Parse(string.IsNullOrEmpty(a) ? StringLookup.GetString(-737412769) : a);
            }

            internal decimal ParseFloorDecimal(string a)
            {
                return NumberExtensions.RoundFloor(decimal.Parse(string.IsNullOrEmpty(a) ? StringLookup.GetString(-737412769) : a, NumberStyles.Float));
            }

            internal decimal ParseCeilingDecimal(string a)
            {
                return NumberExtensions.RoundCeiling(decimal.Parse(string.IsNullOrEmpty(a) ? StringLookup.GetString(-737412769) : a, NumberStyles.Float));
            }

            internal ObjectId GetRowObjectId(BsonDocument a)
            {
                return a.GetValue(DynamicTitles.RowId).AsObjectId;
            }

            internal bool IsDefaultAccountRowFlag(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsDefaultAccountCellFlag(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsNonDefaultAccountRow(DestinationAccountCode a)
            {
                return !a.Default;
            }

            internal bool IsDefaultAccountColumn(DestinationAccountCode a)
            {
                return a.Default;
            }

            internal bool IsRightSideTypeEight(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideTypeEighteen(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Column;
            }

            internal bool IsCalculationTypeFour(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Column;
            }

            internal bool IsCalculationTypeFive(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Sum;
            }

            internal bool IsCalculationTypeFiveCheck(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Sum;
            }

            internal BsonValue GetBsonValueByKey(BsonDocument a)
            {
                return a[StringLookup.GetString(-737419167)];
            }

            internal bool IsCalculationTypeOneOrSeven(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Number || a.CalculationValueType == CalculationValueType.Text;
            }

            internal bool IsCalculationTypeFourCheck(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Column;
            }

            internal int GetIntegerValue(DestinationValueProperty a)
            {
                return Convert.ToInt32(a.Value);
            }

            internal bool IsRightSideTypeEighteenCheck(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Column;
            }

            internal int ParseRightSidePhraseInt(ConditionSet a)
            {
                return int.Parse(a.RightSidePhrase);
            }

            internal AggregationResult ToAggregationResult(BsonDocument a)
            {
                return new AggregationResult() { SourceRow = a };
            }

            internal string GetLeftSidePhrase(ConditionSet a)
            {
                return a.LeftSidePhrase;
            }

            internal bool IsRightSideTypeEightCheck(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsCalculationTypeInSet(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Average || a.CalculationValueType == CalculationValueType.Sum || a.CalculationValueType == CalculationValueType.Formula || a.CalculationValueType == CalculationValueType.Minimum || a.CalculationValueType == CalculationValueType.Maximum;
            }

            internal decimal ParseBsonDecimal(BsonValue a)
            {
                return decimal.Parse(a.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextCopy(CommonSelectItem<string> a)
            {
                return a.Text;
            }

            internal string GetSelectItemValueCopy(CommonSelectItem<string> a)
            {
                return a.Value;
            }

            internal decimal ParseBsonDecimalAlt(BsonValue a)
            {
                return decimal.Parse(a.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextSecond(CommonSelectItem<string> a)
            {
                return a.Text;
            }

            internal string GetSelectItemValueSecond(CommonSelectItem<string> a)
            {
                return a.Value;
            }

            internal decimal ParseBsonDecimalThird(BsonValue a)
            {
                return decimal.Parse(a.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextThird(CommonSelectItem<string> a)
            {
                return a.Text;
            }

            internal string GetSelectItemValueThird(CommonSelectItem<string> a)
            {
                return a.Value;
            }

            internal decimal ParseBsonDecimalFourth(BsonValue a)
            {
                return decimal.Parse(a.ToString(), NumberStyles.Number | NumberStyles.AllowExponent);
            }

            internal string GetSelectItemTextFourth(CommonSelectItem<string> a)
            {
                return a.Text;
            }

            internal string GetSelectItemValueFourth(CommonSelectItem<string> a)
            {
                return a.Value;
            }

            internal int GetDestinationFieldCopy(DestinationValueProperty a)
            {
                return a.DestinationField;
            }

            internal bool IsCalculationTypeFourAlt(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Column;
            }

            internal int GetIntegerValueCopy(DestinationValueProperty a)
            {
                return Convert.ToInt32(a.Value);
            }

            internal int GetDestinationFieldAlt(DestinationValueProperty a)
            {
                return a.DestinationField;
            }

            internal bool IsRightSideTypeEightAlt(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideTypeEightSecond(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEight(ConditionSet a)
            {
                return a.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightAlt(ConditionSet a)
            {
                return a.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightSecond(ConditionSet a)
            {
                return a.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideNotEightThird(ConditionSet a)
            {
                return a.RightSidePhraseType != DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideEightFlag(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsRightSideEightMarker(ConditionSet a)
            {
                return a.RightSidePhraseType == DocumentConditionalPhraseType.Field;
            }

            internal bool IsCalculationTypeFive2(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Sum;
            }

            internal int GetDestinationFieldThird(DestinationValueProperty a)
            {
                return a.DestinationField;
            }

            internal bool IsNotTableColumn(string a)
            {
                return !Regex.IsMatch(a, FormulaGeneratorPatterns.TableColumn);
            }

            internal bool IsTableColumn(string a)
            {
                return Regex.IsMatch(a, FormulaGeneratorPatterns.TableColumn);
            }

            internal bool IsComputeTypeZero(ComputeFieldFormula a)
            {
                return a.ComputeType == ComputeType.Formula;
            }

            internal int GetFormulaFieldOrderAlt(ComputeFieldFormula a)
            {
                return a.FieldOrder;
            }

            internal bool IsComputeTypeZeroCheck(ComputeFieldFormula a)
            {
                return a.ComputeType == ComputeType.Formula;
            }

            internal IEnumerable<KeyValuePair<string, string>> ExtractFormulaCodes(ComputeFieldFormula a)
            {
                return FormulaExtractor.ExtractCodes(a.Value?.ToString() ?? a.Formula);
            }

            internal string GetPairKey(KeyValuePair<string, int> a)
            {
                return a.Key;
            }

            internal int GetPairValue(KeyValuePair<string, int> a)
            {
                return a.Value;
            }

            internal bool IsComputeTypeOne(ComputeFieldFormula a)
            {
                return a.ComputeType == ComputeType.Sum;
            }

            internal int GetFormulaFieldOrderThird(ComputeFieldFormula a)
            {
                return a.FieldOrder;
            }

            internal SelectItem HasLookupKeySecond(KeyValuePair<int, string> a)
            {
                return new SelectItem() { Value = a.Key, Text = a.Value };
            }

            internal int GetSelectItemValueAlt(SelectItem a)
            {
                return a.Value;
            }

            internal int ParseElementName(BsonElement a)
            {
                return int.Parse(a.Name);
            }

            internal string FormatElementDecimal(BsonElement a)
            {
                return a.Value.ToDecimal().ToString(new string('#', 28) + StringLookup.GetString(-737419145) + new string('#', 29));
            }
        }

        private sealed class ExcludedFieldFilter
        {
            public List<int> ExcludedFieldOrders;

            internal bool IsNotExcludedField(DestinationFieldProperties a)
            {
                return !ExcludedFieldOrders.Contains(a.DestinationField);
            }
        }

        private sealed class AggregationPipelineContext
        {
            public ErrorMessage ErrorResult;
            public DynamicTableService Service;
            public TableViewModel TableModel;
            public DynamicDocumentViewModel DocumentModel;
            public BsonDocument[] Pipeline;

            internal List<BsonDocument> RunAggregationPipeline()
            {
                ErrorResult = null;
                var cursor = Service.GetDynamicCollection(TableModel.Code, DocumentModel.PeriodId, TableModel.ReferencePeriodId)
                    .Aggregate<BsonDocument>(Pipeline, new AggregateOptions() { AllowDiskUse = true });
                return cursor.ToList();
            }

            internal List<BsonDocument> BuildEmptyResultWithError()
            {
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

        private sealed class DestinationFieldFilter2
        {
            public DestinationFieldProperties DestinationFieldProperties;

            internal bool MatchesDestinationField(FieldViewModel a)
            {
                return a.Order == DestinationFieldProperties.DestinationField;
            }
        }

        private sealed class BulkUpdateRunner
        {
            public List<BsonDocument> SourceRows;
            public DynamicDocumentViewModel Document;
            public DynamicTableService Service;
            public int TableCode;
            public int ReferencePeriodId;

            internal ErrorMessage ApplyBulkComputedUpdates()
            {
                if (!CollectionHelpers.HasItems(SourceRows))
                {
                    return null;
                }

                UpdateDefinition<BsonDocument> update;
                List<int> fieldOrders = Document.ComputationalProperties().SourceFieldFormulas.Select(a => a.FieldOrder).ToList();
                string updatedFields = JsonConvert.SerializeObject(fieldOrders);
                var writeModels = new List<WriteModel<BsonDocument>>();
                FilterDefinition<BsonDocument> filter;
                BsonValue value;
                foreach (var row in SourceRows)
                {
                    filter = Builders<BsonDocument>.Filter.Eq<BsonValue>(DynamicTitles.RowId, row[DynamicTitles.RowId]);
                    update = Builders<BsonDocument>.Update.Set<string>(DynamicTitles.DocumentId, Document.Id)
                        .Set<BsonDocument, string>(DynamicTitles.UpdatedFields, updatedFields);
                    foreach (int fieldOrder in fieldOrders)
                    {
                        if (row.TryGetValue(string.Format(StringLookup.GetString(-737411326), fieldOrder), out value))
                        {
                            update = update.Set<BsonDocument, BsonValue>(string.Format(StringLookup.GetString(-737411326), fieldOrder), value);
                        }
                    }
                    writeModels.Add(new UpdateOneModel<BsonDocument>(filter, update));
                }
                Service.GetDynamicCollection(TableCode, Document.PeriodId, ReferencePeriodId).BulkWrite(writeModels);
                return null;
            }

            internal ErrorMessage BuildBulkUpdateError()
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.CancelCalculationDueToUpdateError,
                    KeyValues = { new KeyValuePair() { Key = StringLookup.GetString(-737411896), Value = Document.Title } }
                };
            }
        }

        private sealed class ComputeOrderFilter
        {
            public IEnumerable<int> ComputeOrders;

            internal bool MatchesComputeOrder(ComputeFieldFormula a)
            {
                return ComputeOrders.Contains(a.FieldOrder);
            }
        }

        private sealed class AccountCodeState
        {
            public int FieldOrder;

            internal bool MatchesFieldOrder(FieldViewModel a)
            {
                return a.Order == FieldOrder;
            }
        }

        private sealed class ColumnValueContext
        {
            public ColumnDestinationValue Column;

            internal bool MatchesColumnNodeId(BsonElement a)
            {
                return a.Name == Column.NodeId.ToString();
            }
        }

        private sealed class FieldOrderContext
        {
            public int OrderNumber;

            internal bool HasOrderReference(ComputeFieldFormula a)
            {
                if (a.ComputeType == ComputeType.Formula)
                {
                    return Regex.IsMatch(a.Value?.ToString() ?? a.Formula, string.Format(StringLookup.GetString(-737419140), OrderNumber));
                }
                return false;
            }

            internal bool ListContainsOrder(ComputeFieldFormula a)
            {
                return a.ComputeType == ComputeType.Sum && ((List<int>)a.Value).Contains(OrderNumber);
            }
        }

        private sealed class AccountValueFilter
        {
            public string AccountValue;

            internal bool MatchesAccountValue(ConditionalDestinationAccountCode a)
            {
                return a.Value == AccountValue;
            }
        }

        private sealed class DestinationNodeContext
        {
            public ColumnDestinationValue Column;

            internal bool MatchesElementNodeId(BsonElement a)
            {
                return a.Name == Column.NodeId.ToString();
            }
        }

        private sealed class ColumnFieldOrders
        {
            public IEnumerable<int> FieldOrders;

            internal bool IsFieldOrderIncluded(ColumnDestinationValue a)
            {
                return FieldOrders.Contains(a.FieldOrder);
            }
        }

        private sealed class ApportionRowState
        {
            public int FieldOrder;

            internal bool MatchesTargetFieldOrder(FieldViewModel a)
            {
                return a.Order == FieldOrder;
            }
        }

        private sealed class IndexHolder
        {
            public int Index;
        }

        private sealed class ApportionmentFieldContext
        {
            public string SelectedTable;
            public IEnumerable<int> SelectedFields;

            internal bool MatchesSelection(DestinationFieldProperties a)
            {
                return a.SelectedTable == SelectedTable && SelectedFields.Contains(a.SelectedField);
            }

            internal bool MatchesSelectionOfField(DestinationFieldProperties a)
            {
                return a.SelectedTable == SelectedTable && SelectedFields.Contains(a.SelectedField);
            }

            internal bool HasSelectionOrDestinationField(DestinationFieldProperties a)
            {
                return (a.SelectedTable != null || a.SelectedField != 0) && SelectedFields.Contains(a.DestinationField);
            }
        }

        private sealed class ApportionProcessor
        {
            public DynamicTableService Service;
            public ProcessingUpdateModel Process;
            public CalculateApportionModel Apportion;

            internal void RunApportionTransfer()
            {
                if (Service.processService.GetProcessStatus(Process.Id) != ProcessStatus.Running)
                {
                    return;
                }
                List<BsonDocument> sourceRows = Service.GetApportionTransferSourceRows(Apportion.Document, Apportion.SourceTable, Process);
                if (CollectionHelpers.HasItems(Process.Output.Errors))
                {
                    return;
                }
                if (Service.processService.GetProcessStatus(Process.Id) != ProcessStatus.Running)
                {
                    return;
                }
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
                Service.SaveDestinationRecords(Apportion.DestinationTable.Code, destinationRows, Apportion.Document.Code, Apportion.Document.PeriodId, Apportion.ReferencePeriodId, Apportion.Document.Id);
                Service.CreateDescriptionDocument(Apportion.ApportionTable.Code, Apportion.ReferencePeriodId, Apportion.Document, sourceRows, Apportion.SourceTable.TableRole);
                Service.UpdateDocumentCodeInSourceRows(sourceRows, Apportion.SourceTable, Apportion.Document.Code, Apportion.Document.PeriodId);
                Service.processService.UpdateProcess(Process);
            }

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
            public IEnumerable<int> CandidateIds;

            internal bool IsIntValueInFieldOrders(DestinationValueProperty a)
            {
                return a.CalculationValueType == CalculationValueType.Field && CandidateIds.Contains(int.Parse(a.Value.ToString()));
            }
        }
    }
}
