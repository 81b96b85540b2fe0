/*
 * One node row of a balance report tree. It records the row's place in the tree (parent, path,
 * depth, priority, last flag) and six amounts: totals, flows and balances on the creditor and
 * debtor sides. Priority, currency type, account type, depth and creator category are marked
 * JsonIgnore and stay on the server. Every other property goes into the JSON.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class BalanceReportDataModel
    {
        #region Constructors
        /// <summary>
        /// Sets each of the six amounts to zero explicitly, so a new row reads as zero on both
        /// sides until it is filled in.
        /// </summary>
        public BalanceReportDataModel()
        {
            TotalCreditor = 0;
            TotalDebtor = 0;
            CreditorFlow = 0;
            DebtorFlow = 0;
            CreditorBalance = 0;
            DebtorBalance = 0;
        }
        #endregion
        #region Properties
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsLast { get; set; }
        public bool PrivateNode { get; set; }
        public int? ParentId { get; set; }
        public string Path { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }

        public decimal TotalCreditor { get; set; }

        public decimal TotalDebtor { get; set; }

        public decimal CreditorFlow { get; set; }

        public decimal DebtorFlow { get; set; }

        public decimal CreditorBalance { get; set; }

        public decimal DebtorBalance { get; set; }

        [JsonIgnore]
        public CurrencyType CurrencyType { get; set; }
        [JsonIgnore]
        public AccountType AccountType { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }
        #endregion
    }
}
