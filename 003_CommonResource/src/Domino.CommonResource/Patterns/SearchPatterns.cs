/*
 * Regular-expression strings held in public static fields rather than constants, so any code can
 * reassign them at run time.
 */
using System.Web;

namespace Domino.CommonResource.Patterns
{
    public static class SearchPatterns
    {
        #region General search patterns to be used in the text search ing
        public static string PatternSearchPhrase = @"[0-9۰-۹\u0626\u06cc\u06a9\u0620-\u064a\u067e\u0686\u0698\u06af\u0621-\u0625\u067e-\u06af\u06ad_A-Za-z-#-_ -.() /]+";
        /// <summary>
        /// This, HavePatternCharacters and PatternDetection are the same expression, matching runs
        /// of hyphens, asterisks, Arabic question marks "؟" or ASCII "?"; in "ab*c" it finds "*".
        /// </summary>
        public static string InvalidSimpleSearchPhrase = @"[-*؟\?]+";
        public static string HavePatternCharacters = @"[-*؟\?]+";
        public static string CodeSearchPattern = @"[a-zA-Z0-9۱۲۳۴۵۶۷۸۹۰]+";
        public static string PatternDetection = @"[-*؟\?]+";
        /// <summary>
        /// Matches runs of anything other than hyphens and digits: "10-20" has no match, while "10
        /// to 20" matches " to ". In .NET, \d also covers Persian digits.
        /// </summary>
        public static string IntRangePattern = @"[^-\d]+";
        #endregion General search pattern
    }
}
