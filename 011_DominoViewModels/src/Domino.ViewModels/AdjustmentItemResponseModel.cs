/*
 * Priority-aware response of adjustment item rows that adds an item count and totals, kept as
 * hidden decimals and serialized as strings formatted with 2 and true.
 */
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class AdjustmentItemResponseModel : ResponseWithPriorityModel<AdjustmentItemShowModel>, IAmountHolder
    {
        public int ItemsCount { get; set; }
        [JsonIgnore]
        public decimal BaseTotalDebtor { get; set; }
        [JsonIgnore]
        public decimal BaseTotalCreditor { get; set; }
        public string TotalDebtor => BaseTotalDebtor.DecimalToShowFormat(2, true);
        public string TotalCreditor => BaseTotalCreditor.DecimalToShowFormat(2, true);
        /// <summary>
        /// Credit total minus debit total, so a negative result means debits exceed credits.
        /// </summary>
        public string Variance => (BaseTotalCreditor - BaseTotalDebtor).DecimalToShowFormat(2, true);
    }
}
