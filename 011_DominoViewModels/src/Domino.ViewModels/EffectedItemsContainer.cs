/*
 * Collects what a change touches: ids of affected adjustments, ids of adjustment items, and the
 * change records for balance report nodes.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class EffectedItemsContainer
    {
        #region Constructor
        /// <summary>
        /// Each list starts empty, so items can be appended as they are found.
        /// </summary>
        public EffectedItemsContainer()
        {
            EffectedAdjustments = new List<int>() ;
            AdjustmentItems = new List<int>();
            ChangeModels = new List<BalanceReportChangeModel>();
        }
        #endregion
        #region Properties

        public List<int> EffectedAdjustments { get; set; }

        public List<int> AdjustmentItems { get; set; }

        public List<BalanceReportChangeModel> ChangeModels { get; set; }
        #endregion
    }
}
