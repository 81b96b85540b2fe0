/*
 * Carries the option lists offered for adjustments: balance sheets, companies, trees, users and
 * consolidated companies.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentOptionLists
    {
        /// <summary>
        /// Every list starts empty rather than null, so a view can bind to or serialize the model
        /// even when no options were loaded.
        /// </summary>
        public AdjustmentOptionLists()
        {
            BalanceSheets = new List<FiscalSelectItem>();
            Companies = new List<SelectItem>();
            Trees = new List<TreeWithDependentsSelectItem>();
            Users = new List<CommonSelectItem<string>>();
            ConsolidatedCompanies = new List<SelectItem>();
        }

        public List<FiscalSelectItem> BalanceSheets { get; set; }

        public List<SelectItem> Companies { get; set; }

        public List<TreeWithDependentsSelectItem> Trees { get; set; }

        public List<CommonSelectItem<string>> Users { get; set; }

        public List<SelectItem> ConsolidatedCompanies { get; set; }
    }
}
