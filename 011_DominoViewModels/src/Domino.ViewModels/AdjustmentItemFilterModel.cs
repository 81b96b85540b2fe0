/*
 * Filter criteria for searching adjustment items. ExtractCodeSearchConditions turns the free-text
 * CodeRange into Code, CodeRangeEnd, or CodePattern with ForbiddenCodes, and those fields hold
 * nothing derived until it has run. The list filters start empty.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Contracts;
using System.Collections.Generic;
using Newtonsoft.Json;
using Domino.Utility.Helper;
using static Domino.Utility.Helper.RegexHandler;
using Domino.CommonResource.Patterns;
using static Domino.Utility.Helper.SearchHelper;
using System.Linq;

namespace Domino.ViewModels
{
    public class AdjustmentItemFilterModel : FilterModel, INameHolder
    {
        public AdjustmentItemFilterModel()
        {
            ForbiddenCodes = new List<int>();
            NodeIdList = new List<int>();
            Companies = new List<int>();
            Tags = new List<string>();
            TagIdList = new List<int>();
            Folders = new List<int>();
        }
        public int AdjustmentId { get; set; }
        public int? TreeId { get; set; }
        public List<int> NodeIdList { get; set; }
        public List<int> Companies { get; set; }
        public string Amount { get; set; }
        public AccountType? AccountType { get; set; }
        public string CodeRange { get; set; }
        public string UserId { get; set; }
        public bool Repeated { get; set; }
        public bool JustIneffective { get; set; }
        public int? ConsolidationCompany { get; set; }
        public bool ProfileIncluded { get; set; }
        public AmountType? AmountType { get; set; }
        public DisplayType? DisplayType { get; set; }
        public StateType? StateType { get; set; }
        public StateType? AdjustmentStateType { get; set; }
        public List<string> Tags { get; set; }
        public List<int> Folders { get; set; }
        public int NodeId { get; set; }
        public bool ShowAll { get; set; }
        public int? CompanyId { get; set; }
        public int CurrentCompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int PeriodId { get; set; }
        public int Code { get; set; }
        public int CodeRangeEnd { get; set; }
        public string CodePattern { get; set; }
        public List<int> ForbiddenCodes { get; set; }
        public List<int> TagIdList { get; set; }
        /// <summary>
        /// Tries three forms in order and applies only the first one that matches. A plain unsigned
        /// number sets Code. An integer range sets Code and CodeRangeEnd from
        /// SearchHelper.GetRangeEnds. A like pattern sets CodePattern and replaces ForbiddenCodes
        /// with the parsed excluded codes. A null or empty CodeRange, or text that matches none of
        /// the forms, leaves every field unchanged.
        /// </summary>
        public void ExtractCodeSearchConditions()
        {
            if (string.IsNullOrEmpty(CodeRange)) return;
            if (RegexHandler.IsMatch(CodeRange, GeneralPatterns.UnsignedIntNumberPattern, false))
            {
                var code = 0;
                // A digit string too large for int fails TryParse and leaves Code as it was.
                if (int.TryParse(CodeRange, out code))
                    Code = code;
            }
            else if (RegexHandler.IsMatch(CodeRange, SearchPatterns.IntRangePattern, false))
            {
                var rangeEnds = SearchHelper.GetRangeEnds(CodeRange);
                Code = rangeEnds.Item1;
                CodeRangeEnd = rangeEnds.Item2;
            }
            else if (IsPatternSearching(CodeRange) && IsLikePattern(GetPatternSearchKey(CodeRange)))
            {
                var searchKey = GetLikeSearchParts(GetPatternSearchKey(CodeRange));
                CodePattern = searchKey.Item1;
                // int.Parse throws if any excluded part is not a whole number within the int
                // range.
                ForbiddenCodes = searchKey.Item2.Select(int.Parse).ToList();
            }
        }
        /// <summary>
        /// Implements the INameHolder name but stays out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }
    }
}
