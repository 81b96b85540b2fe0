/*
 * Works out which field order of a dynamic table a document's aggregation conditions refer to.
 * ResolveDynamicValue compares the table id with the source, calculation and destination table ids
 * from the document's aggregation properties. For each role it searches the related condition
 * strings with FindMatchingOrder or FindMatchingOrderForUsage, and falls back to the destination
 * values. A result of 0 means nothing matched. GetMatchingTableFields narrows a stored table's
 * fields to the orders present in a view model, giving the same Field list type these searches
 * take.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.Context;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Driver;
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using Domino.CommonResource;
using MongoDB.Bson;
using Domino.FileStorage;
using System.Text.RegularExpressions;
#pragma warning disable CSE0014
namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {

        #region Calculation Engine Helper Method
        /// <summary>
        /// Checks its own condition first, then the conditions further along the chain, then
        /// destination values, and returns the first non-zero order.
        /// </summary>
        private int ResolveDynamicValue(DynamicDocumentViewModel DynamicDocumentViewModel, string TableId, List<Field> TableFields)
        {
            AggregationDocumentProprties AggregationProperties = DynamicDocumentViewModel.AggregationProperties();
            // These orders are compared against the SourceField or DestinationField of each
            // destination value.
            var DocFields = TableFields.Select(x => x.Order).ToList();
            // These three checks are not exclusive. If one role's block finds nothing, control
            // falls through to the next id comparison, and 0 is returned only after all of them
            // fail.
            if (AggregationProperties.SourceTableId == TableId) //The Added Table is source.
            {
                // A table's own condition uses the plain field token, so it goes through
                // FindMatchingOrder and not the usage-specific search.
                var sourceTableResutl = FindMatchingOrder(AggregationProperties.SourceTableCondition, TableFields);
                if (sourceTableResutl != 0)
                {
                    return sourceTableResutl;
                }
                int calculatioTableResult = FindMatchingOrderForUsage(AggregationProperties.CalculationTableCondition, TableFields,
                    DynamicDocumentViewModel.DynamicDocumentType, DynamicTableUsage.Calculation);
                if (calculatioTableResult != 0)
                {
                    return calculatioTableResult;
                }
                int destinationTableResult = FindMatchingOrderForUsage(AggregationProperties.DestinationTableCondition, TableFields,
                    DynamicDocumentViewModel.DynamicDocumentType, DynamicTableUsage.Calculation);
                if (destinationTableResult != 0)
                {
                    return destinationTableResult;
                }
                // This is the last resort for the source role. int.Parse throws if the value's
                // text is not an integer, so the stored value must be numeric.
                var destinationValue = AggregationProperties.DestinationValues.FirstOrDefault(x => DocFields.Contains(x.SourceField));
                if (destinationValue != null)
                    return int.Parse(destinationValue.Value.ToString());
            }
            if (AggregationProperties.CalculationTableId == TableId) //The Added Table is Calculation.
            {
                // A source-only table never reaches here unless CalculationTableId also equals
                // TableId.
                int calculatioTableResult = FindMatchingOrder(AggregationProperties.CalculationTableCondition, TableFields);
                if (calculatioTableResult != 0)
                {
                    return calculatioTableResult;
                }
                int destinationTableResult = FindMatchingOrderForUsage(AggregationProperties.DestinationTableCondition, TableFields,
                    DynamicDocumentViewModel.DynamicDocumentType, DynamicTableUsage.Destination);
                if (destinationTableResult != 0)
                {
                    return destinationTableResult;
                }
                var destinationValue = AggregationProperties.DestinationValues.FirstOrDefault(x => DocFields.Contains(x.SourceField));
                if (destinationValue != null)
                    return int.Parse(destinationValue.Value.ToString());
            }
            if (AggregationProperties.DestinationTableId == TableId) //The Added Table is Destination.
            {
                int destinationTableResult = FindMatchingOrder(AggregationProperties.DestinationTableCondition, TableFields);
                if (destinationTableResult != 0)
                {
                    return destinationTableResult;
                }
                // In the destination role the match is on DestinationField, and that field itself
                // is returned rather than the parsed Value.
                var destinationValue = AggregationProperties.DestinationValues.FirstOrDefault(x => DocFields.Contains(x.DestinationField));
                if (destinationValue != null)
                    return destinationValue.DestinationField;
            }
            return 0;
        }
        /// <summary>
        /// Returns the order of the first field, in list order, whose token appears as a whole
        /// word. For example, with orders 1 and 12 and the condition "DOCUMENT_DYNAMICDOCFIELD12
        /// &gt; 0", order 1 fails because the next character '2' is a word character, so 12 is
        /// returned.
        /// </summary>
        private int FindMatchingOrder(string strTableCondition, List<Field> TableFields)
        {
            // A null or empty condition yields 0 without scanning the fields.
            if (string.IsNullOrEmpty(strTableCondition)) return 0;
            foreach (Field tableField in TableFields)
            {
                // The boundary groups need a non-word character or a string edge on each side. A
                // field whose order is 0 would return 0, which cannot be told apart from no match.
                string pattarn = string.Format(@"{0}{1}{2}{3}", "(?:^|\\W)", @"DOCUMENT_DYNAMICDOCFIELD", tableField.Order, "(?:$|\\W)");
                if (System.Text.RegularExpressions.Regex.IsMatch(strTableCondition, pattarn))
                {
                    return tableField.Order;
                }
            }
            return 0;
        }
        /// <summary>
        /// The token format depends on both the document type and the usage. Any combination
        /// without a case falls through the switches and returns 0.
        /// </summary>
        private int FindMatchingOrderForUsage(string DestinationTableCondition, List<Field> TableFields,
            DynamicDocumentType DynamicDocumentType, Domino.CommonResource.Enums.DynamicTableUsage DynamicTableUsage)
        {
            if (string.IsNullOrEmpty(DestinationTableCondition)) return 0;
            switch (DynamicDocumentType)
            {
                case DynamicDocumentType.Test:
                    switch (DynamicTableUsage)
                    {
                        case Domino.CommonResource.Enums.DynamicTableUsage.Calculation:
                            foreach (Field tableField in TableFields)
                            {
                                // Test documents use a hyphen before the order, so order 5 matches
                                // "DYNAMICTABLE-TESTID-5".
                                string pattarn = string.Format(@"(?:^|\W){0}-{1}(?:$|\W)", @"DYNAMICTABLE-TESTID", tableField.Order);
                                if (System.Text.RegularExpressions.Regex.IsMatch(DestinationTableCondition, pattarn))
                                {
                                    return tableField.Order;
                                }
                            }
                            break;
                    }
                    break;
                case DynamicDocumentType.Delivery:
                // Delivery and SPK share this branch and both match the plain field token.
                case DynamicDocumentType.SPK:
                    switch (DynamicTableUsage)
                    {
                        case Domino.CommonResource.Enums.DynamicTableUsage.Calculation:
                            foreach (Field tableField in TableFields)
                            {
                                string pattarn = string.Format(@"(?:^|\W){0}{1}(?:$|\W)", @"DOCUMENT_DYNAMICDOCFIELD", tableField.Order);
                                if (System.Text.RegularExpressions.Regex.IsMatch(DestinationTableCondition, pattarn))
                                {
                                    return tableField.Order;
                                }
                            }
                            break;
                    }
                    break;
                case DynamicDocumentType.Inspection:
                    switch (DynamicTableUsage)
                    {
                        case Domino.CommonResource.Enums.DynamicTableUsage.Calculation:
                            foreach (Field tableField in TableFields)
                            {

                                // Inspection accepts either token, and neither has a hyphen before
                                // the order (for example "DYNAMICTABLE-TESTID5"). That differs
                                // from the Test format above.
                                string TestPattarn = string.Format(@"(?:^|\W){0}{1}(?:$|\W)", @"DYNAMICTABLE-TESTID", tableField.Order);
                                string FieldPattarn = string.Format(@"(?:^|\W){0}{1}(?:$|\W)", @"DOCUMENT_DYNAMICDOCFIELD", tableField.Order);
                                // The first field, in list order, that matches either pattern
                                // wins.
                                if (System.Text.RegularExpressions.Regex.IsMatch(DestinationTableCondition, TestPattarn) || System.Text.RegularExpressions.Regex.IsMatch(DestinationTableCondition, FieldPattarn))
                                {

                                    return tableField.Order;
                                }
                            }
                            break;
                        // Destination usage is handled only for Inspection. For the other types a
                        // Destination request returns 0.
                        case Domino.CommonResource.Enums.DynamicTableUsage.Destination:
                            foreach (Field tableField in TableFields)
                            {
                                string pattarn = string.Format(@"(?:^|\W){0}{1}(?:$|\W)", @"DYNAMICTABLE-INSPECTRESULTID", tableField.Order);
                                if (System.Text.RegularExpressions.Regex.IsMatch(DestinationTableCondition, pattarn))
                                {
                                    return tableField.Order;
                                }
                            }
                            break;

                    }
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Keeps the stored table's fields whose Order appears among the view model's fields, in
        /// the stored table's own order. The first-match searches above depend on that order.
        /// </summary>
        private List<Field> GetMatchingTableFields(Table table, TableViewModel tableViewModel)
        {
            var fields = tableViewModel.Fields.Select(x => x.Order).ToList();
            // Duplicate orders in the stored table are all kept, and an empty view model field
            // list gives an empty result.
            return table.Fields.Where(x => fields.Contains(x.Order)).ToList();
        }
        #endregion
    }
}
