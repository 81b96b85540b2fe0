/*
 * Carries a list of int-keyed sort columns and one group column setting.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class TotalCostProperties
    {
        public List<SortColumn<int>> SortColumns { get; set; }
        public GroupColumn GroupColumn { get; set; }
    }
}
