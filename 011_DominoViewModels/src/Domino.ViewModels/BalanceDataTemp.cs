/*
 * Holds one parsed balance-data line: its line number, text amounts, mapping flag and mapped node.
 */
namespace Domino.ViewModels
{
    public class BalanceDataTemp
    {
        #region Properties
        public string Id { get; set; }
        public int Line { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Debtor { get; set; }
        public string Creditor { get; set; }
        public bool IsMapped { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        /// <summary>
        /// The numeric amounts sit beside the text ones for calculation. Newtonsoft's JsonIgnore
        /// keeps them out of the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal DebtorNumber { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public decimal CreditorNumber { get; set; }
        #endregion
    }
}
