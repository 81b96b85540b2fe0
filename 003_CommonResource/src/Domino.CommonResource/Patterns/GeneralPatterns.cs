/*
 * Collects general regex strings for numbers, dates and times, Persian text, user names,
 * passwords, mobile and national identity numbers, currencies, IP addresses, file names and size
 * values in a <body> tag. Many end with $ but have no ^, so Regex.IsMatch with them checks only
 * how the input ends.
 */
namespace Domino.CommonResource.Patterns
{
    public static class GeneralPatterns
    {
        public static string NumericPattern = @"(\d+\.?|\.?\d+)$";
        public static string TextPhrase = @"[^\[\]]+";
        public static string PersianText = @"[\u0600-\u06FF0-9 ]+$";
        public static string UnsignedIntNumberPattern = @"\d+$";
        public static string IntNumberPattern = @"-?\d+$";
        public static string UnsignedNumberPattern = @"(\d+\.?|\.?\d+)$";
        /// <summary>
        /// "-12", "3." and ".5" match; with no start anchor, "1.5" matches too through its tail
        /// ".5".
        /// </summary>
        public static string NumberPattern = @"-?(\d+\.?|\.?\d+)$";
        public static string PersianDatePattern = @"(((1|2)\d{3})-(0[1-9]|1[0-2])-(0[1-9]|[1|2]\d|3[0-1]))|(((1||2)\d{3})-([1-9]|1[0-2])-([1-9]|[1|2]\d|3[0-1]))";
        /// <summary>
        /// Month and day may drop their leading zero and the day is optional: "1400/7" and
        /// "1400/07/15" both match.
        /// </summary>
        public static string OptionalDayPersianDatePattern = @"^((1||2)\d{3})\/((0?[1-9])|(1[0-2]))(\/((0?[1-9])|([12][0-9])|3[01]))?$";
        public static string PersianSingleDigitDatePattern = @"((1389)-(0?[1-9])-(0?[1-9]))";
        public static string NumbersWithComma = @"\d{1,3}(,\d{3})*";
        public static string NumberPatternValidation = @"\d+$";
        public static string MobilePattern = @"0?[9][0-9]{2}[0-9]{7}$";
        public static string UserNamrPattern = @"^[\u0600-\u06FF0-9A-Za-z_-]+$";

        public static string PasswordPattern =
            @"^[\u0600-\u06FFa-zA-Za-zA-Z0-9\^\`$%\!\@\#\&\+\-\<\>\€\£\¥\=\?\{\}\[\]\(\)\\_\/]+$";

        public static string NationalIdentityPattern = @"^\d{10}$";
        public static string ArithmeticPattern = @"[\+\-\*\/\(\)]+";
        public static string OnlyCurrencyPattern = @"^(IRR|USD|EUR|JPY|AED|KWD|CNY|SEK|NOK|RUB|INR|GBP|CAD|AUD|TRY|OMR|BHD|QAR|SAR|THB)$";
        // an amount of a cell: digits with thousands separators, a sign or parentheses for a negative ("(1,500)")
        public static string OnlyAmountPattern = @"^\(?-?\d[\d,]*(\.\d+)?\)?$";
        public static string TimePattern = @"([0-1][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$";
        public static string DatePartPattern = @"([0-9])|([0-2][0-9])|[3][0-1]$";
        public static string NumberRangePattern = @"^((\-?\d+)-(\-?\d+))$";
        /// <summary>
        /// Joined without an outer group, so the first alternative keeps only its trailing $: "7"
        /// and "-3-5" both match.
        /// </summary>
        public static string NumberOrRangePattern = UnsignedIntNumberPattern + "|" + NumberRangePattern;
        /// <summary>
        /// Parts are numbers or ranges, each allowed a trailing %, with commas between them:
        /// "1-5,10%,-3" matches.
        /// </summary>
        public static string NumberOrRangeCollectionPattern = @"^((\-?\d+%?|\-?\d+?)(-(\-?\d+%?|\-?\d+)?)?,?)+$";

        public static string LettersPattern = @"[A-Za-z]+";
        public static string DigitPattern= @"\d+";
        public static string SpecialCharactersPattern = @"[\`\~\!\@#\$\%\^\&\*\(\)\-\+\=\{\}\[\]\|\:\;\s<>\?\\\/]+";
        public static string IpPattern= @"\d{0,3}\.\d{0,3}\.\d{0,3}\.\d{0,3}(\/\d{0,2})?";

        public static string FileNamePattern = @"[^\<\>\:\""\/\\\|\?\*]+";
        // the value of the height/width of the <body> of a magazine page, in its style and in its attributes
        public static string BodyStyleHeightPersianStringPattern = @"(?<=<body[^>]*\sstyle\s*=\s*""[^""]*\bheight\s*:\s*)[^;""]*";
        public static string BodyStyleWidthPersianStringPattern = @"(?<=<body[^>]*\sstyle\s*=\s*""[^""]*\bwidth\s*:\s*)[^;""]*";
        /// <summary>
        /// The lookbehinds keep the tag text out of the match, so for &lt;body height="500"&gt; the
        /// value is just "500", and for a style of "height: 500px" it is "500px".
        /// </summary>
        public static string BodyAttributeHeightPersianStringPattern = @"(?<=<body[^>]*\sheight\s*=\s*"")[^""]*";
        public static string BodyAttributeWidthPersianStringPattern = @"(?<=<body[^>]*\swidth\s*=\s*"")[^""]*";
    }
}
