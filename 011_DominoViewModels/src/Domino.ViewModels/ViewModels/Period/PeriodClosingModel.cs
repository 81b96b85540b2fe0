/*
 * Adds a closed flag, company and the adjustments that have a variance to the inherited id and
 * name.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodClosingModel : IdNameHolderModel<int>
    {
        public bool Closed { get; set; }
        public CompanyType CompanyType { get; set; }
        public int CompanyId { get; set; }
        public List<string> AdjustmentsWithVariance { get; set; }
    }
}
