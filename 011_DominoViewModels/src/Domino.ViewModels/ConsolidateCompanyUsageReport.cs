/*
 * Groups one consolidate company's id and name with its list of node usages.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConsolidateCompanyUsageReport
    {
        public int ConsolidateCompany { get; set; }

        public string CompanyName { get; set; }

        public List<ConsolidateNodeUsage> Usages { get; set; }
    }
}
