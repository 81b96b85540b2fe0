/*
 * Entity for a balance sheet in a period, recording its type, its currency and stored totals for
 * the debtor and creditor sides, and owning the BalanceData rows it is made of.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class BalanceSheet : CreateInfoBase, INameHolder, ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal TotalDebtor { get; set; }
        public decimal TotalCreditor { get; set; }
        public BalancesheetType BalancesheetType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        //navigation properties
        public virtual ICollection<BalanceData> BalanceData { get; set; }
    }
}
