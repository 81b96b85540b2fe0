/*
 * Creates, validates, updates, deletes and reorders dynamic documents stored in MongoDB
 * collections that are chosen by reference period, with each query also filtered by period id.
 * Validation runs before writes. ValidateSourceTableCondition and ValidateDeleteCostProperties
 * check conditions and field mappings against the source table's scheme, and ValidateBeforeUpdate
 * checks that the record exists, that the model is valid and that the code is unique. Priority
 * helpers shift the other documents' priorities around a create, update or delete.
 * ReformatDocumentFormulas is a batch pass that rewrites stored computational formulas across
 * every reference period.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Constants;
using Domino.Utility.Extensions;
using Domino.CommonResource.Enums.TableEnums;
using Domino.CommonResource;
using System.Web;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        /// <summary>
        /// Returns null when there is no condition or the condition parses against the source
        /// table's fields. Otherwise it returns the translator's error, tagged with a key that
        /// marks the condition as the failing part.
        /// </summary>
        ErrorMessage ValidateSourceTableCondition(DynamicDocumentAddModel model)
        {

            var documentProperties = model.ColumnProperties();

            if (string.IsNullOrEmpty(documentProperties.SourceTableCondition))
            {
                return null;
            }

            // The scheme is resolved per period and reference period, so the same table id can
            // expose different fields in different periods.
            var tableViewModel =
                tableService.FindScheme(documentProperties.SourceTableId, model.PeriodId, model.ReferencePeriodId);

            var validationResult =
                conditionTranslator.IsValidExpression(documentProperties.SourceTableCondition, tableViewModel.Fields);

            if (validationResult == null)
            {
                return null;
            }

            validationResult.KeyValues.Add(new KeyValuePair
            {
                Key = ErrorCodes.Messages.ERRORS_ON_WHICH_FIELD_CODE,
                Value = ErrorCodes.Messages.ERROR_ON_CONDITION
            });

            return validationResult;
        }

        ErrorMessage ValidateDeleteCostProperties(DynamicDocumentAddModel model)
        {

            // The scheme is loaded up front because both the condition check and the field-mapping
            // loop below need its fields.
            var deleteDestinationProperties = model.DeleteCostProperties();


            var tableViewModel =
                tableService.FindScheme(deleteDestinationProperties.SourceTableId, model.PeriodId, model.ReferencePeriodId);


            if (!string.IsNullOrEmpty(deleteDestinationProperties.SourceTableCondition))
            {
                // The aggregation check runs only if the expression is valid, because `??` stops
                // at the first non-null error.
                var validationResult =
                    conditionTranslator.IsValidExpression(deleteDestinationProperties.SourceTableCondition, tableViewModel.Fields) ??
                    IsConditionAggregtationValid(deleteDestinationProperties.SourceTableCondition);

                if (validationResult != null)
                {
                    validationResult.KeyValues.Add(new KeyValuePair
                    {
                        Key = ErrorCodes.Messages.ERRORS_ON_WHICH_FIELD_CODE,
                        Value = ErrorCodes.Messages.ERROR_ON_CONDITION
                    });

                    return validationResult;
                }

            }



            // Returns on the first mapping whose formats differ, so at most one mismatch error is
            // reported.
            foreach (var deleteDestinationValue in deleteDestinationProperties.DestinationValues)
            {
                // A field assigned to itself cannot have a format mismatch, so it is skipped.
                if (deleteDestinationValue.SourceFieldOrder == deleteDestinationValue.DestinationFieldOrder)
                {
                    continue;
                }


                var sourceField = tableViewModel.Fields.FirstOrDefault(f => f.Order == deleteDestinationValue.SourceFieldOrder);
                var destinationField = tableViewModel.Fields.FirstOrDefault(f => f.Order == deleteDestinationValue.DestinationFieldOrder);

                // Only Numeric, Uniqueidentifier, Date and Text destinations are checked; mappings
                // to any other data type pass without comparison.
                switch (destinationField.DataType)
                {
                    case DataType.Numeric:
                    case DataType.Uniqueidentifier:
                    case DataType.Date:
                        // For these types, formats must be exactly equal. For example, two Date
                        // fields with different DataFormat values are rejected, and the error
                        // names the destination field.
                        if (sourceField.DataFormat != destinationField.DataFormat)
                        {
                            return new ErrorMessage
                            {
                                Code = ErrorCodes.AssignedFieldFormatMisMatch,
                                KeyValues =
                                {
                                    new KeyValuePair
                                    {
                                        Key = ErrorCodes.Messages.ERROR_INFO,
                                        Value = destinationField.FieldName
                                    }
                                }
                            };
                        }
                        break;

                    case DataType.Text:

                        var sourceFormatsTitle = sourceField.DataFormats.Select(d => d.Text).ToList();
                        var destinationFormatsTitles = destinationField.DataFormats.Select(d => d.Text).ToList();

                        // Checks set equality of the format texts in both directions, ignoring
                        // order and duplicates. For example, {A,B} against {B,A} passes, but {A}
                        // against {A,B} fails on the second test.
                        if (sourceFormatsTitle.Any(s => !destinationFormatsTitles.Contains(s))
                            || destinationFormatsTitles.Any(d => !sourceFormatsTitle.Contains(d)))
                        {
                            return new ErrorMessage
                            {
                                Code = ErrorCodes.AssignedFieldFormatMisMatch,
                                KeyValues =
                                {
                                    new KeyValuePair
                                    {
                                        Key = ErrorCodes.Messages.ERROR_INFO,
                                        Value = destinationField.FieldName
                                    }
                                }
                            };
                        }



                        var sourceFormatsCaption = sourceField.DataFormats.Select(d => d.Text.ToString()).ToList();
                        var destinationFormatsCaptions = destinationField.DataFormats.Select(d => d.Text.ToString()).ToList();

                        if (sourceFormatsCaption.Any(s => !destinationFormatsCaptions.Contains(s))
                            || destinationFormatsCaptions.Any(d => !sourceFormatsCaption.Contains(d)))
                        {
                            return new ErrorMessage
                            {
                                Code = ErrorCodes.AssignedFieldFormatMisMatch,
                                KeyValues =
                                {
                                    new KeyValuePair
                                    {
                                        Key = ErrorCodes.Messages.ERROR_INFO,
                                        Value = destinationField.FieldName
                                    }
                                }
                            };
                        }

                        break;
                }
            }

            return null;
        }


        /// <summary>
        /// Inserts a new draft document into the collection for its reference period. The returned
        /// view model is flagged Added.
        /// </summary>
        public DynamicDocumentViewModel CreateDocument(DynamicDocumentAddModel model)
        {


            var document = _mapper.Map<DynamicDocument>(model);
            // The properties object comes from GetRightProperties rather than from the mapper, so
            // the stored properties match the document type.
            document.DocumentProperties = model.GetRightProperties();
            document.StateType = StateType.Draft;
            document.TimeCreated = DateTime.Now;
            // A Code of 0 means no code was supplied, so a random code that is not already taken
            // is generated for this period pair and document type.
            document.Code = document.Code != 0 ? document.Code : GenerateUniqueCode(model.PeriodId, model.ReferencePeriodId, model.DynamicDocumentType);

            var mongoCollection = getCollection(model.ReferencePeriodId);
            mongoCollection.InsertOne(document);
            var viewModel = _mapper.Map<DynamicDocumentViewModel>(document);
            viewModel.Added = true;

            return viewModel;
        }


        /// <summary>
        /// Keeps drawing codes until IsRepetitiveCode returns true. ValidateBeforeUpdate also
        /// treats true as meaning the code is free. The empty id means no existing document is
        /// excluded from the check. The loop has no attempt limit.
        /// </summary>
        private int GenerateUniqueCode(int periodId, int referencePeriodId, DynamicDocumentType dynamicDocumentType)
        {
            var code = GetCodeBase(dynamicDocumentType);

            //findout that code is repetitive or not
            var isRepetitive = IsRepetitiveCode(periodId, referencePeriodId, string.Empty, code);
            while (!isRepetitive)
            {
                code = GetCodeBase(dynamicDocumentType);
                isRepetitive = IsRepetitiveCode(periodId, referencePeriodId, string.Empty, code);
            }

            return code;
        }

        /// <summary>
        /// Builds a code as a per-type base plus a random three-digit suffix. For example, Cost
        /// gives 14000 + 437 = 14437. Random.Next has an exclusive upper bound, so suffixes range
        /// from 100 to 998. Types not listed start from 0, so their codes fall between 100 and 998.
        /// </summary>
        private int GetCodeBase(DynamicDocumentType dynamicDocumentType)
        {
            int startNumber = 0;

            switch (dynamicDocumentType)
            {
                case DynamicDocumentType.BudgetLimitation:
                    startNumber = 10000;
                    break;
                case DynamicDocumentType.BudgetDefinition:
                    startNumber = 11000;
                    break;
                case DynamicDocumentType.AccountingPeriodOpening:
                    startNumber = 12000;
                    break;
                case DynamicDocumentType.AccountingPeriodClosing:
                    startNumber = 13000;
                    break;
                case DynamicDocumentType.Cost:
                    startNumber = 14000;
                    break;
                case DynamicDocumentType.Income:
                    startNumber = 15000;
                    break;
            }

            var lastNumber = new Random().Next(100, 999);

            return startNumber + lastNumber;
        }

        /// <summary>
        /// Runs checks in order and stops at the first stage that fails: a missing document gives
        /// only RecordNotFound, then ValidateDocument errors are returned as they are, and then the
        /// code's uniqueness is checked. An empty list means the update may proceed.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeUpdate(DynamicDocumentViewModel model, DynamicDocument document)
        {

            var errorMessages = new List<ErrorMessage>();
            if (document == null)
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RecordNotFound,
                });
                return errorMessages;
            }

            errorMessages = ValidateDocument(model);
            if (errorMessages.Any())
            {
                return errorMessages;
            }

            // A code of 0 skips the uniqueness check.
            if (model.Code == 0)
            {
                return errorMessages;
            }

            // The model's own id is passed so the document's current code is not counted as a
            // repeat of itself.
            var isRepetitiveCode = IsRepetitiveCode(model.PeriodId, model.ReferencePeriodId, model.Id, model.Code);
            if (!isRepetitiveCode)
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = Domino.CommonResource.Constants.ErrorCodes.RepeatedCodeFound,
                });

                return errorMessages;
            }

            return errorMessages;
        }

        /// <summary>
        /// Copies only the editable fields onto the loaded document; other stored fields such as
        /// StateType and TimeCreated are kept. A null FolderId is stored as 0.
        /// </summary>
        public DynamicDocumentViewModel UpdateDocument(DynamicDocumentViewModel model, DynamicDocument document)
        {
            document.Title = model.Title;
            document.Description = model.Description;
            document.DocumentProperties = model.GetRightProperties();
            document.FolderId = model.FolderId.GetValueOrDefault();
            document.Code = model.Code;
            document.Priority = model.Priority;


            var mongoCollection = getCollection(model.ReferencePeriodId);
            // The filter also requires the period to match. If no record matches, nothing is
            // written, but the mapped view model is still returned.
            mongoCollection.ReplaceOne(t => t.Id == document.Id && t.PeriodId == model.PeriodId, document);
            var viewModel = _mapper.Map<DynamicDocumentViewModel>(document);
            return viewModel;
        }

        public void Delete(string id, int periodId, int referencePeriodId)
        {

            var mongoCollection = getCollection(referencePeriodId);
            // The id is parsed as an ObjectId, so a string that is not a valid ObjectId makes the
            // parse throw before anything is deleted.
            mongoCollection.DeleteOne(d => d.Id == ObjectId.Parse(id) && d.PeriodId == periodId);
        }

        public int GetLastPriority(int periodId, int referencePeriodId)
        {
            // Uses the two-argument getCollection, whereas the rearrange methods use the
            // one-argument form with an explicit period filter.
            return GetLastPriority<DynamicDocument>(getCollection(referencePeriodId, periodId));
        }

        /// <summary>
        /// Makes room for a new document at the given priority within one period, and returns the
        /// documents whose priority changed as view models.
        /// </summary>
        public List<DynamicDocumentViewModel> RearrangePrioritiesBeforeCreate(int referencePeriodId, int periodId, int priority)
        {

            var periodFilter = Builders<DynamicDocument>.Filter.Where(d => d.PeriodId == periodId);

            return DecreasePriorityIfFoundRepetitivePriority<DynamicDocument, DynamicDocumentViewModel>(getCollection(referencePeriodId), periodFilter, priority, 23).ToList();
        }

        /// <summary>
        /// Moves a document from oldPriority to newPriority within one period, shifting the
        /// documents in between, and returns those that changed.
        /// </summary>
        public List<DynamicDocumentViewModel> RearrangePrioritiesBeforeUpdate(int referencePeriodId, int periodId, int oldPriority, int newPriority)
        {

            var periodFilter = Builders<DynamicDocument>.Filter.Where(d => d.PeriodId == periodId);

            return ChangePriority<DynamicDocument, DynamicDocumentViewModel>(getCollection(referencePeriodId), periodFilter, oldPriority, newPriority, 23).ToList();
        }

        public bool IsLowerPriorityExist(int periodId, int referencePeriodId, int targetPriority)
        {

            var collection = getCollection(referencePeriodId, periodId);

            return collection.IsLowerPriorityExist(targetPriority);
        }

        /// <summary>
        /// Closes the gap left by a deleted document at targetPriority within the period, and
        /// returns the documents that were renumbered.
        /// </summary>
        public List<DynamicDocumentViewModel> RearrangePrioritiesAfterDelete(int periodId, int referencePeriodId, int targetPriority)
        {

            var periodFilter = Builders<DynamicDocument>.Filter.Where(d => d.PeriodId == periodId);
            return IncreasePriorityAfterDelete<DynamicDocument, DynamicDocumentViewModel>(getCollection(referencePeriodId), periodFilter, targetPriority, 24).ToList();
        }



        /// <summary>
        /// Fills in the view models in place and then sets LastPriority, so the client gets the
        /// current highest priority with the list.
        /// </summary>
        public void FillResponseModel(ResponseWithPriorityModel<DynamicDocumentViewModel> response, int referencePeriodId,
            int periodId)
        {

            FillViewModels(response.Models, periodId, referencePeriodId, null);

            response.LastPriority = GetLastPriority(periodId, referencePeriodId);
        }

        /// <summary>
        /// Wraps table references in computational formulas in an extra pair of brackets, across
        /// every distinct reference period.
        /// </summary>
        public void ReformatDocumentFormulas()
        {
            // Matches tokens such as [#12] or [7]. For example, "[#3]+[5]" becomes "[[#3]]+[[5]]".
            // The inner token still matches afterwards, so each run adds one more bracket layer.
            const string tableRegexPattern = @"(\[#\d+\])|((\[\d+\]))";

            foreach (var referencePeriodId in periodSet.Select(p => p.ReferencePeriod).Distinct().ToList())
            {
                var collection = getCollection(referencePeriodId);
                foreach (var document in collection.AsQueryable().Where(d => d.DynamicDocumentType == DynamicDocumentType.Computational).ToList())
                {
                    // Formula text is read from Value when it holds a string, otherwise from
                    // Formula. Only formula-type fields with non-empty text are processed.
                    var formulas = (document.DocumentProperties as ComputationalDocumentProperties)?.SourceFieldFormulas?
                        .Where(f => f.ComputeType == ComputeType.Formula && !string.IsNullOrEmpty((f.Value as string) ?? f.Formula)).ToList();
                    if (formulas?.Any() != true)
                        continue;

                    foreach (var field in formulas)
                    {
                        var formula = (field.Value as string) ?? field.Formula;
                        // Distinct matters because Replace already rewrites every occurrence.
                        // Without it, a token that appears twice would be wrapped twice.
                        Domino.Utility.Helper.RegexHandler.FindMatches(formula, tableRegexPattern).Distinct().ToList().ForEach(i => formula = formula.Replace(i, $"[{i}]"));
                        // The result is written back to the same property it was read from.
                        if (field.Value is string) field.Value = formula; else field.Formula = formula;
                    }

                    // The whole document is replaced so that all rewritten formulas are saved in
                    // one write.
                    collection.ReplaceOne(d => d.Id == document.Id, document);
                }
            }
        }
    }
}
