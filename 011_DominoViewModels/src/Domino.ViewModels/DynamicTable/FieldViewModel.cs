/*
 * Describes one column of a dynamic table and turns the raw cells of its definition into typed
 * settings. CheckColumnName, CheckColumnType, CheckColumnFormat and CheckColumnIndex each take one
 * trimmed or raw cell and a column number. Each returns an ErrorMessage tagged with row 1, 2, 3 or
 * 4 and that column, or returns null after storing the parsed value on this instance.
 * CheckColumnFormat branches on the DataType that CheckColumnType stores, so the type cell must be
 * checked first. The public IsValid methods and HasUniqueKeysAndValues give plain true or false
 * checks, and SetDefaultFormat fills in missing formats for each type.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using TableEnums = Domino.CommonResource.Enums.TableEnums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
    /// <summary>
    /// FluentValidation's Validator attribute binds DynamicTableFiledValidator to this model.
    /// </summary>
    [Validator(typeof(DynamicTableFiledValidator))]
    public class FieldViewModel
    {
        public string FieldName { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Set by CheckColumnType; CheckColumnFormat and SetDefaultFormat both branch on it.
        /// </summary>
        public TableEnums.DataType DataType { get; set; }
        /// <summary>
        /// Format string for Date, Money and Boolean columns; CheckColumnFormat leaves it untouched
        /// for String, Number, Text and Enum.
        /// </summary>
        public string DataFormat { get; set; }
        public bool Primary { get; set; }
        /// <summary>
        /// CheckColumnIndex sets this to true only when the index cell is exactly x or X.
        /// </summary>
        public bool Index { get; set; }
        /// <summary>
        /// Enum options filled by CheckColumnFormat: each Value comes from the bracket before the
        /// colon and each Text from the bracket after it.
        /// </summary>
        public List<CommonSelectItem<string>> DataFormats { get; set; }

        /// <summary>
        /// String and Number formats are always cleared, even when one is set. Money, Date and
        /// Boolean get a default only when their format is empty, so an existing format is kept.
        /// Enum and Text have no case here and are left as they are.
        /// </summary>
        public void SetDefaultFormat()
        {
            switch (DataType)
            {
                case TableEnums.DataType.String:
                case TableEnums.DataType.Number:
                    DataFormat = "";
                    break;
                case TableEnums.DataType.Money:
                    if (string.IsNullOrEmpty(DataFormat))
                    {
                        DataFormat = "1";
                    }
                    break;
                case TableEnums.DataType.Date:
                    if (string.IsNullOrEmpty(DataFormat))
                    {
                        DataFormat = "yyyy/mm/dd";
                    }
                    break;
                case TableEnums.DataType.Boolean:
                    if (string.IsNullOrEmpty(DataFormat))
                    {
                        DataFormat = "false|true";
                    }
                    break;
            }
        }

        public bool IsValidColumnName(string name)
        {
            return RegexHandler.IsMatch(name, DynamicTablesPatterns.AcceptableColumnName);
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits, so the format must contain exactly one pipe before
        /// the regex runs. "No|Yes" reaches the regex; "a|b|c" has two pipes and fails without it.
        /// </summary>
        public bool IsValidBoolFormat(string format)
        {
            return format.Contains("|") &&
                format.Count(a => a == '|') == 1 &&
                RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableBoolFormat);
        }

        /// <summary>
        /// The format's length must be 8, 10, 11 or 13 and it must match the date regex. Lengths 8
        /// and 11 need nothing more, while lengths 10 and 13 also need two equal separator
        /// characters.
        /// </summary>
        public bool IsValidDateFormat(string format)
        {
            int[] okLens = new[] { 8, 10, 11, 13 };
            return okLens.Contains(format.Length) &&
                 RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableDateFormat, true) &&
                 ((format.Length == 8 || format.Length == 11) ||
                 (format.Length == 10 && format[4] == format[7]) ||
                 (format.Length == 13 && format[5] == format[9]));
        }

        /// <summary>
        /// True only for a non-empty list whose items all have non-empty Text and Value.
        /// </summary>
        public bool IsValidEnumFormat(List<CommonSelectItem<string>> formats)
        {
            return formats.Any() &&
                !formats.Any(a => string.IsNullOrEmpty(a.Text)) &&
                !formats.Any(a => string.IsNullOrEmpty(a.Value));
        }

        /// <summary>
        /// Groups by exact string, so any repeated Text or repeated Value makes this false; an
        /// empty list returns true.
        /// </summary>
        public bool HasUniqueKeysAndValues(List<CommonSelectItem<string>> formats)
        {
            var textGroup = formats.GroupBy(a => a.Text).ToList();
            var valueGroup = formats.GroupBy(a => a.Value).ToList();
            return !textGroup.Any(a => a.Count() > 1) &&
                !valueGroup.Any(a => a.Count() > 1);
        }

        public bool IsValidMoneyFormat(string format)
        {
            return RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableMoneyFormat);
        }

        /// <summary>
        /// Checks run in order: missing name, then illegal characters, then a repeat of a FieldName
        /// already in result.Fields. The first failure wins.
        /// </summary>
        public ErrorMessage CheckColumnName(string name, int col, TableViewModel result)
        {
            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(name))
            {
                validationError.Code = ErrorCodes.UndefinedColumnName;
            }
            else if (!IsValidColumnName(name))
            {
                validationError.Code = ErrorCodes.IllegalCharacter;
            }
            else if (result.Fields.Any(a => a.FieldName == name))
            {
                validationError.Code = ErrorCodes.RepeatedColumnName;
            }

            if (!string.IsNullOrEmpty(validationError.Code))
            {
                // Name errors are always reported at row 1, with the caller's column number.
                validationError.KeyValues.Add(new KeyValuePair { Key = "row", Value = 1.ToString() });
                validationError.KeyValues.Add(new KeyValuePair { Key = "col", Value = col.ToString() });
                return validationError;
            }
            // FieldName is written only after every check passes, so a rejected cell leaves it
            // unchanged.
            FieldName = name.ClearInput(true);
            return null;
        }

        public ErrorMessage CheckColumnType(string type, int col)
        {
            // Trimming runs before the empty test, so a cell holding only spaces gives
            // UndefinedDataType and not UnKnownDataType.
            type = type.Trim();
            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(type))
            {
                validationError.Code = ErrorCodes.UndefinedDataType;
            }
            else if (!RegexHandler.IsMatch(type, DynamicTablesPatterns.AcceptableColumnTypes, true))
            {
                validationError.Code = ErrorCodes.UnKnownDataType;
            }

            if (!string.IsNullOrEmpty(validationError.Code))
            {
                validationError.KeyValues.Add(new KeyValuePair { Key = "row", Value = 2.ToString() });
                validationError.KeyValues.Add(new KeyValuePair { Key = "col", Value = col.ToString() });
                return validationError;
            }
            // The explicit cast from the nullable result throws InvalidOperationException when
            // GetDynamicDatatype returns null. The regex above must therefore pass only signs the
            // mapping knows.
            DataType = (TableEnums.DataType)GetDynamicDatatype(type);
            return null;
        }

        /// <summary>
        /// Needs DataType from CheckColumnType. String, Number and Text have no case, so the
        /// default empty ErrorMessage passes and no format is stored for them.
        /// </summary>
        public ErrorMessage CheckColumnFormat(string format, int col)
        {
            var validationError = new ErrorMessage();
            format = format.Trim();
            switch (DataType)
            {
                case TableEnums.DataType.Boolean:
                    validationError = CheckBoolFormat(format);
                    break;
                case TableEnums.DataType.Date:
                    validationError = CheckDateFormat(format);
                    break;
                case TableEnums.DataType.Enum:
                    validationError = CheckEnumFormat(format);
                    break;
                case TableEnums.DataType.Money:
                    format = format.Trim();
                    validationError = CheckMoneyFormat(format);
                    break;
            }
            // Every check helper returns an ErrorMessage and never null, so reading Code is safe
            // here; format errors are reported at row 3.
            if (!string.IsNullOrEmpty(validationError.Code))
            {
                validationError.KeyValues.Add(new KeyValuePair { Key = "row", Value = 3.ToString() });
                validationError.KeyValues.Add(new KeyValuePair { Key = "col", Value = col.ToString() });
                return validationError;
            }
            switch (DataType)
            {
                case TableEnums.DataType.Date:
                case TableEnums.DataType.Money:
                case TableEnums.DataType.Boolean:
                    DataFormat = format.ClearInput(true);
                    break;
                case TableEnums.DataType.Enum:
                    // Enum options are parsed only after CheckEnumFormat has passed, which
                    // ExtractEnumDataFormat relies on.
                    DataFormats = ExtractEnumDataFormat(format);
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Turns a validated "[1|2]:[Yes|No]" into two items, Value "1" with Text "Yes" and Value
        /// "2" with Text "No". Only Text goes through ClearInput.
        /// </summary>
        private List<CommonSelectItem<string>> ExtractEnumDataFormat(string dataFormat)
        {
            string[] dataFormatSplittedByColons = dataFormat.Trim().Split(':');
            // After validation each part starts with "[", so IndexOf returns 0 and Substring(1)
            // drops the bracket; Remove then cuts from the first "]".
            string key = dataFormatSplittedByColons[0].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var values = key.Remove(key.IndexOf("]")).Split('|').ToList();
            // The index taken from the first part is also 0 for the second part, because both were
            // checked to begin with "[".
            string valueTemp = dataFormatSplittedByColons[1].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var texts = valueTemp.Remove(valueTemp.IndexOf("]")).Split('|').ToList();
            List<CommonSelectItem<string>> dataFormatPairs = new List<CommonSelectItem<string>>();
            // Loops over the keys; the equal-count check in CheckEnumFormat keeps texts[i] in
            // range.
            for (int i = 0; i < values.Count; i++)
            {
                dataFormatPairs.Add(new CommonSelectItem<string> { Value = values[i], Text = texts[i].ClearInput(true) });
            }
            return dataFormatPairs;
        }

        /// <summary>
        /// An empty or null cell is accepted and leaves Index unchanged.
        /// </summary>
        public ErrorMessage CheckColumnIndex(string index, int col)
        {
            if (string.IsNullOrEmpty(index))
            {
                return null;
            }
            // The match is exact with no trimming, so " x" or "yes" set Index to false and return
            // an error at row 4.
            Index = index == "x" || index == "X";

            if (!Index)
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.UnAcceptableSignForIndex,
                    KeyValues =
                    {
                        new KeyValuePair {Key = "row", Value = 4.ToString()},
                        new KeyValuePair {Key = "col", Value = col.ToString()}
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// The rules run in order and only the first failing one sets Code: empty, no pipe, more
        /// than one pipe, then the regex. If all pass, Code stays null.
        /// </summary>
        private ErrorMessage CheckBoolFormat(string format)
        {
            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(format))
            {
                validationError.Code = ErrorCodes.RequiredBoolFormat;
            }
            else if (!format.Contains("|"))
            {
                validationError.Code = ErrorCodes.BoolValuesShouldBeSeparatedByPipe;
            }
            else if (format.Count(a => a == '|') > 1)
            {
                validationError.Code = ErrorCodes.BoolValuesShouldBeJustTwoItems;
            }
            else if (!RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableBoolFormat))
            {
                validationError.Code = ErrorCodes.BoolItemsFormatNotAcceptable;
            }
            return validationError;
        }

        /// <summary>
        /// Same rules as IsValidDateFormat, but each one reports its own code in this order: empty,
        /// length, illegal characters, unequal separators.
        /// </summary>
        private ErrorMessage CheckDateFormat(string format)
        {
            int[] okLens = new[] { 8, 10, 11, 13 };
            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(format))
            {
                validationError.Code = ErrorCodes.RequiredDateFormat;
            }

            else if (!okLens.Contains(format.Length))
            {
                validationError.Code = ErrorCodes.DateFormatCharactersCountNotCorrect;
            }

            else if (!RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableDateFormat, true))
            {
                validationError.Code = ErrorCodes.DateFormatHasIllegalCharacters;
            }

            else if ((format.Length == 10 && format[4] != format[7]) || (format.Length == 13 && format[5] != format[9]))
            {
                validationError.Code = ErrorCodes.DateSeparatorsMustBeTheSame;
            }

            return validationError;

        }

        /// <summary>
        /// Each step assumes the earlier ones passed, so later helpers can index both colon parts
        /// and find their brackets. Only the first failing rule is reported.
        /// </summary>
        private ErrorMessage CheckEnumFormat(string format)
        {

            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(format))
            {
                validationError.Code = ErrorCodes.RequiredEnumFormat;
            }
            else if (!HasEnumFormatTwoParts(format))
            {
                validationError.Code = ErrorCodes.EnumFormatNeedsTwoParts;
            }
            else if (!AreEnumFormatPartsCorrect(format))
            {
                validationError.Code = ErrorCodes.EnumFormatPartsMustBeInBracket;
            }
            else if (!format.Contains("|"))
            {
                validationError.Code = ErrorCodes.EnumValuesShouldBeSeparatedByPipe;
            }
            else if ((format.Count(a => a == '|') == 1 && format.StartsWith("|")) ||
                format.EndsWith("|"))
            {
                validationError.Code = ErrorCodes.EnumsValuesMustBeMoreThanOne;
            }
            else if (format.Contains("||"))
            {
                validationError.Code = ErrorCodes.EnumValuesCantBeNullOrEmpty;
            }
            else if (!RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableEnumFormat))
            {
                validationError.Code = ErrorCodes.EnumValuesFormatNotAcceptable;
            }
            else if (!AreEnumFormatPartsEqual(format))
            {
                validationError.Code = ErrorCodes.EnumKeysAndValuesMustBeEqualInNumbers;
            }
            else if (!AreEnumFormatPartsUnique(format))
            {
                validationError.Code = ErrorCodes.EnumKeysAndValuesMustBeUnique;
            }
            return validationError;
        }

        /// <summary>
        /// Split gives exactly two parts only when there is exactly one colon; "[a]:[b]:[c]" gives
        /// three and fails.
        /// </summary>
        private bool HasEnumFormatTwoParts(string format)
        {
            if (!format.Contains(":"))
            {
                return false;
            }

            string[] dataFormatSplittedByColons = format.Trim().Split(':');
            return dataFormatSplittedByColons.Length == 2;
        }

        /// <summary>
        /// Parts are not trimmed one by one, so "[a] : [b]" fails because of the spaces around the
        /// colon.
        /// </summary>
        private bool AreEnumFormatPartsCorrect(string format)
        {
            string[] dataFormatSplittedByColons = format.Trim().Split(':');

            foreach (var dataFormatPairs in dataFormatSplittedByColons)
            {
                if (!dataFormatPairs.StartsWith("[") || !dataFormatPairs.EndsWith("]"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the number of pipe-separated items inside each bracket; "[1|2|3]:[A|B]" gives 3
        /// against 2 and returns false.
        /// </summary>
        private bool AreEnumFormatPartsEqual(string format)
        {
            string[] dataFormatSplittedByColons = format.Trim().Split(':');
            string key = dataFormatSplittedByColons[0].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var keys = (key.Remove(key.IndexOf("]")).Split('|')).ToList();
            string valueTemp = dataFormatSplittedByColons[1].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var values = (valueTemp.Remove(valueTemp.IndexOf("]")).Split('|')).ToList();
            return values.Count == keys.Count;
        }

        /// <summary>
        /// Keys are checked before values, using exact string matches; "[1|1]:[A|B]" fails on the
        /// keys.
        /// </summary>
        private bool AreEnumFormatPartsUnique(string format)
        {
            string[] dataFormatSplittedByColons = format.Trim().Split(':');
            string key = dataFormatSplittedByColons[0].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var keys = (key.Remove(key.IndexOf("]")).Split('|')).ToList();
            if (keys.GroupBy(a => a).ToList().Any(a => a.Count() > 1))
            {
                return false;
            }
            string valueTemp = dataFormatSplittedByColons[1].Substring(dataFormatSplittedByColons[0].IndexOf("[") + 1);
            var values = (valueTemp.Remove(valueTemp.IndexOf("]")).Split('|')).ToList();
            return !values.GroupBy(a => a).ToList().Any(a => a.Count() > 1);
        }

        /// <summary>
        /// An empty format gives RequiredMoneyFormat; any other text must match the money regex.
        /// </summary>
        private ErrorMessage CheckMoneyFormat(string format)
        {
            var validationError = new ErrorMessage();
            if (string.IsNullOrEmpty(format))
            {
                validationError.Code = ErrorCodes.RequiredMoneyFormat;
            }
            else if (!RegexHandler.IsMatch(format, DynamicTablesPatterns.AcceptableMoneyFormat))
            {
                validationError.Code = ErrorCodes.MoneyFormatNotAcceptable;
            }

            return validationError;
        }

        /// <summary>
        /// Maps one letter in either case: T String, C Money, D Date, V Enum, N Number, L Boolean,
        /// E Text. Any other string, such as "tt", gives null.
        /// </summary>
        private TableEnums.DataType? GetDynamicDatatype(string sign)
        {
            switch (sign)
            {
                case "T":
                case "t":
                    return TableEnums.DataType.String;
                case "C":
                case "c":
                    return TableEnums.DataType.Money;
                case "D":
                case "d":
                    return TableEnums.DataType.Date;
                case "V":
                case "v":
                    return TableEnums.DataType.Enum;
                case "N":
                case "n":
                    return TableEnums.DataType.Number;
                case "L":
                case "l":
                    return TableEnums.DataType.Boolean;
                case "E":
                case "e":
                    return TableEnums.DataType.Text;
                default:
                    return null;
            }
        }
    }
}
