using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels.Period
{
    /// <summary>
    /// مدل لیست دوره ها
    /// </summary>
    public class PeriodListModel
    {
        /// <summary>
        /// دوره های اصلی
        /// </summary>
        public List<SelectItem> SelfPeriods { get; set; }
        /// <summary>
        /// دوره های پدر
        /// </summary>
        public List<SelectItem> ParentPeriods { get; set; }
    }
}
