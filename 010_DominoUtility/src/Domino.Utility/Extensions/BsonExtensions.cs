/*
 * Converts dynamic-table cell values between raw input, stored BSON values and display text,
 * choosing the conversion by the column's DataType and its format string. ConvertToBsonValue is
 * the single parser: CheckToBsonValue and CatchConvertingError both call it and treat its
 * exceptions as "not convertible", while BsonToDisplayingString reverses it for showing. Bool and
 * Enum columns share ParseBool and FindEnumKey, so input and display read the same format rules.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Patterns;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DataType = Domino.CommonResource.Enums.TableEnums.DataType;

namespace Domino.Utility.Extensions
{
    /// <summary>
    /// تبدیل مقادیر ورودی جداول پویا به مقدار bson ستون، بر پایه نوع و قالب ستون
    /// (قالب تاریخ شمسی با j آغاز می شود، قالب داده منطقی "متن نادرست|متن درست" است و قالب مجموعه، کلید و متن گزینه ها)
    /// </summary>
    public static class BsonExtensions
    {
        private const char BoolFormatSeparator = '|';
        private const string PersianDateFormatBeginning = "j";
        /// <summary>
        /// Float allows a sign, a decimal point and exponent notation, and AllowThousands allows
        /// commas, so "1,234.5" and "-1.5e3" both parse; currency symbols are rejected.
        /// </summary>
        private const NumberStyles NumberStyle = NumberStyles.Float | NumberStyles.AllowThousands;

        public static bool IsBsonNull(this object value)
        {
            // Blank or whitespace-only strings count as null, so an empty form field is stored as
            // BsonNull rather than failing to parse.
            return value == null || value is DBNull || (value is BsonValue bsonValue && bsonValue.IsBsonNull) ||
                   (value is string text && string.IsNullOrWhiteSpace(text));
        }

        public static BsonValue ConvertToBsonValue(this object value, DataType dataType, string dataFormat, Dictionary<string, string> dataFormats)
        {
            if (value.IsBsonNull())
                return BsonNull.Value;

            // The text is built with the invariant culture, so boxed numbers and dates from any
            // culture reach the parsers in one form.
            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim().ApplyNumberRules();

            switch (dataType)
            {
                case DataType.Int:
                    // Parsing goes through decimal first so that "1,200.0" is accepted;
                    // Convert.ToInt64 then rounds to the nearest even integer, e.g. "2.5" becomes
                    // 2, which CatchConvertingError detects and reports.
                    return new BsonInt64(Convert.ToInt64(decimal.Parse(text, NumberStyle, CultureInfo.InvariantCulture)));
                case DataType.Decimal:
                    return new BsonDouble(double.Parse(text, NumberStyle, CultureInfo.InvariantCulture));
                case DataType.Money:
                    return new BsonDecimal128(decimal.Parse(text, NumberStyle, CultureInfo.InvariantCulture));
                case DataType.DateTime:
                    // A DateTime value is used as is; only text goes through the Persian or
                    // invariant parser before the local UTC offset is added.
                    var date = value is DateTime dateTime
                        ? dateTime
                        : IsPersianDateFormat(dataFormat) ? text.ToGeorgianDate() : DateTime.Parse(text, CultureInfo.InvariantCulture);
                    return new BsonDateTime(date.AddUtcOffset());
                case DataType.Bool:
                    return new BsonBoolean(value is bool boolean ? boolean : ParseBool(text, dataFormat));
                case DataType.Enum:
                    return new BsonString(FindEnumKey(text, dataFormats));
                default:
                    return new BsonString(text);
            }
        }

        /// <summary>
        /// تبدیل مقدار به نوع ستون؛ مقدار تبدیل نشدنی تهی (BsonNull) می شود
        /// </summary>
        public static BsonValue CheckToBsonValue(this object value, DataType dataType, string dataFormat)
        {
            // Null dataFormats are passed, so an Enum column accepts any text here, and an input
            // such as "abc" in an Int column yields BsonNull instead of an exception.
            return string.IsNullOrEmpty(value.CatchConvertingError(dataType, dataFormat, null))
                ? value.ConvertToBsonValue(dataType, dataFormat, null)
                : BsonNull.Value;
        }

        /// <summary>
        /// متن نمایشی مقدار ستون، بر پایه نوع و قالب ستون (متن گزینه های مجموعه از dataFormats)
        /// </summary>
        public static string BsonToDisplayingString(this object value, DataType dataType, string dataFormat, Dictionary<string, string> dataFormats)
        {
            var bsonValue = value as BsonValue ?? BsonValue.Create(value);
            if (bsonValue.IsBsonNull)
                return string.Empty;

            switch (dataType)
            {
                case DataType.Int:
                case DataType.Decimal:
                    // A BsonDouble is reparsed as a decimal from its string form, with ten decimal
                    // places passed to DecimalToShowFormat.
                    return decimal.Parse(bsonValue.ToString(), NumberStyle, CultureInfo.InvariantCulture).DecimalToShowFormat(10, false);
                case DataType.Money:
                    // A Decimal128 is read directly, avoiding a round trip through text; other
                    // BSON numbers are converted from their string.
                    var money = Convert.ToDecimal(bsonValue.IsDecimal128 ? (object)bsonValue.AsDecimal : bsonValue.ToString(), CultureInfo.InvariantCulture);
                    return money.DecimalToShowFormat(IsIntMoneyFormat(dataFormat) ? 0 : 2);
                case DataType.DateTime:
                    // Stored dates are normalised to UTC and shifted by the local offset,
                    // mirroring the offset that ConvertToBsonValue added.
                    var date = bsonValue.ToUniversalTime().AddUtcOffset();
                    return IsPersianDateFormat(dataFormat) ? date.ToPersianDate() : date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                case DataType.Bool:
                    var items = string.IsNullOrEmpty(dataFormat) ? new string[0] : dataFormat.Split(BoolFormatSeparator);
                    var boolean = bsonValue.IsBoolean ? bsonValue.AsBoolean : ParseBool(bsonValue.ToString(), dataFormat);
                    // With format "No|Yes", true shows "Yes" and false shows "No"; any other
                    // format shows "True" or "False".
                    return items.Length == 2 ? items[boolean ? 1 : 0] : boolean.ToString();
                case DataType.Enum:
                    var key = bsonValue.ToString();
                    return dataFormats != null && dataFormats.TryGetValue(key, out var text) ? text : key;
                default:
                    return bsonValue.ToString();
            }
        }

        /// <summary>
        /// کد خطای تبدیل مقدار به نوع ستون؛ اگر تبدیل شدنی باشد خالی
        /// </summary>
        public static string CatchConvertingError(this object value, DataType dataType, string dataFormat, Dictionary<string, string> dataFormats)
        {
            try
            {
                // Any exception type outside the filter below is not caught here and reaches the
                // caller.
                var bsonValue = value.ConvertToBsonValue(dataType, dataFormat, dataFormats);

                // مقدار اعشاری در ستون عدد صحیح پذیرفته نیست (تبدیل، مقادیر محاسبه شده را گرد می کند)
                if (dataType == DataType.Int && !bsonValue.IsBsonNull &&
                    decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim().ApplyNumberRules(), NumberStyle, CultureInfo.InvariantCulture) != bsonValue.AsInt64)
                    return ErrorCodes.AssignedValueMustBeInt;

                return string.Empty;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is KeyNotFoundException)
            {
                // The error code follows the column type, so an unknown enum text
                // (KeyNotFoundException) or a bad boolean falls to the generic format error.
                switch (dataType)
                {
                    case DataType.Int:
                        return ErrorCodes.AssignedValueMustBeInt;
                    case DataType.Decimal:
                        return ErrorCodes.AssignedValueMustBeDouble;
                    case DataType.Money:
                        return ErrorCodes.AssignedValueMustBePrice;
                    case DataType.DateTime:
                        return IsPersianDateFormat(dataFormat) ? ErrorCodes.AssignedValueMustBePersianDate : ErrorCodes.AssignedValueMustBeGregorianDate;
                    default:
                        return ErrorCodes.AssignedValueMustBeCompatibleWithFormat;
                }
            }
        }

        private static bool IsIntMoneyFormat(string dataFormat)
        {
            return !string.IsNullOrEmpty(dataFormat) && Regex.IsMatch(dataFormat, DynamicTablesPatterns.IntMoneyFormat);
        }

        private static bool IsPersianDateFormat(string dataFormat)
        {
            return !string.IsNullOrEmpty(dataFormat) && dataFormat.StartsWith(PersianDateFormatBeginning);
        }

        private static bool ParseBool(string text, string dataFormat)
        {
            var items = string.IsNullOrEmpty(dataFormat) ? new string[0] : dataFormat.Split(BoolFormatSeparator);
            if (items.Length == 2)
            {
                // The format's words take priority, e.g. "Yes" gives true with "No|Yes"; otherwise
                // "1" and "0" are accepted, and bool.Parse throws a FormatException on anything
                // else.
                if (text == items[1].Trim()) return true;
                if (text == items[0].Trim()) return false;
            }

            if (text == "1") return true;
            if (text == "0") return false;
            return bool.Parse(text);
        }

        private static string FindEnumKey(string text, Dictionary<string, string> dataFormats)
        {
            // An input that is already a key is kept, e.g. "2" with {"2": "Active"} stays "2";
            // otherwise the item text is looked up, so "Active" also maps to "2".
            if (dataFormats == null || dataFormats.Count == 0 || dataFormats.ContainsKey(text))
                return text;

            var item = dataFormats.FirstOrDefault(a => a.Value == text);
            // The default pair has a null key only when no item text matched.
            if (item.Key == null)
                throw new KeyNotFoundException($"'{text}' is not an item of the column.");

            return item.Key;
        }
    }
}
