/*
 * Groups a company's confirmed periods, with the Periods list started empty. Count is a separate
 * field and is not computed from Periods.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CompanySelectivePeriods
    {
        public CompanySelectivePeriods()
        {
            Periods = new List<ConfirmedPeriod>();
        }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int Count { get; set; }
        public List<ConfirmedPeriod> Periods { get; set; }

    }
}
