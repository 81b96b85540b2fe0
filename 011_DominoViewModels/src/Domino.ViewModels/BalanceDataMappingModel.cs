/*
 * One balance-data row together with the node it is mapped to. The code, title, debtor and
 * creditor text, node code, node name and DecimalWithSeparator go into the JSON. The node id,
 * mapping approach, rule details and base decimal amounts are marked JsonIgnore and stay
 * server-side.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    /*Used in querying mapped or not mapped balance data
     */
    public class BalanceDataMappingModel : IExcelDataModel
    {
        #region Properties
        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Debtor { get; set; }
        public string Creditor { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }

        [JsonIgnore]
        public int NodeId { get; set; }
        [JsonIgnore]
        public MappingApproach? MappingApproach { get; set; }
        [JsonIgnore]
        public int? MappingRuleCode { get; set; }
        [JsonIgnore]
        public string Rule { get; set; }
        [JsonIgnore]
        public decimal BaseCreditor { get; set; }
        [JsonIgnore]
        public decimal BaseDebtor { get; set; }
        /// <summary>
        /// No constructor sets this flag, so it defaults to false, unlike in
        /// BalanceDataPreviewModel.
        /// </summary>
        public bool DecimalWithSeparator { get; set; }
        #endregion
    }
}
