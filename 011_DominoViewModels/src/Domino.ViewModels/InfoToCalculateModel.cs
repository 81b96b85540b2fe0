/*
 * Context for a calculation run: period, company, company type and user, plus two comparative
 * periods. ConsolidatedPeriods and Ownerships start as empty dictionaries, so lookups and adds
 * work before anything is loaded into them.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class InfoToCalculateModel
    {
        public InfoToCalculateModel()
        {
            ConsolidatedPeriods = new Dictionary<int, int>();
            Ownerships = new Dictionary<string, string>();
        }

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        public string UserId { get; set; }

        public Dictionary<int, int> ConsolidatedPeriods { get; set; }

        public Dictionary<string, string> Ownerships { get; set; }

        public int FirstComparativePeirod { get; set; }

        public int SecondComparativePeriod { get; set; }
    }
}
