/*
 * Report item that describes one place where a node is used, by use type, node id, code, name and
 * item name.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class LeafUsage : IReportItem
    {
        /// <summary>
        /// PeriodId and CompanyId are kept out of JSON, so clients get only PeriodName and
        /// CompanyName.
        /// </summary>
        [JsonIgnore]
        public int PeriodId { get; set; }
        [JsonIgnore]
        public int CompanyId { get; set; }
        public NodeUseType UseType { get; set; }
        public int NodeId { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public string ItemName { get; set; }

        public string PeriodName { get; set; }
        public string CompanyName { get; set; }

    }
}
