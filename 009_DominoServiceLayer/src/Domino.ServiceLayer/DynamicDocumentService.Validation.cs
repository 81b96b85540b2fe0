/*
 * Checks a request to add a dynamic document and returns a list of errors. An empty list means no
 * problem was found. ValidateDocument first runs general model validation. Only when that passes
 * does it pick a type-specific validator from DynamicDocumentType. The computational,
 * apportionment and aggregation validators each stop at the first problem and return one
 * ErrorMessage or null. They load table schemes through tableService.FindScheme for the document's
 * period and reference period. Condition strings are checked by conditionTranslator and then
 * IsConditionAggregtationValid. Field pairs go to ValidateFieldFormatCompatibility and literal
 * values to ValidateAssignedValue.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        #region validation

        #region add validation

        /// <summary>
        /// validate dynamic document
        /// </summary>
        /// <param name="dynamicDocument"></param>
        /// <returns></returns>
        private List<ErrorMessage> ValidateDocument(DynamicDocumentAddModel dynamicDocument)
        {
            // General validation runs first, and any result it returns ends the method. The caller
            // therefore gets either those general errors or at most one type-specific error, never
            // both.
            var validationResult = validationService.Validate(dynamicDocument);
            if (CollectionHelpers.HasItems(validationResult))
                return validationResult;

            var customError = new List<ErrorMessage>();
            // Row and Transferor share the apportionment checks. A DynamicDocumentType with no
            // case here skips custom checks and returns an empty list.
            switch (dynamicDocument.DynamicDocumentType)
            {
                case DynamicDocumentType.Computational:
                    // The computational validator stops at its first failure, so this case adds at
                    // most one entry.
                    var computationalCustomError = ValidateComputationalDocument(dynamicDocument);

                    if (computationalCustomError != null)
                        customError.Add(computationalCustomError);

                    break;
                case DynamicDocumentType.Row:
                case DynamicDocumentType.Transferor:
                    var apportionmentError = ValidateApportionmentDocument(dynamicDocument);
                    if (apportionmentError != null)
                        customError.Add(apportionmentError);
                    break;
                case DynamicDocumentType.Group:
                    var aggregationCustomError = ValidateAggregationDocument(dynamicDocument);
                    if (aggregationCustomError != null)
                        customError.Add(aggregationCustomError);

                    break;
                case DynamicDocumentType.DynamicList:
                    var projectCustomError = ValidateSourceTableCondition(dynamicDocument);
                    if (projectCustomError != null)
                        customError.Add(projectCustomError);
                    break;
                case DynamicDocumentType.Pivot:
                    var errorPivot = ValidateDeleteCostProperties(dynamicDocument);
                    if (errorPivot != null)
                        customError.Add(errorPivot);
                    break;
            }

            return customError;
        }

        /// <summary>
        /// validate calculational document
        /// </summary>
        /// <param name="addingModel"></param>
        /// <returns></returns>
        private ErrorMessage ValidateComputationalDocument(DynamicDocumentAddModel addingModel)
        {
            var properties = addingModel.ComputationalProperties();
            // The scheme is resolved for the document's period and reference period, so field
            // orders are matched against the layout of that period.
            var sourceTableScheme = tableService.FindScheme(properties.SourceTableId, addingModel.PeriodId, addingModel.ReferencePeriodId);

            //validate condition
            if (!string.IsNullOrEmpty(properties.SourceTableCondition))
            {
                // The condition is parsed against the source fields first.
                // IsConditionAggregtationValid runs only when parsing succeeds, so the reported
                // error comes from the earliest stage that failed.
                var conditionError = conditionTranslator.IsValidExpression(properties.SourceTableCondition, sourceTableScheme.Fields);
                if (conditionError == null)
                {
                    conditionError = IsConditionAggregtationValid(properties.SourceTableCondition);
                }
                if (conditionError != null)
                {
                    // The QueryPart key tells the caller which of the document's conditions the
                    // error refers to.
                    conditionError.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = QueryPart.SourceTable });
                    return conditionError;
                }
            }

            // One ErrorMessage is shared by both checks in the loop. Each check returns as soon as
            // it sets a code, so the message never carries two codes.
            var error = new ErrorMessage();
            // Only Formula entries whose Value is a non-empty List<int> of field orders are
            // checked. A Value of any other runtime type becomes null through the 'as' cast and is
            // skipped. For example, Value [3,5] on FieldOrder 2 means fields 3 and 5 feed field 2.
            foreach (var formula in properties.SourceFieldFormulas.Where(p => p.ComputeType == ComputeType.Formula && (p.Value as List<int>)?.Any() == true))
            {
                // Fields are matched by Order, not by name. A target with no matching field, or a
                // String target, skips both the type and format checks.
                var sourceTabelField = sourceTableScheme.Fields.FirstOrDefault(p => p.Order == formula.FieldOrder);
                if (sourceTabelField != null && sourceTabelField.DataType != DataType.String)
                {
                    var assignedIds = (List<int>)formula.Value;
                    // Orders in the list that match no scheme field are dropped here and are not
                    // reported.
                    var assignedFields = sourceTableScheme.Fields.Where(p => assignedIds.Contains(p.Order)).ToList();
                    // Example: a Number target fed by a Number field and a Float field fails here,
                    // and the error names the target field.
                    if (assignedFields.Any(p => p.DataType != sourceTabelField.DataType))
                    {
                        error.Code = ErrorCodes.AssignedColumnsToIncompatibleType;
                        error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = sourceTabelField.FieldName });
                        return error;
                    }

                    // Formats are compared only when the target declares one. An assigned field
                    // with a different or empty format then fails.
                    if (!string.IsNullOrEmpty(sourceTabelField.DataFormat) && assignedFields.Any(p => p.DataFormat != sourceTabelField.DataFormat))
                    {
                        error.Code = ErrorCodes.AssignedColumnsToIncompatibleFormat;
                        error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = sourceTabelField.FieldName });
                        return error;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// validate apportionment document
        /// </summary>
        /// <param name="addingModel"></param>
        /// <returns></returns>
        private ErrorMessage ValidateApportionmentDocument(DynamicDocumentAddModel addingModel)
        {
            // The apportionment checks run in a fixed order and stop at the first failure. Later
            // checks can therefore assume the earlier ones passed.
            var properties = addingModel.ApportionmentProperties();

            // organizational chart
            if (properties.TreeId != null && properties.TreeId != 0 && properties.NodeIdList != null && CollectionHelpers.HasItems(properties.NodeIdList))
            {
                // The tree check runs only when a non-zero TreeId and at least one node are
                // selected. It fails when none of those nodes in the document's period has a
                // mapping.
                var res = mappingService.IsAnyMappingOnTreeBranch(addingModel.PeriodId, (int)properties.TreeId, properties.NodeIdList);
                if (res == false)
                    return new ErrorMessage()
                    {
                        Code = ErrorCodes.NoMappingOnSelectedNode
                    };
            }

            // expenseTable stays null when no expense center table is chosen.
            // ValidateApportionmentDestinationAccounts then skips its reference-column check.
            TableViewModel expenseTable = null;
            if (!string.IsNullOrEmpty(properties.ExpenseCenterTableId))
            {
                expenseTable = tableService.FindScheme(properties.ExpenseCenterTableId, addingModel.PeriodId, addingModel.ReferencePeriodId);

                /// check code duplication in expense center table
                var expenseError = tableService.CheckRepeatedCodeInExpenseTable(expenseTable, addingModel.PeriodId);
                // A code-duplication error in the expense center table ends validation before
                // destination codes are looked at.
                if (expenseError != null)
                    return expenseError;
            }

            /// validate destination codes in expense table
            var codeError = ValidateApportionmentDestinationAccounts(properties, expenseTable, addingModel.PeriodId, addingModel.ReferencePeriodId);
            if (codeError != null)
                return codeError;

            // Column assignment is checked after destination codes. Automated columns are checked
            // last, and their result is returned directly.
            var assignmentError = ValidateColumnAssignment(properties, addingModel.PeriodId, addingModel.ReferencePeriodId);
            if (assignmentError != null)
                return assignmentError;

            return ValidateAutomatedColumns(properties, addingModel.PeriodId, addingModel.ReferencePeriodId);
        }

        /// <summary>
        /// validate destination codes in expense table
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="expenseTable"></param>
        /// <param name="periodId"></param>
        /// <param name="referencePeriodId"></param>
        /// <returns></returns>
        private ErrorMessage ValidateApportionmentDestinationAccounts(ApportionmentDocumentProperties properties, TableViewModel expenseTable, int periodId, int referencePeriodId)
        {
            // A null list passes. An empty list also passes, because both checks below require
            // items.
            if (properties.DestinationAccountCodes == null)
                return null;

            // Only non-empty account codes are sent, in a single call, to the repository existence
            // check.
            var codes = properties.DestinationAccountCodes.Where(p => !string.IsNullOrEmpty(p.AccountCode)).Select(p => p.AccountCode).ToList();
            if (CollectionHelpers.HasItems(codes))
            {
                var cnadidateError = tableService.IsCodeExistedInRepository(codes, periodId, referencePeriodId);
                if (cnadidateError != null)
                    return cnadidateError;
            }

            // Non-default entries carry a condition Value that must convert to the reference
            // column's type. Default entries have no condition to convert.
            var referenceColumnCond = properties.DestinationAccountCodes.Where(p => !p.Default).Select(p => p.Value).ToList();
            // A ReferenceColumn of 0 or a missing expense table disables this check.
            if (expenseTable != null && properties.ReferenceColumn != 0 && CollectionHelpers.HasItems(referenceColumnCond))
            {
                var rerefencedField = expenseTable.Fields.FirstOrDefault(p => p.Order == properties.ReferenceColumn);
                // checkIndex is incremented before each item is checked. The first non-default
                // entry is therefore reported as number 2, the second as 3, and so on.
                var checkIndex = 1;

                foreach (var codeItem in referenceColumnCond)
                {
                    checkIndex = checkIndex + 1;
                    // A non-empty string back from CatchConvertingError means the value could not
                    // be converted using the referenced field's DataType, DataFormat and
                    // DataFormats values.
                    var castError = codeItem.CatchConvertingError(
                        rerefencedField.DataType, rerefencedField.DataFormat, rerefencedField.DataFormats.ToDictionary(p => p.Value, p => p.Value));

                    if (!string.IsNullOrEmpty(castError))
                    {
                        // The failing entry's number is formatted into Errors.CheckRecodeNumber
                        // and returned under the SheetType key.
                        return new ErrorMessage()
                        {
                            Code = ErrorCodes.DestinationAccountCodeConditionMismatch,
                            KeyValues =
                            {
                                new KeyValuePair(){Key = KeyValuesConstants.SheetType, Value = string.Format(Errors.CheckRecodeNumber, checkIndex)}
                            }
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// validate that automated columns are not initialized
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="periodId"></param>
        /// <param name="referencePeriodId"></param>
        /// <returns></returns>
        private ErrorMessage ValidateAutomatedColumns(ApportionmentDocumentProperties properties, int periodId, int referencePeriodId)
        {
            // This is a hard-coded set of destination field orders that OtherFields may not
            // target. Orders 6 and 12 are not in the set, so they may be assigned.
            var fields = new List<int>() { 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 13, 14, 15, 16, 17, 18, 19, 20, 21 };
            // Every OtherFields entry whose DestinationField is in the set is collected, so the
            // error can name all offending columns at once.
            var inAppFields = properties.OtherFields.Where(p => fields.Contains(p.DestinationField)).Select(p => p.DestinationField).ToList();

            // The destination scheme is loaded only when an offending field exists. For example,
            // targets 3 and 7 produce the names of fields 3 and 7 joined by
            // QueryPart.SeperatorComma.
            return CollectionHelpers.HasItems(inAppFields)
                ? new ErrorMessage()
                {
                    Code = ErrorCodes.AutomatedColumnCantBeInitialized,
                    KeyValues =
                        {
                            new KeyValuePair(){Key = KeyValuesConstants.Field,Value = string.Join(QueryPart.SeperatorComma,tableService.FindScheme(properties.DestinationTableId, periodId, referencePeriodId).Fields.Where(p=> inAppFields.Contains(p.Order)).Select(p=> p.FieldName))}
                        }
                }
                : null;
        }

        /// <summary>
        /// validate column assignemnt of account codes
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="periodId"></param>
        /// <param name="referencePeriodId"></param>
        /// <returns></returns>
        private ErrorMessage ValidateColumnAssignment(ApportionmentDocumentProperties properties, int periodId, int referencePeriodId)
        {
            // Both schemes are loaded once, before the loop, and reused for every OtherFields
            // entry.
            var referencedTableScheme = tableService.FindScheme(properties.ExpenseCenterTableId, periodId, referencePeriodId);
            var destinationScheme = tableService.FindScheme(properties.DestinationTableId, periodId, referencePeriodId);
            foreach (var item in properties.OtherFields)
            {
                // The inner loop runs exactly once, over the entry's single SelectedField.
                foreach (var assignedId in new List<int> { item.SelectedField })
                {
                    var destianionField = destinationScheme.Fields.FirstOrDefault(p => p.Order == item.DestinationField);
                    var assignedField = referencedTableScheme.Fields.FirstOrDefault(p => p.Order == assignedId);
                    // Entries whose destination or selected field has no match in the schemes are
                    // skipped and not reported.
                    if (destianionField != null && assignedField != null)
                    {
                        // The destination field is passed as the first argument. Its DataType
                        // therefore picks the comparison, and its name appears in the error.
                        var error = ValidateFieldFormatCompatibility(destianionField, assignedField);
                        if (error != null)
                            return error;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// validate aggregation document
        /// </summary>
        /// <param name="addingModel"></param>
        /// <returns></returns>
        private ErrorMessage ValidateAggregationDocument(DynamicDocumentAddModel addingModel)
        {
            var error = new ErrorMessage();
            var properties = addingModel.AggregationProperties();
            // The source and destination schemes are always loaded. The calculation scheme is
            // loaded only when a calculation table id is set.
            var sourceTableScheme = tableService.FindScheme(properties.SourceTableId, addingModel.PeriodId, addingModel.ReferencePeriodId);
            TableViewModel calculationTableScheme = null;
            var destinationTableScheme = tableService.FindScheme(properties.DestinationTableId, addingModel.PeriodId, addingModel.ReferencePeriodId);

            //validate condition
            if (!string.IsNullOrEmpty(properties.SourceTableCondition))
            {
                // This uses the same two stages as the computational validator: parse against the
                // source fields, then the aggregation check.
                error = conditionTranslator.IsValidExpression(properties.SourceTableCondition, sourceTableScheme.Fields);
                if (error == null)
                    error = IsConditionAggregtationValid(properties.SourceTableCondition);
                if (error != null)
                {
                    error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = QueryPart.SourceTable });
                    return error;
                }
            }

            if (!string.IsNullOrEmpty(properties.CalculationTableId))
            {
                // A calculation table condition may refer to both calculation and source fields,
                // so both field lists are passed.
                calculationTableScheme = tableService.FindScheme(properties.CalculationTableId, addingModel.PeriodId, addingModel.ReferencePeriodId);
                if (!string.IsNullOrEmpty(properties.CalculationTableCondition))
                {
                    // The ?? operator keeps the same order: the aggregation check runs only when
                    // parsing returned no error.
                    error = conditionTranslator.IsValidExpression(properties.CalculationTableCondition, calculationTableScheme.Fields, sourceTableScheme.Fields) ?? IsConditionAggregtationValid(properties.CalculationTableCondition);

                    if (error != null)
                    {
                        error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = QueryPart.CalculationTable });
                        return error;
                    }
                }
            }

            if (!string.IsNullOrEmpty(properties.DestinationTableCondition))
            {
                // A destination condition may refer to destination and source fields, and also to
                // calculation fields when a calculation table is configured.
                error = calculationTableScheme != null ? conditionTranslator.IsValidExpression(properties.DestinationTableCondition, destinationTableScheme.Fields, sourceTableScheme.Fields, calculationTableScheme.Fields) :
                    conditionTranslator.IsValidExpression(properties.DestinationTableCondition, destinationTableScheme.Fields, sourceTableScheme.Fields);
                if (error == null)
                    error = IsConditionAggregtationValid(properties.DestinationTableCondition);
                if (error != null)
                {
                    error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = QueryPart.DestinationTable });
                    return error;
                }
            }

            // Each destination value is checked according to where its value comes from, and the
            // first error found is returned. Value types without a case are skipped by the
            // continue.
            foreach (var item in properties.DestinationValues)
            {
                // destianionField is matched by Order. The destination field's type and format
                // govern every comparison below.
                var destianionField = destinationTableScheme.Fields.FirstOrDefault(p => p.Order == item.DestinationField);
                switch (item.CalculationValueType)
                {
                    case CalculationValueType.SourceTableField:

                        // The destination field is the first argument, so its DataType decides how
                        // the source field is compared.
                        var sourceField = sourceTableScheme.Fields.FirstOrDefault(p => p.Order == item.SourceField);
                        error = ValidateFieldFormatCompatibility(destianionField, sourceField);
                        break;
                    case CalculationValueType.CalculationTableField:
                        // Without a calculation table, a CalculationTableField entry has nothing
                        // to compare against and leaves error unchanged.
                        if (calculationTableScheme != null)
                        {
                            var calculationField = calculationTableScheme.Fields.FirstOrDefault(p => p.Order == item.CalculationTableField);
                            error = ValidateFieldFormatCompatibility(destianionField, calculationField);
                        }
                        break;
                    case CalculationValueType.Value:
                        // A literal value must parse according to the destination field's type and
                        // format.
                        error = ValidateAssignedValue(destianionField, item.Value);
                        break;
                    default:
                        continue;
                }

                if (error != null)
                    return error;
            }

            // The destination-key check runs only after every condition and destination value has
            // passed.
            return ValidateAggregationDestinationKeys(properties, destinationTableScheme);
        }

        /// <summary>
        /// validate that no destination key takes a substring of its value
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="destinationTableScheme"></param>
        /// <returns></returns>
        private ErrorMessage ValidateAggregationDestinationKeys(AggregationDocumentProprties properties, TableViewModel destinationTableScheme)
        {
            // Null or empty keys mean there is nothing to check.
            if (properties.DestinationKeys == null || !CollectionHelpers.HasItems(properties.DestinationKeys))
                return null;

            var error = new ErrorMessage();
            foreach (var key in properties.DestinationKeys)
            {
                // A positive ValueFrom or ValueTo means only part of the value is taken, which a
                // key field may not do. For example, ValueFrom 2 on a key field fails. A key with
                // no matching destination value passes.
                var destinationValue = properties.DestinationValues.FirstOrDefault(p => p.DestinationField == key);
                if (destinationValue != null && (destinationValue.ValueFrom > 0 || destinationValue.ValueTo > 0))
                {
                    error.Code = ErrorCodes.SubstringOfDestinationKeyIsInvalid;
                    // The ?. operator yields a null name when the key order has no field in the
                    // destination scheme.
                    error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.QueryPart, Value = destinationTableScheme.Fields.FirstOrDefault(p => p.Order == key)?.FieldName });
                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// validate colum assignment
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        private ErrorMessage ValidateFieldFormatCompatibility(FieldViewModel source, FieldViewModel destination)
        {
            var error = new ErrorMessage();
            // Only Date, Bool, Money and Boolean are compared. A field of any other DataType
            // returns null here without comparison.
            switch (source.DataType)
            {
                case DataType.Date:
                    // For dates, only the calendar family is compared, by whether the format
                    // starts with the Persian sign. Two Persian formats with different layouts
                    // pass.
                    if (source.DataFormat.StartsWith(QueryPart.PersainDateTimeSign))
                    {
                        if (!destination.DataFormat.StartsWith(QueryPart.PersainDateTimeSign))
                            error.Code = ErrorCodes.AssignedFieldFormatMustBePersianDate;
                    }
                    else
                    {
                        if (destination.DataFormat.StartsWith(QueryPart.PersainDateTimeSign))
                            error.Code = ErrorCodes.AssignedFieldFormatMustBeGregorianDate;
                    }
                    break;
                case DataType.Bool:
                case DataType.Money:
                    // Bool and Money need identical formats once surrounding whitespace is
                    // trimmed. For example, "#,##0 " and "#,##0" match.
                    if (source.DataFormat.Trim() != destination.DataFormat.Trim())
                        error.Code = ErrorCodes.AssignedFieldFormatMisMatch;
                    break;
                case DataType.Boolean:
                    // Boolean compares the two sets of DataFormats values in both directions, so
                    // order and duplicates do not matter. {yes,no} against {no,yes} passes, while
                    // {yes,no} against {yes} fails.
                    var sourceFormats = source.DataFormats.Select(p => p.Value).ToList();
                    var destinationFormats = destination.DataFormats.Select(p => p.Value).ToList();
                    if (sourceFormats.Any(p => !destinationFormats.Contains(p)) || destinationFormats.Any(p => !sourceFormats.Contains(p)))
                        error.Code = ErrorCodes.AssignedFieldFormatMisMatch;
                    else
                    {
                        var sourceKeys = source.DataFormats.Select(p => p.Value).ToList();
                        var destinationKeys = destination.DataFormats.Select(p => p.Value).ToList();
                        if (sourceKeys.Any(p => !destinationKeys.Contains(p)) || destinationKeys.Any(p => !sourceKeys.Contains(p)))
                            error.Code = ErrorCodes.AssignedFieldFormatMisMatch;
                    }
                    break;
            }

            // An empty Code means no mismatch. A returned error always carries the first
            // parameter's field name.
            if (string.IsNullOrEmpty(error.Code))
                return null;

            error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.Field, Value = source.FieldName });
            return error;
        }

        /// <summary>
        /// validate assigned type to a schme column
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private ErrorMessage ValidateAssignedValue(FieldViewModel field, object value)
        {
            var error = new ErrorMessage();
            // Each case checks value.ToString(). A DataType without a case is accepted.
            switch (field.DataType)
            {
                case DataType.Number:
                    // The value must parse as a long, and that parsed number's text must match
                    // IntNumberPattern. Text such as "12.5", or a number outside the range of
                    // long, fails the parse.
                    if (!(long.TryParse(value.ToString(), out var intResult) && System.Text.RegularExpressions.Regex.IsMatch(intResult.ToString(), Domino.CommonResource.Patterns.GeneralPatterns.IntNumberPattern)))
                        error.Code = ErrorCodes.AssignedValueMustBeInt;
                    break;
                case DataType.String:
                    // A string of 255 characters or more is rejected, while one of 254 characters
                    // passes.
                    if (value.ToString().Length >= 255)
                        error.Code = ErrorCodes.AssignedValueIsTooLong;
                    break;
                case DataType.Float:
                    // double.TryParse uses the current culture, so the decimal separator it
                    // accepts follows that culture.
                    if (!double.TryParse(value.ToString(), out _))
                        error.Code = ErrorCodes.AssignedValueMustBeDouble;
                    break;
                case DataType.Money:
                    // When the field's money format matches IntMoneyFormat, the value must be a
                    // decimal that also matches IntNumberPattern. Otherwise it must match
                    // NumberPattern.
                    if (System.Text.RegularExpressions.Regex.IsMatch(field.DataFormat, Domino.CommonResource.Patterns.DynamicTablesPatterns.IntMoneyFormat))
                    {
                        if (!(decimal.TryParse(value.ToString(), out _) &&
                              System.Text.RegularExpressions.Regex.IsMatch(value.ToString(), Domino.CommonResource.Patterns.GeneralPatterns.IntNumberPattern)))
                            error.Code = ErrorCodes.AssignedValueMustBePriceWithoutDecimal;
                    }
                    else if (!(decimal.TryParse(value.ToString(), out _) &&
                          (System.Text.RegularExpressions.Regex.IsMatch(value.ToString(), Domino.CommonResource.Patterns.GeneralPatterns.NumberPattern))))
                        error.Code = ErrorCodes.AssignedValueMustBePrice;
                    break;
                case DataType.Date:
                    // The format's leading Persian sign decides whether the value is checked as a
                    // Persian or a Gregorian date.
                    if (field.DataFormat.StartsWith(QueryPart.PersainDateTimeSign))
                    {
                        if (!(conditionTranslator.IsValidPersainDate(value.ToString())))
                            error.Code = ErrorCodes.AssignedValueMustBePersianDate;
                    }
                    else if (!(conditionTranslator.IsValidGregorianDate(value.ToString())))
                        error.Code = ErrorCodes.AssignedValueMustBeGregorianDate;

                    // The layout check runs only after the calendar check passed, so at most one
                    // date code is set.
                    if (string.IsNullOrEmpty(error.Code))
                    {
                        // The field format is turned into a regular expression. The Persian date,
                        // year and month tokens are replaced with QueryPart.GregorianDate, and for
                        // Persian formats the leading sign is removed.
                        var format = field.DataFormat.Replace(QueryPart.PersainDate, QueryPart.GregorianDate).Replace(QueryPart.PersainYear, QueryPart.GregorianDate).
                               Replace(QueryPart.PersainMonth, QueryPart.GregorianDate);
                        format = field.DataFormat.StartsWith(QueryPart.PersainDateTimeSign) ? format.Replace(QueryPart.PersainDateTimeSign, string.Empty) : format;
                        // Regex.IsMatch looks for a match anywhere in the value unless the pattern
                        // itself is anchored.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(value.ToString(), format))
                        {
                            error.Code = ErrorCodes.InputDateNotCompatibleWithFormat;
                            error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.Format, Value = field.DataFormat });
                        }
                    }

                    break;
                case DataType.Bool:
                    // For Bool, DataFormat is a '|'-separated list of allowed literals, compared
                    // case-sensitively. For example, "Yes|No" accepts "Yes" but not "yes".
                    if (!field.DataFormat.Split('|').Contains(value.ToString()))
                    {
                        error.Code = ErrorCodes.AssignedValueMustBeCompatibleWithFormat;
                        error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.Format, Value = field.DataFormat });
                    }
                    break;
                case DataType.Boolean:
                    // The value is lowercased before the comparison, so a DataFormats entry that
                    // contains uppercase letters can never match.
                    if (!field.DataFormats.Select(p => p.Value).Contains(value.ToString().ToLower()))
                    {
                        error.Code = ErrorCodes.AssignedValueMustBeCompatibleWithFormat;
                        error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.Format, Value = string.Join(QueryPart.SeperatorComma, field.DataFormats.Select(p => p.Value)) });
                    }
                    break;
            }

            // The field name is added after any Format key that a case has already placed on the
            // error.
            if (string.IsNullOrEmpty(error.Code))
                return null;

            error.KeyValues.Add(new KeyValuePair() { Key = KeyValuesConstants.Field, Value = field.FieldName });
            return error;
        }

        #endregion


        #endregion
    }
}
