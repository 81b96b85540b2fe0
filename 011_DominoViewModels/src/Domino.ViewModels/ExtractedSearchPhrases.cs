/*
 * Holds a LIKE pattern plus phrases that must not match; the constructor starts ForbiddenMatches
 * empty, not null.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ExtractedSearchPhrases
    {
        public ExtractedSearchPhrases()
        {
            ForbiddenMatches = new List<string>();
        }

        public string LikePattern { get; set; }
        public List<string> ForbiddenMatches { get; set; }
    }
}
