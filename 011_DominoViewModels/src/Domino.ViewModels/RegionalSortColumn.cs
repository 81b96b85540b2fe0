/*
 * An integer-keyed sort column with direction, plus a list of row regions that starts empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class RegionalSortColumn : SortColumn<int>
    {
        public RegionalSortColumn()
        {
            Regions = new List<SortRegion>();
        }
        public List<SortRegion> Regions { get; set; }
    }
}
