using Domino.DataLayer.Contracts;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while the ineffective state of adjustments and their items is set
    /// </summary>
    public class SpSetAdjustmentIneffectiveStateInput : IProcedureInputConvertible
    {
        public SpSetAdjustmentIneffectiveStateInput()
        {
            AdjustmentIdList = new List<DbIdListModel>();
            AdjustmentItemIdList = new List<DbIdListModel>();
        }

        public bool IneffectiveState { get; set; }
        public List<DbIdListModel> AdjustmentIdList { get; set; }
        public List<DbIdListModel> AdjustmentItemIdList { get; set; }
    }
}
