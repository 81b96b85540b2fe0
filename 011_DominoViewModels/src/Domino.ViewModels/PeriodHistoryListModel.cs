/*
 * Groups a period's history into closing entries and submit entries; both lists start empty, never
 * null.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodHistoryListModel
    {
        public PeriodHistoryListModel()
        {
            ClosingHistory = new List<PeriodHistoryModel>();
            SubmitHistory = new List<PeriodHistoryModel>();
        }
        public List<PeriodHistoryModel> ClosingHistory { get; set; }
        public List<PeriodHistoryModel> SubmitHistory { get; set; }
    }
}
