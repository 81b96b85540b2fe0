/*
 * Filter for mapping data on one sheet, tree and period.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public class MappingDataFilterModel : FilterModel
    {
        public int SheetId { get; set; }
        public bool ShowMapped { get; set; }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }

        /// <summary>
        /// Parses the inherited FilterType text into the enum through ParseEnum, passing
        /// BalanceDataFilterType.All as its argument.
        /// </summary>
        public BalanceDataFilterType BalanceDataFilterType
        {
            get
            {
                return FilterType.ParseEnum(BalanceDataFilterType.All);
            }
        }
    }
}
