/*
 * Builds the regex strings that check the format names of dynamic table columns: booleans with an
 * optional color, money, enumerations and date layouts. Most strings are joined from smaller
 * pieces here or taken from TablePatterns and ListEnumrablePatterns. Static field initializers run
 * in textual order, so a composed field must stay below every piece it concatenates, or it would
 * read that piece as null and the concatenation would treat it as empty.
 */
using System;

namespace Domino.CommonResource.Patterns
{
    public static class DynamicTablesPatterns
    {
        public static String IsTableColumn = TablePatterns.IsTableColumn;
        public static String AcceptableColumnName = TablePatterns.AcceptableColumnName;
        public static String AcceptableColumnTypes = TablePatterns.AcceptableColumnTypes;
        private static String _acceptableBoolFormats = "(Boolean|Toggle|Check|Switch)";
        private static String _acceptableBoolColors = "(Color.{0,6})";
        /// <summary>
        /// Whole-string match: "Toggle" and "SwitchColorRed" both pass, the color being "Color"
        /// plus up to six characters of any kind.
        /// </summary>
        public static String AcceptableBoolFormat = "^" + _acceptableBoolFormats + _acceptableBoolColors + "?$";

        public static String IntMoneyFormat = "(IntMoney)";
        public static String DecimalMoneyFormat = "(DecMoney)";
        public static String AcceptableMoneyFormat = IntMoneyFormat + "|" + DecimalMoneyFormat;

        private static String _intEnum = "IntEnum";
        private static String _strEnum = "StrEnum";
        private static readonly String IntEnum = "^" + _intEnum + ListEnumrablePatterns.Enumerations + "$";


        private static readonly String StrEnum = "^" + _strEnum + ListEnumrablePatterns.Enumerations + "$";

        private static readonly String IntEnumList =
            "^" + _intEnum + "(List)" + ListEnumrablePatterns.Enumerations + "$";


        private static readonly String StrEnumList =
            "^" + _strEnum + "(List)" + ListEnumrablePatterns.Enumerations + "$";


        /// <summary>
        /// Each alternative keeps its own ^ and $ inside the outer group, so the input must be
        /// exactly one form, such as "StrEnumList" followed by text matching
        /// ListEnumrablePatterns.Enumerations.
        /// </summary>
        public static String AcceptableEnumFormat = "^(" + IntEnum + "|" + StrEnum + "|" + IntEnumList +
                                                    "|" + StrEnumList + ")$";


        public static String AcceptableJalaliDates =
            "((d{0,2}(/m{0,2}(/y{2,4})?)?)?(-{1}M{0,2}))|(M{0,2}(/d{0,2}(/y{2,4})?)?(-{1}d{0,2})?)|(M{0,2}(/y{2,4}(/d{0,2})?)?-{1}d{0,2})|(y{2,4}(/M{0,2}(/d{0,2})?)?-{1}d{0,2})|(d{0,2}(/y{2,4}(/M{0,2})?)?-{1}M{0,2})|(y{2,4}(/d{0,2}(/M{0,2})?)?-{1}M{0,2})";

        public static String AcceptableGaregorianDates =
            "(dd(/MM(/yyyy)?)?(-{1}MMMM)?)|(MM(/dd(/yyyy)?)?(-{1}dd)?)|(MMMM(/yyyy(/dd)?)?-{1}dd)|(yyyy(/MMMM(/dd)?)?-{1}dd)|(dd(/yyyy(/MMMM)?)?-{1}MMMM)|(yyyy(/dd(/MMMM)?)?-{1}MMMM)";

        /// <summary>
        /// Example: "dd/MM/yyyy" passes only through the first Gregorian branch, since every Jalali
        /// branch either needs a '-' or fails at the first 'd'.
        /// </summary>
        public static String AcceptableDateFormat = "^(" + AcceptableJalaliDates + "|" + AcceptableGaregorianDates + ")$";
    }
}
