/*
 * Grouping filter narrowed by magazine, period, magazine type and user.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TableTemplateFilterModel : GroupingFilterModel
    {
        public int MagazineId { get; set; }
        public int PeriodId { get; set; }
        public MagazineType MagazineType { get; set; }
        public string UserId { get; set; }
    }
}
