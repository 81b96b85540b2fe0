/*
 * Reports on and clears the dynamic documents of one period. TableUsedInDocument runs five lookups
 * in a fixed order to find a document that still uses a table. The other two methods count and
 * delete the documents of a period. Every call first picks its collection with
 * getCollection(referencePeriodId), so periodId only filters within that collection.
 */
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DataLayer;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Security;
using Domino.ViewModels;
using FluentValidation;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        /// <summary>
        /// check if table is used in computational,apportion,aggregation,column and delete cost document or not
        /// </summary>
        public ErrorMessage TableUsedInDocument(string tableId, int periodId, int referencePeriodId)
        {

            var errorMessage = new ErrorMessage();
            var hasError = false;
            // Computational documents are checked first; each later lookup runs only while
            // hasError is still false, so the error code names the first document kind that
            // matched.
            var documentTitle = FindComputationalDocumentId(tableId, periodId, referencePeriodId);
            if (!string.IsNullOrEmpty(documentTitle))
            {
                errorMessage.Code = ErrorCodes.TableCantBeArchivedDueToComputationalDocument;
                hasError = true;
            }
            if (!hasError)
            {
                // The apportionment lookup replaces documentTitle only when nothing matched
                // before, so the title and the error code always describe the same document.
                documentTitle = FindApportionmentDocumentId(tableId, periodId, referencePeriodId);
                if (!string.IsNullOrEmpty(documentTitle))
                {
                    errorMessage.Code = ErrorCodes.TableCantBeArchivedDueToApportionmentDocument;
                    hasError = true;
                }
            }
            if (!hasError)
            {
                documentTitle = GetAggregationDocumentTitleByTableId(tableId, periodId, referencePeriodId);
                if (!string.IsNullOrEmpty(documentTitle))
                {
                    errorMessage.Code = ErrorCodes.TableCantBeArchivedDueToAggregationDocument;
                    hasError = true;
                }
            }
            if (!hasError)
            {
                documentTitle = GetColumnDocumentTitleByTableId(tableId, periodId, referencePeriodId);
                if (!string.IsNullOrEmpty(documentTitle))
                {
                    errorMessage.Code = ErrorCodes.TableCantBeArchivedDueToColumnDocument;
                    hasError = true;
                }
            }

            // Delete cost documents are checked last, after aggregation and column documents.
            if (!hasError)
            {
                documentTitle = GetDeleteCostDocumentTitleByTableId(tableId, periodId, referencePeriodId);
                if (!string.IsNullOrEmpty(documentTitle))
                {
                    errorMessage.Code = ErrorCodes.TableCantBeArchivedDueToDeleteCostDocument;
                    hasError = true;
                }
            }
            // Returns null when none of the five lookups returned a non-empty title, which means
            // no listed document uses the table.
            if (!hasError) return null;
            // If, for example, only the column lookup returns "Budget", the result has the column
            // error code and the pair Title = "Budget".
            errorMessage.KeyValues.Add(new KeyValuePair() { Key = "Title", Value = documentTitle });
            return errorMessage;
        }

        /// <summary>
        /// calculates number of documents in a period
        /// </summary>
        public SelectItem NumberOfDocumentsInPeriod(int periodId, int referencePeriodId)
        {
            // Counts only the documents in the collection chosen by referencePeriodId; documents
            // with the same PeriodId in other collections are not counted.
            var query = getCollection(referencePeriodId).AsQueryable().Count(d => d.PeriodId == periodId);
            return new SelectItem()
            {
                Text = PeriodSummaryFields.DynamicDocuments,
                Value = query
            };
        }

        /// <summary>
        /// deletes documents in a period
        /// </summary>
        public void DeleteDocumentsInPeriod(int periodId, int referencePeriodId)
        {
            // DeleteMany removes every match in that one collection, and it removes nothing,
            // without error, when no document matches.
            getCollection(referencePeriodId).DeleteMany(d => d.PeriodId == periodId);
        }

    }
}
