/*
 * Entity for one account row of a balance sheet, with a required code and title and its creditor
 * and debtor amounts, linked back to its BalanceSheet through BalanceSheetId.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;
using System.ComponentModel.DataAnnotations;

namespace Domino.DomainClasses
{
    public class BalanceData : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int BalanceSheetId { get; set; }
        [Required]
        public string Code { get; set; }
        [Required]
        public string Title { get; set; }
        public decimal Creditor { get; set; }
        public decimal Debtor { get; set; }
        //navigation properties
        public BalanceSheet BalanceSheet { get; set; }
    }
}
