/*
 * Builds the rows an apportionment writes into a destination dynamic table as BsonDocuments, keyed
 * by field order numbers held as strings. GetApportionRatio gives the share a source row receives
 * for one field index. BuildApportionDocument copies source values into destination fields 2 to 21
 * and scales amounts 7 and 9 by that share. BuildApportionDocumentWithBalance instead sets amounts
 * 7 and 9 to what is left after subtracting the documents passed in as same-chapter rows. The
 * source keys read depend on whether the source table has the Configuration role and on the
 * ApportionAccountType value. CopyMappedFields adds user-mapped values, and
 * GetDestinationAccountCode picks an account code from conditional rules or their default entry.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        /// <summary>
        /// Index 0 means an even split across all documents. Any other index gives the apportion
        /// document's value at that key divided by the sum of the same key over the documents.
        /// Example: index 3, apportion value "50", document values "100", "150", "" and one
        /// document without "3" gives 50 / 250 = 0.2.
        /// </summary>
        private decimal GetApportionRatio(int index, BsonDocument apportionDocument, List<BsonDocument> documents)
        {
            // With 4 documents, each gets 1 / 4 = 0.25.
            if (index == 0)
                return decimal.One / documents.Count;

            // A key missing from the apportion document means this index gets no share.
            if (!apportionDocument.TryGetElement(index.ToString(), out var element))
                return decimal.Zero;

            var apportionPrice = element.Value.ToString();

            // Empty text counts as zero so that decimal.Parse does not throw on it.
            apportionPrice = string.IsNullOrEmpty(apportionPrice) ? "0" : apportionPrice;

            if (decimal.Parse(apportionPrice) == decimal.Zero)
                return decimal.Zero;

            // Documents without the key are skipped, and empty values count as 0 in the total.
            var sum = documents
                .Where(r => r.Contains(index.ToString()))
                .Select(r => r.GetValue(index.ToString()).ToString()).ToList().Sum(r => decimal.Parse(string.IsNullOrEmpty(r) ? "0" : r));

            return decimal.Parse(apportionPrice) == decimal.Zero ? decimal.Zero : (decimal.Parse(apportionPrice) / sum);
        }

        /// <summary>
        /// For each destination field order from 2 to 21 that exists on the destination table, a
        /// value is taken from the source row, the root document, the source table document or the
        /// row itself. It is added under that order number only when it was found and is not
        /// BsonNull. Orders 1, 6 and 12 have no case, so this method never writes them.
        /// </summary>
        private BsonDocument BuildApportionDocument(CalculateApportionModel row, BsonDocument sourceDocument, BsonDocument rootDocument, decimal apportionPercentage, BsonDocument sourceTableDocument, ApportionAccountType TaxAndApportion)
        {
            // A Configuration source stores most values one key later than other sources. For
            // example, destination 2 reads "3" instead of "2", and destination 7 reads "8" instead
            // of "7".
            var isSecondTableIsConfigueration = row.SourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Configuration;

            var destinationDocument = new BsonDocument();
            for (int i = 2; i <= 21; i++)
            {
                // Orders that are not in the destination table's field list are skipped entirely.
                if (row.DestinationTable.Fields.FirstOrDefault(r => r.Order == i) == null)
                    continue;

                var isFieldIsAllowed = false;

                // A failed TryGetValue leaves isFieldIsAllowed false. A stored BsonNull is dropped
                // by the check after the switch.
                BsonValue value = BsonNull.Value;
                switch (i)
                {
                    case 2:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("3", out value) :
                            sourceDocument.TryGetValue("2", out value);

                        break;

                    // When a source table document is supplied, it replaces the source row for
                    // fields 3 and 4, supplying its keys "1" and "2".
                    case 3:
                        if (sourceTableDocument != null)
                        {
                            isFieldIsAllowed = sourceTableDocument.TryGetValue("1", out value);
                        }
                        else
                        {
                            // Without a source table document, a non-Configuration source with a
                            // nonzero TaxAndApportion reads "15" rather than "3".
                            isFieldIsAllowed = isSecondTableIsConfigueration ?
                                sourceDocument.TryGetValue("4", out value) :
                                TaxAndApportion != 0 ?
                                sourceDocument.TryGetValue("15", out value) :
                                sourceDocument.TryGetValue("3", out value);
                        }

                        break;

                    case 4:
                        if (sourceTableDocument != null)
                        {
                            isFieldIsAllowed = sourceTableDocument.TryGetValue("2", out value);
                        }
                        else
                        {
                            // A non-Configuration source with a nonzero TaxAndApportion leaves
                            // field 4 out.
                            isFieldIsAllowed = isSecondTableIsConfigueration ?
                                sourceDocument.TryGetValue("5", out value) :
                                TaxAndApportion == 0 ?
                                sourceDocument.TryGetValue("4", out value) :
                                false;
                        }

                        break;

                    // Fields 5 and 10 both copy the root document's "2".
                    case 5:
                    case 10:
                        isFieldIsAllowed = rootDocument.TryGetValue("2", out value);
                        break;

                    case 7:

                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("8", out value) :
                            sourceDocument.TryGetValue("7", out value);

                        if (isFieldIsAllowed)
                        {
                            var yy = value.ToString();
                            // The amount is multiplied by the share, rounded to four decimals
                            // through the "N4" format, then parsed back. Example: 1234.5 × 0.2 =
                            // 246.9, which is stored as 246.9000.
                            value = new BsonDecimal128(decimal.Parse((decimal.Parse(string.IsNullOrEmpty(yy) ? "0" : yy) * apportionPercentage).ToString("N4")));
                        }

                        break;

                    case 8:

                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("9", out value) :
                        sourceDocument.TryGetValue("8", out value);

                        break;

                    case 9:

                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("10", out value) :
                        sourceDocument.TryGetValue("9", out value);
                        if (isFieldIsAllowed)
                        {
                            var yy = value.ToString();
                            // Unlike field 7, the product is not rounded. Example: 100 × 0.25 is
                            // stored as 25.
                            value = new BsonDecimal128(decimal.Parse((decimal.Parse(string.IsNullOrEmpty(yy) ? "0" : yy) * apportionPercentage).ToString()));
                        }

                        break;

                    case 11:
                        // Fields 11, 13 and 14 are constants: true, the row document's title and
                        // an empty string.
                        value = new BsonBoolean(true);
                        isFieldIsAllowed = true;
                        break;

                    case 13:
                        value = new BsonString(row.Document.Title);
                        isFieldIsAllowed = true;
                        break;

                    case 14:
                        value = new BsonString("");
                        isFieldIsAllowed = true;
                        break;

                    // This uses the same source choice as field 3 when no source table document is
                    // given.
                    case 15:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("4", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("15", out value) :
                            sourceDocument.TryGetValue("3", out value);

                        break;

                    case 16:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("6", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("16", out value) :
                            sourceDocument.TryGetValue("5", out value);

                        break;

                    case 17:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("11", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("17", out value) :
                            sourceDocument.TryGetValue("10", out value);

                        break;

                    case 18:
                        value = row.ApportionBaseName;
                        isFieldIsAllowed = true;
                        break;

                    case 19:
                        // The decimal share is stored as a double, so it can lose precision beyond
                        // what a double holds.
                        value = new BsonDouble((double)apportionPercentage);
                        isFieldIsAllowed = true;
                        break;

                    case 20:

                        // Fields 20 and 21 keep the unscaled source amounts that 7 and 9 were
                        // derived from. This leaves the original totals beside the apportioned
                        // ones.
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("8", out value) :
                        sourceDocument.TryGetValue("7", out value);

                        break;

                    case 21:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("10", out value) :
                        sourceDocument.TryGetValue("9", out value);
                        break;
                }

                // Each order is visited once, so Add never meets a duplicate key created by this
                // loop.
                if (isFieldIsAllowed && value != BsonNull.Value)
                {
                    destinationDocument.Add(new BsonElement(i.ToString(), value));
                }
            }

            return destinationDocument;
        }

        /// <summary>
        /// Each mapping whose destination order is allowed, and whose selected field exists on the
        /// source table, copies that field's value into the destination document under the
        /// destination order. The value is read from the configuration document when the selected
        /// table equals configurationTable. Otherwise it is read from the planning document when a
        /// planning table name and document are given and the names match. The configuration branch
        /// wins if both table names match.
        /// </summary>
        private void CopyMappedFields(TableViewModel sourceTable, BsonDocument destinationTable, BsonDocument configurationDocument, BsonDocument planningDocument, List<DestinationFieldProperties> destinationFields, string configurationTable, string planningTable)
        {
            if (!CollectionHelpers.HasItems(destinationFields))
                return;

            // Orders 6 and 12 are excluded, matching the fields the builders never fill. Order 1
            // is allowed here although the builders start at 2.
            var allowedFields = new List<int> { 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 13, 14, 15, 16, 17, 18, 19, 20, 21 };

            destinationFields = destinationFields.Where(f => allowedFields.Contains(f.DestinationField)).ToList();

            if (!CollectionHelpers.HasItems(destinationFields))
                return;


            foreach (var item in destinationFields)
            {
                // The selected field is checked against the source table's schema whichever
                // document the value is later read from.
                if (sourceTable.Fields.FirstOrDefault(r => r.Order == item.SelectedField) == null)
                    continue;

                if (item.SelectedTable == configurationTable)
                {
                    if (configurationDocument.TryGetElement(item.SelectedField.ToString(), out var element))
                        destinationTable.Add(new BsonElement(item.DestinationField.ToString(), element.Value));
                }
                else if (!string.IsNullOrEmpty(planningTable) && planningDocument != null && item.SelectedTable == planningTable)
                {
                    if (planningDocument.TryGetElement(item.SelectedField.ToString(), out var element))
                        destinationTable.Add(new BsonElement(item.DestinationField.ToString(), element.Value));
                }
            }
        }

        /// <summary>
        /// Returns the chosen rule's AccountCode, or null. The order is: an empty or null list
        /// gives null, and a null destination document gives the default entry's code. A list of
        /// one default entry gives that entry. Otherwise the account field's value is matched
        /// against the rules, falling back to the default. Example: field 5 holds 42 and the rules
        /// are {Value "42", code A} and {Default, code B}. That gives A, while a value of 7 gives
        /// B.
        /// </summary>
        private BsonDocument GetDestinationAccountCode(BsonDocument destinationDocument, TableViewModel destinationTable, List<ConditionalDestinationAccountCode> destinationTableAccountCodes, int destinationTableAccountField)
        {
            if (destinationTableAccountCodes == null || !CollectionHelpers.HasItems(destinationTableAccountCodes))
                return null;

            if (destinationDocument == null && !CollectionHelpers.HasItems(destinationTableAccountCodes))
                return null;

            if (destinationDocument == null && CollectionHelpers.HasItems(destinationTableAccountCodes))
                return destinationTableAccountCodes.FirstOrDefault(r => r.Default)?.AccountCode;

            // A lone default entry wins without looking at the document.
            if (destinationDocument != null && destinationTableAccountCodes.Count == 1)
                if (destinationTableAccountCodes.FirstOrDefault(r => r.Default) != null)
                    return destinationTableAccountCodes.FirstOrDefault(r => r.Default)?.AccountCode;

            // An account field of 0 means no conditional field, so the default entry decides.
            if (destinationTableAccountField != 0)
            {
                var field = destinationTable.Fields.FirstOrDefault(r => r.Order == destinationTableAccountField);

                if (destinationDocument.TryGetValue($"{destinationTableAccountField}", out var value) && value != BsonNull.Value)
                {
                    // The stored value is turned into its display text using the field's data type
                    // and formats. Rule values are therefore compared with that text, not with the
                    // raw BSON value.
                    var destinationFieldValue = value.BsonToDisplayingString(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(x => x.Value, y => y.Value));

                    var filter = destinationTableAccountCodes.FirstOrDefault(r => r.Value == destinationFieldValue)?.AccountCode;

                    // If no rule matches, the default entry is used; with no default, the result
                    // is null.
                    if (filter == null)
                    {
                        var defaultAccount = destinationTableAccountCodes.FirstOrDefault(r => r.Default);

                        if (defaultAccount == null)
                            return null;
                        else
                            filter = defaultAccount.AccountCode;
                    }

                    return filter;
                }
                else
                    return destinationTableAccountCodes.FirstOrDefault(r => r.Default)?.AccountCode;
            }

            return destinationTableAccountCodes.FirstOrDefault(r => r.Default)?.AccountCode;
        }

        /// <summary>
        /// Uses the same field mapping as BuildApportionDocument, with these differences. Fields 7
        /// and 9 hold the source amount minus the sum of that field over
        /// sameChapterSourceDocuments. Field 13 is a fixed text prefix followed by the document
        /// title, 14 is "1", 18 is empty and 19 is not written. isNeedToRecalculate reports whether
        /// a positive field-7 balance remains.
        /// </summary>
        private BsonDocument BuildApportionDocumentWithBalance(CalculateApportionModel row, BsonDocument sourceDocument, BsonDocument rootDocument,
                                                                List<BsonDocument> sameChapterSourceDocuments, BsonDocument sourceTableDocument, ApportionAccountType TaxAndApportion, out bool isNeedToRecalculate)
        {
            var isSecondTableIsConfigueration = row.SourceTable.TableRole == DynaimcTableEnums.DynamicTableRole.Configuration;

            // Only documents that hold "7" or "9" contribute. These keys are read as-is whatever
            // the source table's role.
            var similarRowsTaxAmmount = sameChapterSourceDocuments.Where(r => r.TryGetValue("7", out var p)).Select(r => r.GetValue("7").ToString()).ToList();
            var similarRowsPricesIncludingTax = sameChapterSourceDocuments.Where(r => r.TryGetValue("9", out var p)).Select(r => r.GetValue("9").ToString()).ToList();

            // The out flag stays false unless field 7 exists on the destination table and is found
            // in the source.
            isNeedToRecalculate = false;
            decimal newPrice = 0;
            decimal newPriceIncludingTax = 0;

            var destinationDocument = new BsonDocument();
            for (int i = 2; i <= 21; i++)
            {
                if (row.DestinationTable.Fields.FirstOrDefault(r => r.Order == i) == null)
                    continue;

                var isFieldIsAllowed = false;

                BsonValue value = BsonNull.Value;
                switch (i)
                {
                    case 2:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("3", out value) :
                            sourceDocument.TryGetValue("2", out value);

                        break;

                    case 3:
                        if (sourceTableDocument != null)
                        {
                            isFieldIsAllowed = sourceTableDocument.TryGetValue("1", out value);
                        }
                        else
                        {
                            isFieldIsAllowed = isSecondTableIsConfigueration ?
                                sourceDocument.TryGetValue("4", out value) :
                                TaxAndApportion != 0 ?
                                sourceDocument.TryGetValue("15", out value) :
                                sourceDocument.TryGetValue("3", out value);
                        }

                        break;

                    case 4:
                        if (sourceTableDocument != null)
                        {
                            isFieldIsAllowed = sourceTableDocument.TryGetValue("2", out value);
                        }
                        else
                        {
                            isFieldIsAllowed = isSecondTableIsConfigueration ?
                                sourceDocument.TryGetValue("5", out value) :
                                TaxAndApportion == 0 ?
                                sourceDocument.TryGetValue("4", out value) :
                                false;
                        }

                        break;

                    case 5:
                    case 10:
                        isFieldIsAllowed = rootDocument.TryGetValue("2", out value);
                        break;

                    case 7:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                             sourceDocument.TryGetValue("8", out value) :
                             sourceDocument.TryGetValue("7", out value);

                        if (isFieldIsAllowed)
                        {
                            var yy = value.ToString();
                            // Example: source 1000 minus earlier rows 333.3333 and 333.3333 leaves
                            // 333.3334. This is positive, so the flag becomes true; a fully used
                            // amount leaves 0 and false.
                            var xx = similarRowsTaxAmmount.Sum(r => decimal.Parse(string.IsNullOrEmpty(r) ? "0" : r));
                            var tmpPrice = decimal.Parse(string.IsNullOrEmpty(yy) ? "0" : yy) - xx;
                            isNeedToRecalculate = tmpPrice > decimal.Zero;
                            var m = tmpPrice.ToString("N4");
                            value = new BsonDecimal128(decimal.Parse(m));
                            newPrice = decimal.Parse(m);
                        }

                        break;

                    case 8:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                             sourceDocument.TryGetValue("9", out value) :
                             sourceDocument.TryGetValue("8", out value);

                        break;

                    case 9:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("10", out value) :
                            sourceDocument.TryGetValue("9", out value);
                        if (isFieldIsAllowed)
                        {
                            var yy = value.ToString();
                            // Because order 7 is handled before 9, this reads the flag set above.
                            // A positive field-7 balance floors each earlier price, otherwise each
                            // is ceiled. Example: earlier 10.4 and 20.6 with source 100 give 100 -
                            // 30 = 70 or 100 - 32 = 68.
                            var xx = isNeedToRecalculate ?
                                similarRowsPricesIncludingTax.Sum(r => Math.Floor(decimal.Parse(r))) :
                                similarRowsPricesIncludingTax.Sum(r => Math.Ceiling(decimal.Parse(r)));
                            // No rounding is applied here, unlike the "N4" step for field 7.
                            var m = (decimal.Parse(string.IsNullOrEmpty(yy) ? "0" : yy) - xx).ToString();
                            value = new BsonDecimal128(decimal.Parse(m));
                            newPriceIncludingTax = decimal.Parse(m);
                        }

                        break;

                    case 11:
                        value = new BsonBoolean(true);
                        isFieldIsAllowed = true;
                        break;

                    case 13:
                        // This is a fixed text prefix followed by the row document's title.
                        value = new BsonString($"×¨×›×™×©ת פלט תכנון דף הפרוייקט {row.Document.Title}");
                        isFieldIsAllowed = true;
                        break;

                    case 14:
                        value = new BsonString("1");
                        isFieldIsAllowed = true;
                        break;

                    case 15:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("4", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("15", out value) :
                            sourceDocument.TryGetValue("3", out value);

                        break;

                    case 16:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("6", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("16", out value) :
                            sourceDocument.TryGetValue("5", out value);

                        break;

                    case 17:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                            sourceDocument.TryGetValue("11", out value) :
                            TaxAndApportion != 0 ?
                            sourceDocument.TryGetValue("17", out value) :
                            sourceDocument.TryGetValue("10", out value);

                        break;

                    // The balance row carries an empty base name, and order 19 has no case, so no
                    // share is recorded.
                    case 18:
                        value = new BsonString("");
                        isFieldIsAllowed = true;
                        break;

                    case 20:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("8", out value) :
                        sourceDocument.TryGetValue("7", out value);

                        break;

                    case 21:
                        isFieldIsAllowed = isSecondTableIsConfigueration ?
                        sourceDocument.TryGetValue("10", out value) :
                        sourceDocument.TryGetValue("9", out value);
                        break;
                }

                // Each order is visited once, so no key is added twice.
                if (isFieldIsAllowed && value != BsonNull.Value)
                {
                    destinationDocument.Add(new BsonElement(i.ToString(), value));
                }
            }

            // Both balances start at 0, so the result is also null when fields 7 and 9 were never
            // produced. Callers must handle a null document.
            if (newPrice == decimal.Zero && newPriceIncludingTax == decimal.Zero)
                return null;

            return destinationDocument;
        }
    }
}
