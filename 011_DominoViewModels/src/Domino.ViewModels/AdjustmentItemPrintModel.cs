/*
 * Flat row for printing an adjustment item, with unsigned amount texts and a length measure for
 * the row.
 */
using Newtonsoft.Json;
using System;

namespace Domino.ViewModels
{
    public class AdjustmentItemPrintModel
    {
        public int Id { get; set; }
        public int NodeId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Path { get; set; }
        public int Priority { get; set; }
        public decimal Creditor { get; set; }
        public decimal Debtor { get; set; }
        public string Description { get; set; }
        [JsonIgnore]
        public string StrCreditor => Math.Abs(Creditor).ToString("N0");
        [JsonIgnore]
        public string StrDebtor => Math.Abs(Debtor).ToString("N0");
        [JsonIgnore]
        public int RowLength =>  
            Name.Length + Code.Length + Priority.ToString().Length + StrCreditor.Length + StrDebtor.Length + (Description?.Length ?? 0);
    }
}
