/*
 * Holds the filter criteria for adjustment searches and turns the free-text CodeRange into typed
 * code conditions. A caller sets CodeRange and then calls ExtractCodeSearchConditions, which fills
 * Code, CodeRangeEnd, CodePattern and ForbiddenCodes. Reading those properties before the call
 * gives their defaults. The constructor gives every list property an empty list, so consumers can
 * enumerate them without null checks unless a caller later sets one to null.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Patterns;

namespace Domino.ViewModels
{
    public class AdjustmentFilterModel : GroupingFilterModel
    {
        #region Constructors
        /// <summary>
        /// Runs the base constructor first and then replaces each list with an empty one.
        /// ForbiddenCodes stays empty unless the pattern branch of ExtractCodeSearchConditions
        /// runs.
        /// </summary>
        public AdjustmentFilterModel():base()
        {
            LeavesIdList= new List<int>() ;
            ForbiddenCodes = new List<int>();
            Tags = new List<string>();
            TagIdList = new List<int>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tries the CodeRange forms in a fixed order and stops at the first match: a plain
        /// unsigned number, then an integer range, then a like-style pattern search. The
        /// single-number test comes first, so a lone number is never handled as a range. Null or
        /// empty input, or input matching no form, changes nothing.
        /// </summary>
        public void ExtractCodeSearchConditions()
        {
            if (string.IsNullOrEmpty(CodeRange)) return;
            if (RegexHandler.IsMatch(CodeRange, GeneralPatterns.UnsignedIntNumberPattern, false))
            {
                int code;
                // TryParse fails for digits above int.MaxValue (2147483647). Code then keeps its
                // earlier value.
                if (int.TryParse(CodeRange, out code)) Code = code;
                return;
            }
            if (RegexHandler.IsMatch(CodeRange, SearchPatterns.IntRangePattern, false))
            {
                var rangeEnds = SearchHelper.GetRangeEnds(CodeRange);
                // Item1 goes to Code and Item2 to CodeRangeEnd exactly as the helper returns them,
                // without reordering.
                Code = rangeEnds.Item1;
                CodeRangeEnd = rangeEnds.Item2;
                return;
            }
            if (SearchHelper.IsPatternSearching(CodeRange) && SearchHelper.IsLikePattern(SearchHelper.GetPatternSearchKey(CodeRange)))
            {
                var patternSearchParts = SearchHelper.GetLikeSearchParts(SearchHelper.GetPatternSearchKey(CodeRange));
                CodePattern = patternSearchParts.Item1;
                // Replaces the constructor's empty list. int.Parse throws if any returned part is
                // not an integer within range, and by then CodePattern has already been set.
                ForbiddenCodes = patternSearchParts.Item2.Select(int.Parse).ToList();
            }
        }
        #endregion

        #region Properties

        public int? TreeId { get; set; }

        public int? CompanyId { get; set; }
        public int? BalanceSheetId { get; set; }

        public string CodeRange { get; set; }

        public bool JustIneffective { get; set; }

        public bool Empty { get; set; }

        public bool WithVariance { get; set; }

        public string UserId { get; set; }

        public bool ProfileIncluded { get; set; }

        public AmountType AmountType { get; set; }

         public DisplayType? DisplayType { get; set; }

        public StateType? StateType { get; set; }

        public List<string> Tags { get; set; }
        public int NodeId { get; set; }

        public bool ShowAll { get; set; }

        public bool IsCreditor { get; set; }

        public int PeriodId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int CurrentCompanyId { get; set; }
        public List<int> LeavesIdList { get; set; }
        public int Code { get; set; }
        public int CodeRangeEnd { get; set; }
        public string CodePattern { get; set; }
        public List<int> ForbiddenCodes { get; set; }

        public List<int> TagIdList { get; set; }
        #endregion
    }
}
