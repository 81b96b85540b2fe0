/*
 * Turns a raw search key into either a plain key or a LIKE pattern plus a list of excluded
 * matches, using SearchHelper. ForbiddenMatches is filled only as a side effect of reading
 * LikePattern, so LikePattern must be read first.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System.Collections.Generic;
using Domino.Utility.Helper;

namespace Domino.ViewModels
{
    public class SearchingModel
    {
        public SearchingModel()
        {
            SearchKey = string.Empty;
            ForbiddenMatches = new List<string>();
        }
        public string SearchKey { get; set; }

        /// <summary>
        /// Recomputed on every read, so changes to SearchKey show at once.
        /// </summary>
        public string SimpleSearchKey => SearchKey.ClearInput(true);
        public bool IsPatternSearch => SearchHelper.IsPatternSearching(SimpleSearchKey) &&
                                       SearchHelper.IsLikePattern(SearchHelper.GetPatternSearchKey(SimpleSearchKey));
        public string LikePattern
        {
            get
            {
                // For a non-pattern key, ForbiddenMatches keeps its earlier value and the pattern
                // is empty.
                if (!IsPatternSearch)
                {
                    return string.Empty;
                }

                var likeSearchParts = SearchHelper.GetLikeSearchParts(SearchHelper.GetPatternSearchKey(SimpleSearchKey));
                ForbiddenMatches = likeSearchParts.Item2;
                return likeSearchParts.Item1;
            }
        }

        public List<string> ForbiddenMatches { get; set; }
    }
}
