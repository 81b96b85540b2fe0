/*
 * Carries the period, reference period, table id, and the sort, group and sum choices for building
 * a total-cost template.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TotalCostTemplateRequirement
    {
        /// <summary>
        /// All four lists start empty, while GroupColumn is left null.
        /// </summary>
        public TotalCostTemplateRequirement()
        {
            SortColumns = new List<SortColumn<int>>();
            ProjectList = new List<int>();
            GroupSumList = new List<int>();
            TotalSumList = new List<int>();
        }
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public List<SortColumn<int>> SortColumns { get; set; }
        public GroupColumn GroupColumn { get; set; }
        public string TableId { get; set; }
        public List<int> ProjectList { get; set; }
        public List<int> GroupSumList { get; set; }
        public List<int> TotalSumList { get; set; }
    }
}
