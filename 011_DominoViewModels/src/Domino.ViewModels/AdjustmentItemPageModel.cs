/*
 * One page of adjustment item rows, plus totals, search profiles and an adjustment list. The
 * totals are kept as hidden decimals and serialized only as formatted strings.
 */
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentItemPageModel : PageModel<AdjustmentItemShowModel>, IAmountHolder
    {
        public int LastPriority { get; set; }
        public int ItemsCount { get; set; }
        [JsonIgnore]
        public decimal BaseTotalDebtor { get; set; }
        [JsonIgnore]
        public decimal BaseTotalCreditor { get; set; }
        public string TotalDebtor => BaseTotalDebtor.DecimalToShowFormat(2, true);
        public string TotalCreditor => BaseTotalCreditor.DecimalToShowFormat(2, true);
        /// <summary>
        /// Credit minus debit, so 500 credit and 300 debit give 200, formatted with 2 and true like
        /// the totals.
        /// </summary>
        public string Variance => (BaseTotalCreditor - BaseTotalDebtor).DecimalToShowFormat(2, true);
        public List<SearchProfile> SearchProfiles { get; set; }
        public List<AdjustmentSelectItem> AdjustmentList { get; set; }
    }
}
