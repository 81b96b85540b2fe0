/*
 * Runs the calculation of dynamic documents for one period and keeps the stored and reported
 * calculation states in step with it. CalculateDocuments collects the documents that are ready and
 * clears their old results. It then runs them one by one through CalculateDocumentByType,
 * publishing per-document states through the shared _calculationStates list and the process
 * output, and it stops as soon as the process is no longer in progress. The apportion path reads
 * source rows filtered by tree mapping and condition, splits each one over matching expense-center
 * rows with a 5,000,000-row ceiling and periodic progress updates, and saves the results.
 * Validation helpers check that required tables exist before a run. Stored states are written to
 * MongoDB by UpdateDocumentCalculationState.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DataLayer;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService
    {
        #region Calculate Document

        /// <summary>
        /// Returns the distinct secondary table ids reported by the calculated documents, with an
        /// empty list when nothing was calculated. Progress, per-document states and errors are
        /// reported through processingUpdateModel rather than through the return value.
        /// </summary>
        public List<int> CalculateDocuments(DocumentCalculateModel model, ProcessingUpdateModel processingUpdateModel)
        {
            List<DynamicDocumentViewModel> calculationDocuments = new List<DynamicDocumentViewModel>();
            int indexOfStartLocation = 0;
            List<int> _secondaryTableIds = new List<int>();
            ExecuteHandler.TryExecute
                ((() =>
                {
                    // A document that is not in ReadyForCalculation state, or that belongs to
                    // another period, is skipped without an error. Each kept document has its
                    // earlier results removed before it is queued, so a rerun starts from an empty
                    // result set.
                    foreach (string documentId in model.DocumentsIdList)
                    {
                        var document = GetDynamicDocument(documentId, model.PeriodId, model.ReferencePeriodId);
                        if (document.DocumentCalculationState != DocumentCalculationState.ReadyForCalculation || document.PeriodId != model.PeriodId)
                        {
                            continue;
                        }
                        RemoveDocumentCalculationResult(new List<string> { documentId }, model.PeriodId, model.ReferencePeriodId, model.CompanyType, model.UserId);
                        // With a single id, the start index takes the list length at that moment,
                        // which is zero because nothing has been queued yet.
                        if (model.DocumentsIdList.Count == 1)
                        {
                            indexOfStartLocation = calculationDocuments.Count;
                        }
                        calculationDocuments.Add(_mapper.Map<DynamicDocumentViewModel>(document));
                    }
                }));
            ExecuteHandler.TryExecute
                ((() =>
                {
                    // Percent 0 closes the process as aborted (ProcessService.UpdateProcess): a run starts at 1, as InitializeProcess sets it
                    if (processingUpdateModel.Percent == null)
                    {
                        processingUpdateModel.Percent = 1;
                    }
                    // _calculationStates is a field of the service, so it is rebuilt here and
                    // every queued document starts as Undefined. RemoveAll keeps only one entry
                    // per id when the same id was listed twice.
                    _calculationStates.Clear();
                    for (int i = 0; i < calculationDocuments.Count; i++)
                    {
                        DynamicDocumentViewModel document = calculationDocuments[i];
                        _calculationStates.RemoveAll(a => a.Id == document.Id);
                        _calculationStates.Add(new DynamicDocumentCalculationState { Id = document.Id, DocumentCalculationState = DocumentCalculationState.Undefined });
                    }
                    // indexOfStartLocation is increased together with i, so inside this loop it
                    // always equals the position of the current document.
                    for (int i = indexOfStartLocation; i < calculationDocuments.Count; i++)
                    {
                        DynamicDocumentViewModel document = calculationDocuments[i];
                        // The process status is read before each document. When it is no longer
                        // InProgress, the current document, which has not started, is put back to
                        // ReadyForCalculation both in the database and in _calculationStates. The
                        // percent is then set to 0, the state list is published and the loop ends,
                        // so later documents stay Undefined.
                        if (processService.GetProcessStatus(processingUpdateModel.Id) != ProcessStatus.InProgress)
                        {
                            var executingDoumentId = calculationDocuments[indexOfStartLocation].Id;
                            UpdateDocumentCalculationState(new List<string>
                            {
                                executingDoumentId,
                            }, DocumentCalculationState.ReadyForCalculation, model.ReferencePeriodId);
                            var queryState = _calculationStates.FirstOrDefault(x => x.Id == executingDoumentId);
                            queryState.DocumentCalculationState = DocumentCalculationState.ReadyForCalculation;
                            processingUpdateModel.Percent = 0;
                            processingUpdateModel.Output.Output = _calculationStates;
                            processService.UpdateProcess(processingUpdateModel);
                            break;
                        }

                        // Passing the position plus one marks the earlier documents Calculated,
                        // the current one InProgress and the rest ReadyForCalculation. For
                        // example, with three documents at i = 1 the published list is Calculated,
                        // InProgress, ReadyForCalculation.
                        MarkDocumentsCalculationStates(indexOfStartLocation + 1, calculationDocuments, processingUpdateModel);
                        // The error count is taken before the run so that
                        // UpdateLastDocumentChanges can tell which errors this document added. A
                        // null list counts as zero.
                        var errorsBefore = processingUpdateModel.Output.Errors?.Count ?? 0;
                        _secondaryTableIds.AddRange(CalculateDocumentByType(document, model, processingUpdateModel));
                        UpdateLastDocumentChanges(document, processingUpdateModel, CallType.ComputationalCalculation, model.PeriodId, model.ReferencePeriodId, errorsBefore);
                        indexOfStartLocation++;
                    }
                }));
            // Only column computational documents add ids, and an id reported by several documents
            // is returned once.
            return _secondaryTableIds.Distinct().ToList();
        }

        /// <summary>
        /// Picks the validator for the document type. Each validator returns null when the document
        /// passes. Only an error with a non-empty code is appended, and the Errors list must exist
        /// for that append.
        /// </summary>
        private void AddDocumentTypeErrors(DynamicDocumentViewModel item, ProcessingUpdateModel processingUpdateModel, int periodId, int referencePeriodId)
        {
            ErrorMessage error = new ErrorMessage();
            switch (item.DynamicDocumentType)
            {
                case DynamicDocumentType.Apportion:
                    error = ValidateApportionDocument(item, periodId, referencePeriodId);
                    break;
                case DynamicDocumentType.ApportionDocument:
                    error = ValidateApportionment(item, periodId, referencePeriodId);
                    break;
                case DynamicDocumentType.DynamicDeclaration:
                    error = ValidateDeleteCost(item, periodId, referencePeriodId);
                    break;
                case DynamicDocumentType.Aggergation:
                    error = ValidateAggregationTables(item, periodId, referencePeriodId);
                    break;
                case DynamicDocumentType.RowComputational:
                    error = ValidateComputation(item, periodId, referencePeriodId);
                    break;
                case DynamicDocumentType.ColumnComputational:
                    error = ValidateColumnTable(item, periodId, referencePeriodId);
                    break;
                default:
                    break;
            }

            if (error != null && !string.IsNullOrEmpty(error.Code))
            {
                processingUpdateModel.Output.Errors.Add(error);
            }
        }
        /// <summary>
        /// Only the ColumnComputational case contributes secondary table ids. The other cases write
        /// their results and errors into processingUpdateModel. The ApportionDocument case runs its
        /// transfer through TryExecute, with AddFatalCalculationError passed as the second
        /// argument.
        /// </summary>
        private List<int> CalculateDocumentByType(DynamicDocumentViewModel item, DocumentCalculateModel model, ProcessingUpdateModel processingUpdateModel)
        {
            List<int> secondaryTableIds = new List<int>();
            switch (item.DynamicDocumentType)
            {
                case DynamicDocumentType.Apportion:
                    CalculateApportionModel model1 = BuildApportionModel(item, model.PeriodId, model.ReferencePeriodId);
                    RunApportionCalculation(model1, processingUpdateModel);
                    break;
                case DynamicDocumentType.ApportionDocument:
                    ApportionProcessor transfer = new ApportionProcessor { Service = this, Process = processingUpdateModel, Apportion = BuildApportionModel2(item, model.PeriodId, model.ReferencePeriodId) };
                    ExecuteHandler.TryExecute(transfer.RunApportionTransfer, transfer.AddFatalCalculationError);
                    break;
                case DynamicDocumentType.DynamicDeclaration:
                    RunDynamicCalculation(item, processingUpdateModel, model);
                    break;
                case DynamicDocumentType.Aggergation:
                    CalculateAggregationModel model3 = BuildAggregationModel(item, model.PeriodId, model.ReferencePeriodId);
                    DispatchAggregation(model3, processingUpdateModel);
                    break;
                case DynamicDocumentType.RowComputational:
                    RowComputationalCalculation(item, processingUpdateModel, model.CompanyType, model.PeriodId, model.ReferencePeriodId);
                    break;
                case DynamicDocumentType.ColumnComputational:
                    secondaryTableIds.AddRange(ColumnComputationalCalculation(item, processingUpdateModel, model));
                    break;
                default:
                    break;
            }

            return secondaryTableIds;
        }

        /// <summary>
        /// Runs ProcessDocumentType for one document and then publishes a state list that has every
        /// document as Undefined plus an extra ReadyForCalculation entry for this document, so its
        /// id can appear twice. It also resets the stored state to ReadyForCalculation and sets
        /// Percent to 0, which closes the process as aborted.
        /// </summary>
        private List<int> ProcessDocumentCalculation(DocumentCalculateModel model, DynamicDocumentViewModel document, List<DynamicDocumentViewModel> documents, ProcessingUpdateModel processingUpdateModel)
        {
            List<int> secondaryTableIds = new List<int>();
            List<DynamicDocumentCalculationState> output = new List<DynamicDocumentCalculationState>();
            secondaryTableIds.AddRange(ProcessDocumentType(document, model.PeriodId,
                model.ReferencePeriodId, model.CompanyType, model.UserId));
            output.AddRange(documents.Select(s => new DynamicDocumentCalculationState
            { Id = s.Id, DocumentCalculationState = DocumentCalculationState.Undefined }));
            output.Add(new DynamicDocumentCalculationState
            { Id = document.Id, DocumentCalculationState = DocumentCalculationState.ReadyForCalculation });
            UpdateDocumentCalculationState(new List<string> { document.Id }, DocumentCalculationState.ReadyForCalculation, model.ReferencePeriodId);
            processingUpdateModel.Percent = 0;
            processingUpdateModel.Output.Output = output;
            processService.UpdateProcess(processingUpdateModel);
            return secondaryTableIds;
        }

        private void UpdateDocumentCalculationState(List<string> documentIds, DocumentCalculationState documentCalculationState, int referencePeriodId)
        {
            // The local date is cut to midnight, so LastCalculationDate records only the day.
            DateTime itemDate = DateTime.Now;
            DateTime currentDate = new DateTime(itemDate.Year, itemDate.Month, itemDate.Day);
            // ObjectId.Parse throws a FormatException for an id that is not a valid 24-digit hex
            // string.
            var ids = documentIds.Select(ObjectId.Parse).ToList();
            var filter = Builders<DynamicDocument>.Filter.In(a => a.Id, ids);
            var update = Builders<DynamicDocument>.Update
                .Set(a => a.DocumentCalculationState, documentCalculationState);
            // Going back to ReadyForCalculation removes LastCalculationDate, so a ready document
            // carries no calculation date. Any other state stamps today's date.
            if (documentCalculationState != DocumentCalculationState.ReadyForCalculation)
            {
                update = update.Set(a => a.LastCalculationDate, currentDate);
            }
            else
            {
                update = update.Unset(a => a.LastCalculationDate);
            }

            // UpdateOne changes at most one document that matches the filter, and every caller in
            // this code passes a single id. The collection is chosen by reference period.
            GetDynamicDocumentCollection(referencePeriodId).UpdateOne(filter, update);
        }
        #region Document States
        /// <summary>
        /// index is the one-based position of the document now being calculated, so it must lie
        /// between 1 and documents.Count. An index of 0 throws ArgumentOutOfRangeException at
        /// documents[-1]. Only the process output is replaced; _calculationStates is not touched.
        /// </summary>
        private void MarkDocumentsCalculationStates(int index, List<DynamicDocumentViewModel> documents, ProcessingUpdateModel processingUpdateModel)
        {
            List<DynamicDocumentCalculationState> output = new List<DynamicDocumentCalculationState>();

            for (int i = 0; i < index - 1; i++)
            {
                output.Add(new DynamicDocumentCalculationState
                { Id = documents[i].Id, DocumentCalculationState = DocumentCalculationState.Calculated });
            }
            output.Add(new DynamicDocumentCalculationState
            { Id = documents[index - 1].Id, DocumentCalculationState = DocumentCalculationState.InProgress });
            for (int i = index; i < documents.Count; i++)
            {
                output.Add(new DynamicDocumentCalculationState
                { Id = documents[i].Id, DocumentCalculationState = DocumentCalculationState.ReadyForCalculation });
            }

            processingUpdateModel.Output.Output = output;
        }
        #endregion
        #endregion

        #region Check Document
        /// <summary>
        /// Returns null when the needed table exists, and otherwise an error with a code for the
        /// usage plus the document title. For NormalTable, the check is whether a table with the
        /// Calculation role exists for the period, and tableId is ignored. Every other usage looks
        /// up the scheme by tableId. A usage not listed in the switch gets an error that holds only
        /// the title.
        /// </summary>
        public ErrorMessage CheckTable(int periodId, int referencePeriodId, string tableId, string documentTitle, DynamicTableUsage usage)
        {
            ErrorMessage error = new ErrorMessage();

            if ((usage == DynamicTableUsage.NormalTable ? FindTable(periodId, referencePeriodId, DynamicTableRole.Calculation) != null : FindScheme(tableId, periodId, referencePeriodId) != null) == false)
            {
                switch (usage)
                {
                    case DynamicTableUsage.SourceTable:
                        error.Code = ErrorCodes.CancelCalculationNoSourceTable;
                        break;
                    case DynamicTableUsage.DestinationTable:
                        error.Code = ErrorCodes.CancelCalculationNoDestinationTableFound;
                        break;
                    case DynamicTableUsage.ExpenseTable:
                        error.Code = ErrorCodes.CancelCalculationNoExpenseTable;
                        break;
                    case DynamicTableUsage.NormalTable:
                        error.Code = ErrorCodes.CancelCalculationNoApportionDocumentTableFound;
                        break;
                    case DynamicTableUsage.CalculationTable:
                        error.Code = ErrorCodes.CancelCalculationNoCalculationTable;
                        break;
                }
                error.KeyValues.Add(new KeyValuePair()
                {
                    Key = KeysTitle.DocumentTitle,
                    Value = documentTitle
                });
                return error;
            }
            return null;
        }

        /// <summary>
        /// Checks the tables in the order calculation, destination, source, expense center, and
        /// returns the error for the first one that is missing. After that, the estimated output
        /// size is compared with the same 5,000,000-row ceiling that DistributeSourceRows enforces
        /// during the run.
        /// </summary>
        private ErrorMessage ValidateApportionDocument(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            ApportionmentDocumentProperties properties = document.ApportionmentProperties();

            #region Check First Table
            var errorMessage = CheckTable(periodId, referencePeriodId, string.Empty, document.Title, DynamicTableUsage.NormalTable);
            if (errorMessage != null)
            {
                return errorMessage;
            }
            #endregion

            #region Check Second Table
            errorMessage = CheckTable(periodId, referencePeriodId, properties.DestinationTableId, document.Title, DynamicTableUsage.DestinationTable);
            if (errorMessage != null)
            {
                return errorMessage;
            }
            #endregion

            #region Check Third Table
            errorMessage = CheckTable(periodId, referencePeriodId, properties.SourceTableId, document.Title, DynamicTableUsage.SourceTable);
            if (errorMessage != null)
            {
                return errorMessage;
            }
            #endregion

            #region Check Forth Table
            errorMessage = CheckTable(periodId, referencePeriodId, properties.ExpenseCenterTableId, document.Title, DynamicTableUsage.ExpenseTable);
            if (errorMessage != null)
            {
                return errorMessage;
            }
            #endregion

            TableViewModel sourceTable = FindScheme(properties.SourceTableId, periodId, referencePeriodId);
            if (EstimateCalculatedRecords(document, sourceTable, referencePeriodId) >= 5000000)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.DocumentWillGenerateUnacceptableRecords,
                    KeyValues = { new KeyValuePair { Key = KeysTitle.DocumentTitle, Value = document.Title } }
                };
            }

            return null;
        }
        #endregion

        #region Apportion
        /// <summary>
        /// Resolves the source, destination and expense schemes, the calculation-role table and the
        /// conditional account codes once per document. The apportion rows for every source record
        /// reuse them.
        /// </summary>
        private CalculateApportionModel BuildApportionModel(DynamicDocumentViewModel document, int periodId, int referencePeriodId)
        {
            ApportionmentDocumentProperties properties = document.ApportionmentProperties();
            var calculateTable = FindTable(periodId, referencePeriodId, DynamicTableRole.Calculation);

            CalculateApportionModel model = new CalculateApportionModel
            {
                Document = document,
                SourceTable = FindScheme(properties.SourceTableId, periodId, referencePeriodId),
                DestinationTable = FindScheme(properties.DestinationTableId, periodId, referencePeriodId),
                ExpenseTable = FindScheme(properties.ExpenseCenterTableId, periodId, referencePeriodId),
                ApportionTable = this._mapper.Map<TableViewModel>(calculateTable),
                AccountCodes = BuildConditionalAccountCodes(properties.DestinationAccountCodes, document.PeriodId, referencePeriodId),
                ReferencePeriodId = referencePeriodId
            };
            // An ApportionBase of 0 selects the total. Any other value selects the expense-table
            // field whose Order equals it; for example, 3 picks the field with Order 3. The name
            // is null when no field matches, and ExpenseTable must not be null here.
            model.ApportionBaseName = properties.ApportionBase == 0 ? "Total" : model.ExpenseTable.Fields.FirstOrDefault(a => a.Order == properties.ApportionBase)?.FieldName;
            // The first default entry's code is used, or an empty string when the list is missing
            // or has no default entry.
            model.DefaultAccountCode = properties.DestinationAccountCodes == null || !properties.DestinationAccountCodes.Any(a => a.Default) ? string.Empty :
                properties.DestinationAccountCodes.FirstOrDefault(c => c.Default)?.AccountCode;
            // WithFlow follows the first default entry only when every entry is a default. For
            // example, [A default, WithFlow true] gives true, and adding a non-default B gives
            // false. A null list, or one without a default, gives false.
            model.WithFlow = properties.DestinationAccountCodes == null || !properties.DestinationAccountCodes.Any(a => !a.Default) ? properties.DestinationAccountCodes?.FirstOrDefault(a => a.Default)?.WithFlow ?? false : false;
            return model;
        }

        private void RunApportionCalculation(CalculateApportionModel model, ProcessingUpdateModel result)
        {
            ExecuteHandler.TryExecute
                ((() =>
                {
                    List<BsonDocument> destinationRecords;
                    destinationRecords = GetApportionTransferSourceRows(model.Document, model.SourceTable, result);
                    // The count covers every error on the process output, including errors
                    // recorded for earlier documents in the same run, so any earlier error also
                    // stops this document.
                    if (result.Output.Errors.Count != 0)
                    {
                        return;
                    }
                    // DistributeSourceRows saves the split rows itself. What it returns are the
                    // source rows that matched no expense row.
                    destinationRecords = DistributeSourceRows(model, destinationRecords, result);
                    // A stop for any status other than Error still reaches the save below, with
                    // the unmatched rows collected so far.
                    if (result.Output.Errors.Count != 0 || processService.GetProcessStatus(result.Id) == ProcessStatus.Error)
                    {
                        return;
                    }
                    if (destinationRecords == null || destinationRecords.Count == 0)
                    {
                        return;
                    }

                    // The unmatched source rows are saved unchanged into the calculation-role
                    // table.
                    SaveDestinationRecords(model.ApportionTable.Code, destinationRecords, model.Document.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id);
                }));
        }

        /// <summary>
        /// Gets the codes mapped under the selected nodes of the document's tree. TreeId.Value
        /// throws InvalidOperationException when TreeId is null, so callers check it first. With no
        /// codes, the method returns null and an error; on success, it returns the codes and a null
        /// error.
        /// </summary>
        private List<string> GetMappedTreeNodeCodes(DynamicDocumentViewModel document, out ErrorMessage error)
        {
            var properties = document.ApportionmentProperties();
            error = new ErrorMessage();
            List<string> result = mappingService.GetMappingOnTreeBranch(document.PeriodId, properties.TreeId.Value, properties.NodeIdList);
            if (CollectionHelpers.HasItems(result) == false)
            {
                error.Code = ErrorCodes.CancelCalculationNoMappedCode;
                error.KeyValues.Add(new KeyValuePair
                {
                    Key = KeysTitle.DocumentTitle,
                    Value = document.Title,
                });
                return null;
            }
            error = null;
            return result;
        }

        /// <summary>
        /// The filter combines the role of the source table, the node codes (which may be an empty
        /// list) and the source condition. The collection is read with the source table's own
        /// ReferencePeriodId. An empty result returns an empty list together with an error, not
        /// null.
        /// </summary>
        private List<BsonDocument> GetApportionSourceRecords(DynamicDocumentViewModel document, TableViewModel sourceTable, List<string> nodes, out ErrorMessage error)
        {
            var properties = document.ApportionmentProperties();

            error = new ErrorMessage();
            FilterDefinition<BsonDocument> filter = BuildRoleFilter(sourceTable, nodes, properties.SourceTableCondition, document.PeriodId, document.Code);
            var sourceRecords = GetDynamicCollection(sourceTable.Code, document.PeriodId, sourceTable.ReferencePeriodId)
                .Find(filter).ToList();

            if (sourceRecords.Count == 0)
            {
                error.Code = ErrorCodes.CancelCalculationNoSourceRecord;
                error.KeyValues.Add(new KeyValuePair
                {
                    Key = KeysTitle.DocumentTitle,
                    Value = document.Title,
                });
                return sourceRecords;
            }
            error = null;
            return sourceRecords;
        }

        private List<BsonDocument> DistributeSourceRows(CalculateApportionModel model, List<BsonDocument> sourceRecords, ProcessingUpdateModel processingUpdateModel)
        {
            int estimatedRecords = 0;
            List<BsonDocument> destinationRecords = new List<BsonDocument>();
            // Progress is pushed in batches. Share minus one is the batch count, with zero
            // replaced by one, and the records per batch are the record count divided by it. For
            // example, Share 5 with 10 records gives 2 per batch, with updates after records 2, 4,
            // 6, 8 and 10. With fewer records than batches the per-batch count is 0, and because
            // shareNumber is counted from 1 no update ever happens.
            var oneShare = processingUpdateModel.Share - 1;
            oneShare = oneShare == 0 ? 1 : oneShare;
            var shareNumber = 0;
            int sharedRecordsCount = sourceRecords.Count / oneShare;
            var border = shareNumber + sharedRecordsCount;
            foreach (var sourceRecord in sourceRecords)
            {
                shareNumber++;
                List<BsonDocument> currentRecords =
                    CalculateApportionRows(model, sourceRecord, model.ReferencePeriodId);
                var currentRecordCount = currentRecords.Count;
                // The limit applies to the total number of rows generated. It is checked before
                // the current record's rows are added, and those rows are then not saved. Rows
                // already saved for earlier records remain, and the unmatched rows collected so
                // far are returned.
                if (estimatedRecords + currentRecordCount >= 5000000)
                {
                    ErrorMessage error = new ErrorMessage
                    {
                        Code = ErrorCodes.DocumentWillGenerateUnacceptableRecords,
                    };
                    error.KeyValues.Add(new KeyValuePair
                    {
                        Key = KeysTitle.DocumentTitle,
                        Value = model.Document.Title,
                    });
                    processingUpdateModel.Output.Errors.Add(error);
                    return destinationRecords;
                }
                else if(currentRecordCount == 0)
                {
                    destinationRecords.Add(sourceRecord);
                }
                else
                {
                    // Each source record's split rows are saved as soon as they are built, so they
                    // persist even if a later record hits the limit or the process is stopped.
                    SaveDestinationRecords(model.DestinationTable.Code, currentRecords, model.Document.Code, model.Document.PeriodId, model.ReferencePeriodId, model.Document.Id);
                }
                estimatedRecords += currentRecordCount;
                if (shareNumber == border)
                {
                    // Cancellation is checked only at batch boundaries, and stopping returns the
                    // unmatched rows collected up to that point.
                    if (processService.GetProcessStatus(processingUpdateModel.Id) != ProcessStatus.InProgress)
                    {
                        return destinationRecords;
                    }
                    processService.UpdateProcess(processingUpdateModel);
                    border += sharedRecordsCount;
                }
            }

            return destinationRecords;
        }

        /// <summary>
        /// Expense rows are matched to the source record through BuildTableFilter, using the
        /// default account code and the flow flag. With no match, an empty list is returned, and
        /// DistributeSourceRows then passes the source row through.
        /// </summary>
        private List<BsonDocument> CalculateApportionRows(CalculateApportionModel model, BsonDocument sourceRecord, int referencePeriodId)
        {
            var properties = model.Document.ApportionmentProperties();
            var destination = new List<BsonDocument> { };
            FilterDefinition<BsonDocument> filter = BuildTableFilter(
                model.ExpenseTable.Fields,
                model.SourceTable,
                properties.ExpenseCenterTableCondition,
                model.Document.PeriodId,
                referencePeriodId,
                sourceRecord,
                model.DefaultAccountCode,
                model.WithFlow);
            List<BsonDocument> expenses = GetDynamicCollection(model.ExpenseTable.Code, model.Document.PeriodId, referencePeriodId).Find(filter).ToList();
            if (expenses.Any() == false)
            {
                return destination;
            }
            // One destination row is built per matched expense. Its ratio is computed against all
            // the matched expenses.
            foreach (var expense in expenses)
            {
                var accountCodeRow = GetDestinationAccountCode(expense, model.ExpenseTable, model.AccountCodes, properties.ReferenceColumn);
                BsonDocument currentDestinationRecord = BuildApportionRow(model, sourceRecord, expense, expenses, accountCodeRow);
                destination.Add(currentDestinationRecord);

            }
            // With two or more rows, a balancing row is built from the last expense and the
            // unrounded rows, and it reports a negativeValue flag. Each split row is then rounded
            // with that flag. The balancing row is appended after the rounding and is not rounded
            // here, so the result has one row more than there are expenses, unless the builder
            // returns null.
            if (destination.Count >= 2)
            {
                var lastExpense = expenses.LastOrDefault();
                var lastAccountCodeRow = GetDestinationAccountCode(lastExpense, model.ExpenseTable, model.AccountCodes, properties.ReferenceColumn);
                var lastDestination = BuildApportionDocumentWithBalance(model, sourceRecord, lastExpense, destination, lastAccountCodeRow, properties.ApportionAccountType, out var negativeValue);
                foreach (var item in destination)
                {
                    RoundDecimalElement(item, negativeValue);
                }
                if (lastDestination != null)
                {
                    CopyMappedFields(model.DestinationTable, lastDestination, sourceRecord, lastExpense, properties.OtherFields, properties.SourceTableId, properties.ExpenseCenterTableId);
                    destination.Add(lastDestination);
                }
            }
            else if (destination.Count == 1)
            {
                var item = destination.FirstOrDefault();
                RoundDecimalElement(item, false);
            }

            return destination;
        }
        /// <summary>
        /// Computes this expense's share of the apportion base across all matched expenses, builds
        /// the destination document from it, and then copies the configured other fields from the
        /// source and expense rows.
        /// </summary>
        private BsonDocument BuildApportionRow(CalculateApportionModel model, BsonDocument sourceRecord, BsonDocument expenseRecord, List<BsonDocument> expenseRecords, BsonDocument mappedAccountCode)
        {
            var properties = model.Document.ApportionmentProperties();
            decimal totalBase = GetApportionRatio(properties.ApportionBase, expenseRecord, expenseRecords);
            BsonDocument computedRecord = BuildApportionDocument(model, sourceRecord, expenseRecord, totalBase, mappedAccountCode, properties.ApportionAccountType);
            CopyMappedFields(model.DestinationTable, computedRecord, sourceRecord, expenseRecord, properties.OtherFields, properties.SourceTableId, properties.ExpenseCenterTableId);
            return computedRecord;
        }
        #endregion

        #region Apportion Document
        /// <summary>
        /// Tree-node filtering applies only when TreeId is set and non-zero and NodeIdList has
        /// items; otherwise an empty node list is passed on. A mapping failure records its error
        /// and returns an empty list without querying the source table. A source failure records
        /// its error and returns the empty result, so callers must check Errors.
        /// </summary>
        public List<BsonDocument> GetApportionTransferSourceRows(DynamicDocumentViewModel document, TableViewModel sourceTable, ProcessingUpdateModel result)
        {
            var properties = document.ApportionmentProperties();
            List<BsonDocument> sourceRecords = new List<BsonDocument>();
            List<string> nodes = new List<string>();
            if (properties.TreeId != null && properties.TreeId != 0 && properties.NodeIdList != null && properties.NodeIdList.Any())
            {
                nodes = GetMappedTreeNodeCodes(document, out var error);

                if (error != null)
                {
                    result.Output.Errors.Add(error);
                    return sourceRecords;
                }
            }
            sourceRecords = GetApportionSourceRecords(document, sourceTable, nodes, out var err);
            if (err != null)
            {
                result.Output.Errors.Add(err);
            }
            return sourceRecords;
        }
        #endregion
    }
}
