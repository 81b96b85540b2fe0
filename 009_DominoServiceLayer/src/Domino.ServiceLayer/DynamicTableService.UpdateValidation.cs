/*
 * Checks whether a table-definition update may be applied, and returns a list of error messages
 * that is empty when it can. ValidateBeforeUpdate runs the model validator and then a fixed series
 * of checks, stopping at the first failure, so the list never holds more than one error of its
 * own. Old and new fields are paired by their Order value, not by name. The checks are: the old
 * table must exist; primary fields must not be removed or retyped; repository tables must not gain
 * columns; type and format must not change once documents exist; and field changes must not
 * conflict with stored records or index limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.DataLayer;
using Domino.DomainClasses.BaseModels;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.Security;
using Domino.Utility;
using Domino.ViewModels;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using ExcelDataReader;
using FluentValidation;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using Newtonsoft.Json;


namespace Domino.ServiceLayer
{
    public partial class DynamicTableService:BaseMongoStoredService, IDynamicTableService
    {

        public List<ErrorMessage> ValidateBeforeUpdate(TableViewModel model, Table oldTable )
        {
            // Results from the model validator are returned unchanged. None of the table-specific
            // checks below run until the model itself is valid.
            var validationResult = validationService.Validate(model);

            if (CollectionHelpers.HasItems(validationResult))
            {
                return validationResult;
            }

            var validationErrors = new List<ErrorMessage>();
            // A single ErrorMessage is shared by every branch below. This works because each
            // branch sets its code and returns at once, so two codes are never written into the
            // same instance.
            var errorCode = new ErrorMessage();

            if (oldTable == null)
            {
                validationErrors.Add(new ErrorMessage()
                {
                    Code = ErrorCodes.RecordNotFound
                });
                return validationErrors;
            }

            // Removal is checked before retyping. A primary field that has vanished from the new
            // model cannot also be reported as changed.
            var missingPrimaryRecord = FindRemovedPrimaryField(oldTable, model);

            if (missingPrimaryRecord != null)
            {
                errorCode.Code = ErrorCodes.DeletePrimaryFieldsNotPossible;

                errorCode.KeyValues.Add(new KeyValuePair()
                {
                    Key = MessageParams.FieldName,
                    Value = missingPrimaryRecord.Name
                });
                validationErrors.Add(errorCode);
                return validationErrors;
            }

            var primaryType = FindChangedPrimaryField(oldTable, model);

            if (primaryType != null)
            {

                errorCode.Code = ErrorCodes.UpdatePrimaryFieldsNotPossible;

                errorCode.KeyValues.Add(new KeyValuePair()
                {
                    Key = MessageParams.FieldName,
                    Value = primaryType.Name
                });
                validationErrors.Add(errorCode);
                return validationErrors;
            }

            // A new column is any incoming field whose Order is absent from the old table. For
            // example, old orders {1,2,3} and a new field with Order 4 make this true.
            bool isAddColumnToRepository =
                model.Fields.Any(f => !oldTable.Fields.Select(old => old.Order).Contains(f.Order));
            if (oldTable.TableRole == DynamicTableRole.RepositoryPos && isAddColumnToRepository )
            {
                errorCode.Code = ErrorCodes.AddColumnToAccountRepositoryNotPossible;
                validationErrors.Add(errorCode);
                return validationErrors;
            }

         

            // This is computed before the query below, but the query runs first in the condition.
            // The document check decides whether a type or format change matters at all.
            bool fieldChanged = HasIncompatibleFieldChanges(oldTable, model); 
            if (HasDocumentsForPeriod(oldTable.Code, model.PeriodId, model.ReferencePeriodId) && fieldChanged)
            {
                errorCode.Code = ErrorCodes.EditTypeOrFormatNotPossible;
                validationErrors.Add(errorCode);
                return validationErrors;
            }


            // Only non-primary fields are collected here. Primary-field changes on tables whose
            // role is not NormalTable were already rejected above.
            var editedFields = GetChangedFields(oldTable, model);


            // The null test is redundant with GetChangedFields, which always returns a list, but
            // it guards against that helper changing.
            if (editedFields!=null && CollectionHelpers.HasItems(editedFields))

            {
                var editValidationResult = CheckDeleteFieldConflicts(model.Id, model.PeriodId, model.ReferencePeriodId,
                    editedFields);

                if (editValidationResult != null)
                {
                    validationErrors.Add(editValidationResult);
                    return validationErrors;
                }
            }




            var targetFields = GetMatchingTableFields(oldTable, model);

            if (targetFields != null && CollectionHelpers.HasItems(targetFields))

            {

                // The same conflict check used for edited fields runs again here on the matching
                // target fields. The two kinds of change therefore share one stored-record scan
                // routine and one error code.
                var deleteValidationResult = CheckDeleteFieldConflicts(model.Id, model.PeriodId, model.ReferencePeriodId,
                    targetFields);

                if (deleteValidationResult != null)
                {
                    validationErrors.Add(deleteValidationResult);
                    return validationErrors;
                }


                // Gathers the old-table fields whose Order equals some target field's Order. These
                // are the fields checked for record conditions.
                var childTableFields = new List<Field>();

                foreach (var field in targetFields)
                {
                    childTableFields.AddRange(oldTable.Fields.Where(f=> f.Order == field.Order).ToList());
                }

                if (CollectionHelpers.HasItems(childTableFields))
                {
                    var childTableValidate = CheckDeleteFieldConditions(model.Id, model.PeriodId,
                        model.ReferencePeriodId, targetFields, childTableFields.Distinct().ToList());

                    if (childTableValidate != null)
                    {
                        validationErrors.Add(childTableValidate);
                        return validationErrors;
                    }
                }
            }

        

            // Item1 is a flag that turns the index-limit check on, and Item2 is the data handed to
            // it.
            var changedTableFields = CompareFieldChanges(oldTable, model, model.ReferencePeriodId, model.PeriodId);


            if (changedTableFields.Item1)
            {
                var relationValidate = ValidateIndexLimit( oldTable.Code ,model.PeriodId, model.ReferencePeriodId, changedTableFields.Item2);
                if (relationValidate != null)
                {
                    validationErrors.Add(relationValidate);
                    return validationErrors;
                }
            }


            // Reaching here with an empty list means every check passed.
            return validationErrors;
        }

        /// <summary>
        /// Returns the first primary field of the old table that has no field with the same Order
        /// in the new model. Tables with role NormalTable are skipped, so their primaries may be
        /// dropped. For example, if the old primaries have Order 1 and 3 and the new model has
        /// orders 1, 2 and 4, the Order 3 field is returned.
        /// </summary>
        private Field FindRemovedPrimaryField(Table oldTable, TableViewModel model)
        {
            if (oldTable.TableRole == DynamicTableRole.NormalTable)
            {
                return null;
            }

            var neededPrimaries = oldTable.Fields.Where(f => f.Primary).ToList();


            foreach (var requiredField in neededPrimaries)
            {
                // The cast requires the incoming model to be a TableAddModel at runtime, otherwise
                // it throws InvalidCastException. The same holds in the helpers below.
                var similarFiledInNew =
                    ((TableAddModel)model).Fields.FirstOrDefault(f => f.Order == requiredField.Order);

                if (similarFiledInNew == null)
                {
                    return requiredField;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first old primary field whose counterpart with the same Order differs in
        /// data type, trimmed format, Boolean format set, or Index. Fields absent from the new
        /// model are ignored here because FindRemovedPrimaryField already covers them.
        /// </summary>
        private Field FindChangedPrimaryField(Table oldTable, TableViewModel model)
        {
            if (oldTable.TableRole == DynamicTableRole.NormalTable)
            {
                return null;
            }

            var primaryFields = oldTable.Fields.Where(f => f.Primary).ToList();


            foreach (var field in primaryFields)
            {


                var similarFiledInNew = ((TableAddModel)model).Fields.FirstOrDefault(f => f.Order == field.Order);

                if (similarFiledInNew != null)
                {
                    if (similarFiledInNew.DataType != field.DataType)
                    {
                        return field;
                    }

                    if (similarFiledInNew.DataType == DataType.Money ||
                        similarFiledInNew.DataType == DataType.Numeric ||
                        similarFiledInNew.DataType == DataType.Date)
                    {
                        // SetDefaultFormat runs on the incoming field before the comparison. Any
                        // change it makes stays on the caller's model after validation.
                        similarFiledInNew.SetDefaultFormat();

                        if (similarFiledInNew.DataFormat.Trim() != field.DataFormat.Trim())
                        {
                            return field;
                        }
                    }

                    if (similarFiledInNew.DataType == DataType.Boolean)
                    {
                        // Boolean formats are compared as sets, using Except in both directions,
                        // first on Text and then on Value. Order and duplicates are ignored, so
                        // old {"Yes","No"} matches new {"No","Yes"}, but adding "Maybe" is a
                        // difference.
                        var fieldFormats = field.DataFormats.Select(f => f.Text).ToList();
                        var similarFiledInNewFormats = similarFiledInNew.DataFormats.Select(f => f.Text).ToList();

                        if (similarFiledInNewFormats.Except(fieldFormats).Any() ||
                            fieldFormats.Except(similarFiledInNewFormats).Any())
                        {
                            return field;
                        }

                        var fieldFormatValues = field.DataFormats.Select(f => f.Value).ToList();
                        var similarFiledInNewFormatsValues =
                            similarFiledInNew.DataFormats.Select(f => f.Value).ToList();

                        if (fieldFormatValues.Except(similarFiledInNewFormatsValues).Any() ||
                            similarFiledInNewFormatsValues.Except(fieldFormatValues).Any())
                        {
                            return field;
                        }
                    }

                    // Index is compared only for primary fields. HasIncompatibleFieldChanges and
                    // GetChangedFields do not look at it.
                    if (similarFiledInNew.Index != field.Index)
                    {
                        return field;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Works like FindChangedPrimaryField but covers every old field regardless of table role
        /// and ignores Index. It returns true on the first type, trimmed-format or Boolean-format
        /// difference.
        /// </summary>
        private bool HasIncompatibleFieldChanges(Table oldTable, TableViewModel model)
        {
            var oldFields = oldTable.Fields;

            foreach (var field in oldFields)
            {
                var similarFiledInNew = ((TableAddModel)model).Fields.FirstOrDefault(f => f.Order == field.Order);

                if (similarFiledInNew != null)
                {
                    if (similarFiledInNew.DataType != field.DataType)
                    {
                        return true;
                    }

                    if (similarFiledInNew.DataType == DataType.Money ||
                        similarFiledInNew.DataType == DataType.Numeric ||
                        similarFiledInNew.DataType == DataType.Date)
                    {
                        similarFiledInNew.SetDefaultFormat();

                        if (similarFiledInNew.DataFormat.Trim() != field.DataFormat.Trim())
                        {
                            return true;
                        }
                    }

                    if (similarFiledInNew.DataType == DataType.Boolean)
                    {
                        var fieldFormats = field.DataFormats.Select(f => f.Text).ToList();
                        var similarFiledInNewFormats = similarFiledInNew.DataFormats.Select(f => f.Text).ToList();

                        if (similarFiledInNewFormats.Except(fieldFormats).Any() ||
                            fieldFormats.Except(similarFiledInNewFormats).Any())
                        {
                            return true;
                        }

                        var fieldFormatValues = field.DataFormats.Select(f => f.Value).ToList();
                        var similarFiledInNewFormatsValues =
                            similarFiledInNew.DataFormats.Select(f => f.Value).ToList();

                        if (fieldFormatValues.Except(similarFiledInNewFormatsValues).Any() ||
                            similarFiledInNewFormatsValues.Except(fieldFormatValues).Any())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        private bool HasDocumentsForPeriod(int tableId, int periodId, int referencePeriodId)
        {
            // Any() on the queryable sends an existence query for the period's collection, so no
            // documents are loaded. The parameter is named tableId, but the caller passes the
            // table's Code.
            return GetDynamicCollection(tableId, periodId, referencePeriodId).AsQueryable().Any();
        }

        /// <summary>
        /// Collects non-primary old fields whose counterpart with the same Order differs in type or
        /// format. Unlike the two checks above, it keeps looking instead of stopping at the first
        /// difference.
        /// </summary>
        private List<Field> GetChangedFields(Table oldTable, TableViewModel model)
        {
            var fields = new List<Field>();

            foreach (var field in oldTable.Fields.Where(f=>!f.Primary))
            {
                var similarFiledInNew = ((TableAddModel)model).Fields.FirstOrDefault(f => f.Order == field.Order);

                if (similarFiledInNew != null)
                {

                // A type change does not end the checks. If the new type is Money, Numeric or
                // Date, the format test below can add the same field a second time, and Distinct
                // at the end removes that repeat.
                if (similarFiledInNew.DataType != field.DataType)
                {
                    fields.Add(field);
                }

                if (similarFiledInNew.DataType == DataType.Money ||
                    similarFiledInNew.DataType == DataType.Numeric ||
                    similarFiledInNew.DataType == DataType.Date)
                {
                    similarFiledInNew.SetDefaultFormat();

                    // Unlike the other two comparisons, formats here are compared without Trim. A
                    // difference only in surrounding spaces therefore counts as a change.
                    if (similarFiledInNew.DataFormat != field.DataFormat)
                    {
                        fields.Add(field);
                    }
                }

                if (similarFiledInNew.DataType == DataType.Boolean)
                {
                    var fieldFormats = field.DataFormats.Select(f => f.Text).ToList();
                    var similarFiledInNewFormats = similarFiledInNew.DataFormats.Select(f => f.Text).ToList();

                    if (similarFiledInNewFormats.Except(fieldFormats).Any() ||
                        fieldFormats.Except(similarFiledInNewFormats).Any()
                       )
                    {
                        fields.Add(field);
                    }else                    {
                        var fieldFormatValues = field.DataFormats.Select(f => f.Value).ToList();
                        var similarFiledInNewFormatsValues =
                            similarFiledInNew.DataFormats.Select(f => f.Value).ToList();

                        if (
                            fieldFormatValues.Except(similarFiledInNewFormatsValues).Any() ||
                            similarFiledInNewFormatsValues.Except(fieldFormatValues).Any()
                            )
                        {
                            fields.Add(field);
                        }
                    }
                }
                }
            }

            return fields.Distinct().ToList();
        }


        /// <summary>
        /// Scans the stored records for the table and periods and returns an error for the first
        /// record that ResolveFieldOrder ties to one of the given fields. It returns null when
        /// there are no records or no record conflicts.
        /// </summary>
        private ErrorMessage CheckDeleteFieldConflicts(string tableId, int periodId, int referencePeriodId, List<Field> editedFields)
        {
            var errorCode = new ErrorMessage();
            var optionDocuments = GetRecordsData(tableId, periodId,referencePeriodId);

            if (!CollectionHelpers.HasItems(optionDocuments))
            {
                return null;
            }

            foreach (var optionRecord in optionDocuments)
            {
                var fieldCode = ResolveFieldOrder(optionRecord, tableId, editedFields);
                // ResolveFieldOrder returns 0 for no conflict. Any other value is treated as the
                // Order of the conflicting field.
                if (fieldCode != 0)
                {
                    errorCode.Code = ErrorCodes.EditTypeOrFormatAndDeleteFieldNotPossible;

                    errorCode.KeyValues.Add(new KeyValuePair() { Key = MessageParams.RecordTitle, Value = optionRecord.Title });
                    // The field name is looked up by that Order. If no given field has it, the
                    // null-conditional leaves the value null instead of throwing.
                    errorCode.KeyValues.Add(new KeyValuePair() { Key = MessageParams.FieldName, Value = editedFields.FirstOrDefault(f => f.Order == fieldCode)?.Name });
                    return errorCode;
                }
            }

            return null;
        }

        #region relationChange

        /// <summary>
        /// Has the same shape as CheckDeleteFieldConflicts, but the roles of the two lists are
        /// split. Records are resolved against targetFields, the old-table fields, while the
        /// reported name comes from fields, the incoming matches. It reports the conditions error
        /// code instead.
        /// </summary>
        private ErrorMessage CheckDeleteFieldConditions(string tableId, int periodId, int referencePeriodId, List<Field> fields, List<Field> targetFields)
        {
            var errorCode = new ErrorMessage();
            var optionDocuments = GetRecordsData(tableId, periodId, referencePeriodId);

            if (!CollectionHelpers.HasItems(optionDocuments))
            {
                return null;
            }

            foreach (var optionRecord in optionDocuments)
            {
                var fieldCode = ResolveFieldOrder(optionRecord, tableId, targetFields);
                if (fieldCode != 0)
                {
                    errorCode.Code = ErrorCodes.DeleteFieldNotPossibleDueToInvalidConditions;

                    errorCode.KeyValues.Add(new KeyValuePair() { Key = MessageParams.RecordTitle, Value = optionRecord.Title });
                    // Any Order returned from targetFields is looked up in fields. This works
                    // because the caller built targetFields from old fields that share an Order
                    // with an entry in fields.
                    errorCode.KeyValues.Add(new KeyValuePair() { Key = MessageParams.FieldName, Value = fields.FirstOrDefault(f => f.Order == fieldCode)?.Name });
                    return errorCode;
                }
            }

            return null;

        }

        #endregion

    }
}
