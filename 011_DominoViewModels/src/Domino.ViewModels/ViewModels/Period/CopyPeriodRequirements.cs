/*
 * Returns the copy dependencies and the destination periods for a period copy.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CopyPeriodRequirements
    {
        public List<PeriodCopyDependency> Dependancies { get; set; }
        public List<PeriodSelectItem> DestinationPeriods { get; set; }
    }
}
