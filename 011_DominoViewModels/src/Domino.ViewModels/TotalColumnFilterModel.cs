/*
 * Adds a confirmed-only flag and a node name to the base balance report filter.
 */
namespace Domino.ViewModels
{
    public class TotalColumnFilterModel: BalanceReportBaseFilter
    {
        #region Properties
        public bool JustConfirmed { get; set; }

        public string NodeName { get; set; }
        #endregion
    }
}
