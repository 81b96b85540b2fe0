/*
 * Finds, within one account list's document collection and one period, the stored dynamic document
 * or its title that is linked to a given table name. Each lookup pulls all documents of the
 * relevant types for the period into memory. It then deserializes each document's properties with
 * a type-specific binder and compares the table name with the table id stored there. Apportionment
 * lookups also read the table schema, so a depreciation-role table can be matched by its
 * expense-center id before the source-table id is tried.
 */
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using Domino.ViewModels;
using MongoDB.Driver;
using System.Data;
using System.Linq;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {

        /// <summary>
        /// این متد برای پیدا کردن داکیومنت تخصیص و تقسیم استفاده میشود
        /// </summary>
        private DynamicDocument FindApportionedDocument(string urlname, int periodid, int accListId)
        {


            // The period and type filter runs in the query against the collection; ToList loads
            // those matches so the property-based matching below can run in memory.
            var collection = getCollection(accListId).AsQueryable();
            var queryResult = collection.Where(row => row.PeriodId == periodid &&
                                                         ((int)row.DynamicDocumentType == (int)_DocumentTypeEnum.رسمی ||
                                                          (int)row.DynamicDocumentType ==
                                                          (int)_DocumentTypeEnum.یادداشت)).ToList();
            // With no documents of either type in the period there can be no match, so the schema
            // is never fetched.
            if(!queryResult.Any())
                return null;
            var list = queryResult.Select(x => BindApportionmentDocumentItem(x.DocumentProperties)).ToList();
                // The direct cast throws InvalidCastException if FindScheme returns anything other
                // than a TableAddModel.
                var tableSchema = (TableAddModel)tableService.FindScheme(urlname, periodid, accListId);


            // This branch is taken only for a depreciation-role table that at least one document
            // names as its expense center. A depreciation table that appears only as a source
            // table falls through to the source-table match below.
            if (tableSchema.TableRole == DynaimcTableEnums.DynamicTableRole.DeprecationTable && list.Any(x => x.ExpenseCenterTableId == urlname))
            {
                return queryResult.FirstOrDefault(x => {
                    var deserializeObject = BindApportionmentDocumentItem(x.DocumentProperties);
                    return deserializeObject.ExpenseCenterTableId == urlname;
                });
            }
            // The first document, in query order, whose source table id equals urlname is
            // returned; if none match, the result is null.
            return queryResult.Select(x => new {
                Document = x, Name =
                urlname, json = BindApportionmentDocumentItem(x.DocumentProperties)
            }).Where(item=> item.Name == item.json.SourceTableId).Select(x=>x.Document).FirstOrDefault();
        }

        /// <summary>
        /// این متد برای پیدا کردن داکیومنت تعدیلی استفاده میشود
        /// </summary>
        private DynamicDocument FindAggregationDocument(string urlname, int periodid, int accListId)
        {
            var collection = getCollection(accListId).AsQueryable();
            var findResult = collection.Where(row => row.PeriodId == periodid &&
                                                     (int)row.DynamicDocumentType ==
                                                     (int)_DocumentTypeEnum.تعدیلی).ToList();

            if (!findResult.Any())
                return null;

            // Uses the same source-table matching as the apportionment fallback, but with the
            // aggregation binder; it returns null when documents exist but none refer to urlname.
            return  findResult.Select(x => new { Document = x, Name = urlname, json = BindAggregationDocumentProperties(x.DocumentProperties) })
                                          .Where(x => x.Name == x.json.SourceTableId).Select(x => x.Document).FirstOrDefault();

        }

        /// <summary>
        /// این متد برای پیدا کردن عنوان تنظیمات محاسباتی استفاده میشود
        /// </summary>
        private string FindComputationalDocumentId(string urlname, int periodid, int accListId
                                               )
        {
            var collection = getCollection(accListId).AsQueryable();
            var findResult = collection.Where(row => row.PeriodId == periodid &&
                                                     (int)row.DynamicDocumentType ==
                                                     (int)_DocumentTypeEnum.مبادی_دفتری).ToList();
            // An empty string means there are no documents of this type in the period. When
            // documents exist but none match, FirstOrDefault below yields null instead, so callers
            // get two different not-found values.
            if (!findResult.Any())
                return string.Empty;
            return findResult.Select(x => new { Document = x, Name = urlname, json = BindComputationalDocumentProperties(x.DocumentProperties) })
                .Where(x => x.Name == x.json.SourceTableId).Select(x => x.Document.Title).FirstOrDefault();

        }

        /// <summary>
        /// این متد برای پیدا کردن عنوان داکیومنت تخصیص و تقسیم استفاده میشود
        /// </summary>
        private string FindApportionmentDocumentId(string urlname, int periodid, int accListId)
        {
            var collection = getCollection(accListId).AsQueryable();
            var queryResult = collection.Where(row => row.PeriodId == periodid &&
                                                         ((int)row.DynamicDocumentType == (int)_DocumentTypeEnum.رسمی ||
                                                          (int)row.DynamicDocumentType ==
                                                          (int)_DocumentTypeEnum.یادداشت)).ToList();
            if (!queryResult.Any())
                return string.Empty;
            // Follows the same steps as FindApportionedDocument but returns the matching
            // document's Title. Here too, a set with no match gives null rather than string.Empty.
            var list = queryResult.Select(x => BindApportionmentDocumentItem(x.DocumentProperties)).ToList();
            var tableSchema = (TableAddModel)tableService.FindScheme(urlname, periodid, accListId);

            if (tableSchema.TableRole == DynaimcTableEnums.DynamicTableRole.DeprecationTable && list.Any(x => x.ExpenseCenterTableId == urlname))
            {
                return queryResult.Select(x => new { Document = x, json = BindApportionmentDocumentItem(x.DocumentProperties) })
                    .Where(x => x.json.ExpenseCenterTableId == urlname).Select(x => x.Document.Title).FirstOrDefault();
            }
            return queryResult.Select(x => new { Document = x, Name = urlname, json = BindApportionmentDocumentItem(x.DocumentProperties) })
                .Where(item => item.Name == item.json.SourceTableId).Select(x => x.Document.Title).FirstOrDefault();
        }

        /// <summary>
        /// این متد برای پیدا کردن تنظیمات یادداشت تفسیری استفاده میشود
        /// </summary>
        private DynamicDocument FindFifthTypeDocument(string urlname, int periodid, int accListId)
        {
            var collection = getCollection(accListId).AsQueryable();
            // urlname is not used here. The first document of this type in the period is returned,
            // or null if there is none, and the filter and FirstOrDefault run together as one
            // query against the collection.
            return collection.FirstOrDefault(row => row.PeriodId == periodid &&
                                                    (int)row.DynamicDocumentType ==
                                                    (int)_DocumentTypeEnum.یادداشت_تفسیری);
        }
    }
}
