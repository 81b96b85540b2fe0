/*
 * Carries one adjustment and its item rows for printing. The credit and debit totals, the variance
 * and the widest row length are worked out from Items each time they are read, so they always
 * follow the current contents of the list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class AdjustmentPrintModel
    {
        public AdjustmentPrintModel()
        {
            Items = new List<AdjustmentItemPrintModel>();
        }
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime TimeCreated { get; set; }
        public string PeriodTitle { get; set; }
        public string CompanyTitle { get; set; }
        public DateTime PrintingDate { get; set; }
        public decimal TotalCreditor => Items.Sum(a => a.Creditor);
        public decimal TotalDebtor => Items.Sum(a => a.Debtor);
        /// <summary>
        /// Credit total minus debit total: items with creditor 500 and debtor 300 in all give 200;
        /// a negative result means debits are larger.
        /// </summary>
        public decimal Variance => TotalCreditor - TotalDebtor;
        public string CreatedByUserId { get; set; }
        public string ConfirmedByUserId { get; set; }
        public string CreateByUser { get; set; }
        public string ConfirmByUser { get; set; }
        [JsonIgnore]
        public int MaxRowLength => Items.Select(a => a.RowLength).DefaultIfEmpty().Max();
        public List<AdjustmentItemPrintModel> Items { get; set; }
    }
}
