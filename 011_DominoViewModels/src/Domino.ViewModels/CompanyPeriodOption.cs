/*
 * A company id and name with the periods attached to it.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    public class CompanyPeriodOption
    {
        /// <summary>
        /// Periods starts empty, so it is never null unless replaced.
        /// </summary>
        public CompanyPeriodOption()
        {
            Periods = new List<PeriodInfo>();
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public List<PeriodInfo> Periods { get; set; }
    }
}
