/*
 * A node of a worksheet tree that implements ITreeStructure; its Children list starts empty and
 * holds nested nodes. Serialization uses short JSON names. Raw decimal amounts and internal fields
 * such as Priority, Depth and the account and currency types are ignored. Amounts therefore reach
 * JSON only as formatted strings from the ToShow properties.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using SortHelper.Attributes;
using Newtonsoft.Json;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class WorksheetNodeModel : ITreeStructure<WorksheetNodeModel>
    {
        public WorksheetNodeModel()
        {
            Children = new List<WorksheetNodeModel>();
        }
        /// <summary>
        /// The SortHelper attribute names Priority as the alternative sort property for Id.
        /// </summary>
        [AlternativeSortProperty(nameof(Priority))]
        public int Id { get; set; }
        [JsonProperty("pi")]
        public int? ParentId { get; set; }
        [JsonProperty("na")]
        public string Name { get; set; }
        [JsonProperty("co")]
        public string Code { get; set; }
        /// <summary>
        /// A read-only mirror of Depth, so the depth appears in JSON under this name even though
        /// Depth itself is ignored.
        /// </summary>
        [JsonProperty("lv")]
        public int Level { get { return Depth; } }
        [JsonProperty("nt")]
        public NodeType NodeType { get; set; }
        [JsonProperty("pa")]
        public string Path { get; set; }
        [JsonProperty("ppa")]
        public string PathParent { get; set; }
        [JsonProperty("il")]
        public bool IsLast { get; set; }
        /// <summary>
        /// Formatted on each read from the matching decimal by DecimalToShowFormat with showNull
        /// set; the five properties below work the same way.
        /// </summary>
        [JsonProperty("tc")]
        public string TotalCreditorToShow => TotalCreditor.DecimalToShowFormat(showNull: true);
        [JsonProperty("td")]
        public string TotalDebtorToShow => TotalDebtor.DecimalToShowFormat(showNull: true);
        [JsonProperty("flc")]
        public string CreditorFlowToShow => CreditorFlow.DecimalToShowFormat(showNull: true);
        [JsonProperty("fld")]
        public string DebtorFlowToShow => DebtorFlow.DecimalToShowFormat(showNull: true);
        [JsonProperty("bc")]
        public string CreditorBalanceToShow => CreditorBalance.DecimalToShowFormat(showNull: true);
        [JsonProperty("bd")]
        public string DebtorBalanceToShow => DebtorBalance.DecimalToShowFormat(showNull: true);

        public List<WorksheetNodeModel> Children { get; set; }


        /// <summary>
        /// The raw amounts are excluded from JSON; set these, and the ToShow strings follow.
        /// </summary>
        [JsonIgnore]
        public decimal TotalCreditor { get; set; }
        [JsonIgnore]
        public decimal TotalDebtor { get; set; }
        [JsonIgnore]
        public decimal CreditorFlow { get; set; }
        [JsonIgnore]
        public decimal DebtorFlow { get; set; }
        [JsonIgnore]
        public decimal CreditorBalance { get; set; }
        [JsonIgnore]
        public decimal DebtorBalance { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }
        [JsonIgnore]
        public int Depth { get; set; }
        [JsonIgnore]
        public AccountType AccountType{ get; set; }
        [JsonIgnore]
        public CurrencyType CurrencyType { get; set; }
        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }
    }
}
