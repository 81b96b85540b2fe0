/*
 * Query for a company's parent periods by end date, root flag, root id and optional reference
 * period.
 */
using System;

namespace Domino.ViewModels
{
    public class GetParentPeriodsModel
    {
        public DateTime EndDate { get; set; }
        public int CompanyId { get; set; }
        public bool IsRoot { get; set; }

        public int? ReferencePeriod { get; set; }

        public int RootId { get; set; }
    }
}
