/*
 * Maintains the formula text of adjustment auto items and picks random adjustment codes that are
 * free within a period. ReformatFormulas loads every adjustment item that has an auto item, runs
 * NormalizeFormula over each non-blank formula and phrase field, marks changed items and commits
 * them in one bulk call. ResetOwnershipsInFormulas walks the same items with ResetOwnerships,
 * which turns ownership references of the form OwnerPost[{n}] or OwnerShare[{n}] into braced
 * references. AssignUniqueCodes checks generated codes against stored adjustments and redraws
 * clashing ones until none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Domino.DomainClasses.DomainClasses;
using Domino.DomainClasses;
using Domino.DataLayer;
using Domino.ViewModels;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        /// <summary>
        /// Returns count codes that are distinct from each other and from codes stored for
        /// periodId; a count of zero or less gives an empty list, though the database query still
        /// runs once.
        /// </summary>
        List<int> AssignUniqueCodes(int periodId, int count)
        {
            var result = new List<int>();
            for (int i = 0; i < count; i++)
            {
                var code = GenerateRandomCode();
                // Redraw until the code differs from every code already picked, so the list holds
                // no duplicates.
                while (result.Any(c => c == code))
                    code = GenerateRandomCode();

                result.Add(code);
            }

            // Finds stored adjustments in the same period that already use one of the picked
            // codes.
            var codes = adjustmentSet.Where(op => op.PeriodId == periodId && result.Contains(op.Code)).ToList();
            while (codes.Any())
            {
                // Each clashing code is removed and a fresh one is appended, so replaced codes
                // move to the end of the list; the query repeats because fresh codes may clash
                // too.
                foreach (var item in codes)
                {
                    result.Remove(item.Code);
                    var code = GenerateRandomCode();
                    while (result.Any(c => c == code))
                        code = GenerateRandomCode();

                    result.Add(code);
                }
                codes = adjustmentSet.Where(op => op.PeriodId == periodId && result.Contains(op.Code)).ToList();
            }

            return result;
        }

        public void ResetOwnershipsInFormulas()
        {
            // ToList runs the query before Select, so the projection to auto items runs in memory
            // on the loaded items.
            var autoitems = adjustmentItemSet.Include(c => c.AdjustmentAutoItem).Where(c => c.AdjustmentAutoItem != null).ToList().Select(c => c.AdjustmentAutoItem);

            foreach (var autoitem in autoitems)
            {
                // The five fields joined before the rewrite; comparing this with the same join
                // afterwards decides whether the item is marked changed.
                var formulas = string.Concat(autoitem.BaseFormula, autoitem.IfTrueFormula, autoitem.IfFalseFormula, autoitem.LeftSidePhrase, autoitem.RightSidePhrase);
                autoitem.BaseFormula = ResetOwnerships(autoitem.BaseFormula);
                autoitem.IfTrueFormula = ResetOwnerships(autoitem.IfTrueFormula);
                autoitem.IfFalseFormula = ResetOwnerships(autoitem.IfFalseFormula);
                autoitem.LeftSidePhrase = ResetOwnerships(autoitem.LeftSidePhrase);
                autoitem.RightSidePhrase = ResetOwnerships(autoitem.RightSidePhrase);

                if (formulas != string.Concat(autoitem.BaseFormula, autoitem.IfTrueFormula, autoitem.IfFalseFormula, autoitem.LeftSidePhrase, autoitem.RightSidePhrase))
                {
                    _uow.MarkAsChanged(autoitem);
                }
            }

            // One commit covers all items marked in the loop.
            _uow.BulkCommit();
        }

        // the number of an ownership that NormalizeFormula wrapped (OwnerShare[{12}]) goes back into its reference, wrapped once ({OwnerShare[12]})
        string ResetOwnerships(string content)
        {
            RegexHandler.FindMatches(content, @"((?:OwnerPost|OwnerShare)\[\{\d+((.|·)\d+)?\}\])").Distinct().ToList().ForEach(match =>
            {
                // Replace changes every occurrence of the matched text at once, which is why
                // Distinct is enough to visit each text only once.
                content = content.Replace(match, "{" + match.Replace("[{", "[").Replace("}]", "]") + "}");
            });

            return content;
        }

        public void ReformatFormulas()
        {
            bool isChanged = false;
            var autoitems = adjustmentItemSet.Include(c => c.AdjustmentAutoItem).Where(c => c.AdjustmentAutoItem != null).ToList().Select(c => c.AdjustmentAutoItem);
            bool needToChange;

            foreach (var autoitem in autoitems)
            {
                needToChange = false;
                if (!string.IsNullOrWhiteSpace(autoitem.BaseFormula))
                {
                    autoitem.BaseFormula = NormalizeFormula(autoitem.BaseFormula, out needToChange);
                    isChanged |= needToChange;
                }

                if (!string.IsNullOrWhiteSpace(autoitem.IfTrueFormula))
                {
                    autoitem.IfTrueFormula = NormalizeFormula(autoitem.IfTrueFormula, out needToChange);
                    isChanged |= needToChange;
                }

                if (!string.IsNullOrWhiteSpace(autoitem.IfFalseFormula))
                {
                    autoitem.IfFalseFormula = NormalizeFormula(autoitem.IfFalseFormula, out needToChange);
                    isChanged |= needToChange;
                }

                if (!string.IsNullOrWhiteSpace(autoitem.LeftSidePhrase))
                {
                    autoitem.LeftSidePhrase = NormalizeFormula(autoitem.LeftSidePhrase, out needToChange);
                    isChanged |= needToChange;
                }

                if (!string.IsNullOrWhiteSpace(autoitem.RightSidePhrase))
                {
                    autoitem.RightSidePhrase = NormalizeFormula(autoitem.RightSidePhrase, out needToChange);
                    isChanged |= needToChange;
                }

                if (isChanged)
                {
                    _uow.MarkAsChanged(autoitem);
                }

                // isChanged gathers flags for one item only; clearing it here keeps the next item
                // from being marked because of this one.
                isChanged = false;
            }

            _uow.BulkCommit();
        }

        /// <summary>
        /// Rewrites content in three passes, each working on the output of the pass before, and
        /// sets isChanged when any pass finds a match.
        /// </summary>
        string NormalizeFormula(string content, out bool isChanged)
        {
            string pattern = @"((?:OwnerPost|OwnerShare)\[\d+((.|·)\d+)?\])";
            var ss = @"(^|[^\d\w]){1}\d+((.|·)\d+)?((?:-L|-R|-Bot|-Top|-NO)[\d])([^\d\w]|$){1}";
            string pattern1 = $@"({ss})";
            // The leading lookahead lets a match start only where the next character is a digit
            // and not at the very start of the content; the trailing one rejects a number followed
            // by a digit or by OF.
            string numberPattern = @"(?!^|[^\d])\d+((.|·)\d+)?(?![\d]|(OF))";
            isChanged = false;

            List<string> matches = RegexHandler.FindMatches(content, numberPattern);

            if (matches.Any())
            {
                isChanged = true;

                // In the substitution {$0}, $0 stands for the whole match in .NET regex
                // replacement, so each number gets braces around it.
                content = content.ReplacePattern(numberPattern, "{$0}");
            }

            // Ownership references whose index is still a bare number at this point are wrapped
            // whole; OwnerPost[3] becomes {OwnerPost[3]}.
            matches = RegexHandler.FindMatches(content, pattern);

            if (matches.Any())
            {
                isChanged = true;
                matches.Distinct().ToList().ForEach(match =>
                {
                    content = content.Replace(match, "{" + match + "}");
                });
            }

            // Finds numbers that carry an -L, -R, -Bot, -Top or -NO suffix plus one digit, bounded
            // by non-word characters or the ends of the content.
            matches = RegexHandler.FindMatches(content, pattern1);

            if (matches.Any())
            {
                isChanged = true;
                matches.Distinct().ToList().ForEach(match =>
                {
                    var newMatch = match.Replace("·", ".");
                    // Cuts at the last hyphen, dropping the suffix, its digit and anything
                    // captured after them; a match text 12·5-Top3 becomes {12.5} once the next
                    // line adds the braces.
                    newMatch = newMatch.Substring(0, newMatch.LastIndexOf("-"));
                    newMatch = "{" + newMatch + "}";
                    content = content.Replace(match, newMatch);
                });
            }

            return content;
        }
    }
}
