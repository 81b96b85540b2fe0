/*
 * Narrows the base balance report filter with a level, navigation direction, display type, balance
 * sheet and a confirmed-only flag.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BalanceReportFilterModel : BalanceReportBaseFilter
    {
        #region Properties
        public int Level { get; set; }

        public ChangePriorityDirection NavigationDirection { get; set; }

        public DisplayType DisplayType { get; set; }

        public int BalanceSheetId { get; set; }

        public bool JustConfirmed { get; set; }
        #endregion
    }
}
