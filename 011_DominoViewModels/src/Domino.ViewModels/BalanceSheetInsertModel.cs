/*
 * Data for inserting a balance sheet with its period, currency, description, creator details and a
 * list of file strings.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    public class BalanceSheetInsertModel : ICreatedByInfo
    {
        public BalanceSheetInsertModel()
        {
            // Files starts as an empty list, so callers can add to it without a null check.
            this.Files = new List<string>();
        }

        public string Name { get; set; }

        public int PeriodId { get; set; }

        public CurrencyType CurrencyType { get; set; }

        public string Description { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public List<string> Files { get; set; }
    }
}
