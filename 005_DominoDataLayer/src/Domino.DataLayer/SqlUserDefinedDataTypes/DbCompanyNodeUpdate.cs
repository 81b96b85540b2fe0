namespace Domino.DataLayer.SqlUserDefinedDataTypes
{
    /// <summary>
    /// Row of the table type [dbo].[CompanyNodeUpdate]: old and new amounts of a company worksheet node
    /// </summary>
    public class DbCompanyNodeUpdate
    {
        public int NodeId { get; set; }
        public decimal OldAdjustedAmount { get; set; }
        public decimal NewAdjustedAmount { get; set; }
        public decimal OldCreditAmount { get; set; }
        public decimal NewCreditAmount { get; set; }
        public decimal OldDebitAmount { get; set; }
        public decimal NewDebitAmount { get; set; }
        public decimal OldObligationAmount { get; set; }
        public decimal NewObligationAmount { get; set; }
        public decimal OldAdjustedObligationItemsAmount { get; set; }
        public decimal NewAdjustedObligationItemsAmount { get; set; }
    }
}
