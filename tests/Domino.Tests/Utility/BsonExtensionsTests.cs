/*
 * Checks the conversions between a dynamic table's cell text and BSON values for each column data
 * type. Text goes to a BsonValue, a stored value goes back to display text, and text that cannot
 * convert gives an error code. Enum columns use the shared Items map from stored key to shown
 * text, and Bool columns take a format of two pipe-separated texts.
 */
using System;
using System.Collections.Generic;
using Domino.CommonResource.Constants;
using Domino.Utility.Extensions;
using MongoDB.Bson;
using Xunit;
using DataType = Domino.CommonResource.Enums.TableEnums.DataType;

namespace Domino.Tests.Utility
{
    public class BsonExtensionsTests
    {
        /// <summary>
        /// Key to display text for Enum columns. Conversion accepts either the key or its text and
        /// stores the key.
        /// </summary>
        private static readonly Dictionary<string, string> Items = new Dictionary<string, string> { { "1", "الف" }, { "2", "ب" } };

        /// <summary>
        /// Int text may use Persian digits and is stored as a long. A Bool format lists the false
        /// text before the true one, so the second text becomes true. Enum text may be an item's
        /// text or its key, and both store the key.
        /// </summary>
        [Theory]
        [InlineData("۱۲۳۴۵", DataType.Int, "", 12345L)]
        [InlineData("بله", DataType.Bool, "خیر|بله", true)]
        [InlineData("ب", DataType.Enum, "", "2")]
        [InlineData("2", DataType.Enum, "", "2")]
        public void CellTextBecomesTheColumnsValue(string text, DataType type, string format, object expected)
        {
            Assert.Equal(BsonValue.Create(expected), text.ConvertToBsonValue(type, format, Items));
        }

        [Fact]
        public void PersianDateColumnsStoreTheGregorianDay()
        {
            // A jyyyy format marks a Persian date, which is stored as the Gregorian day it names.
            var stored = "1403/01/01".ConvertToBsonValue(DataType.Date, "jyyyy/MM/dd", null);

            // The stored instant is shifted back by the UTC offset before taking its day, so the
            // check compares calendar days rather than instants.
            Assert.Equal(new DateTime(2024, 3, 20), stored.ToUniversalTime().AddUtcOffset().Date);
        }

        /// <summary>
        /// DecMoney keeps the fraction with group separators, while IntMoney rounds to a whole
        /// number, so .5 rounds up.
        /// </summary>
        [Theory]
        [InlineData(true, DataType.Bool, "خیر|بله", "بله")]
        [InlineData("1", DataType.Enum, "", "الف")]
        [InlineData(1234567.5, DataType.Money, "DecMoney", "1,234,567.5")]
        [InlineData(1234567.5, DataType.Money, "IntMoney", "1,234,568")]
        public void StoredValuesAreShownInTheColumnsFormat(object value, DataType type, string format, string expected)
        {
            Assert.Equal(expected, BsonValue.Create(value).BsonToDisplayingString(type, format, Items));
        }

        /// <summary>
        /// Text with a fraction fails the Int check too, month 13 fails the Persian date check, and
        /// text matching no item fails the Enum format. Valid text gives an empty string, not null.
        /// </summary>
        [Theory]
        [InlineData("12a", DataType.Int, "", ErrorCodes.AssignedValueMustBeInt)]
        [InlineData("1403/13/01", DataType.Date, "jyyyy/MM/dd", ErrorCodes.AssignedValueMustBePersianDate)]
        [InlineData("ج", DataType.Enum, "", ErrorCodes.AssignedValueMustBeCompatibleWithFormat)]
        [InlineData("12.5", DataType.Int, "", ErrorCodes.AssignedValueMustBeInt)]
        [InlineData("12", DataType.Int, "", "")]
        public void ConvertingErrorNamesTheExpectedKind(string text, DataType type, string format, string expected)
        {
            Assert.Equal(expected, text.CatchConvertingError(type, format, Items));
            // IsBsonNull treats null and whitespace-only text as null, but not "0".
            Assert.True(((object)null).IsBsonNull() && " ".IsBsonNull() && !"0".IsBsonNull());
        }
    }
}
