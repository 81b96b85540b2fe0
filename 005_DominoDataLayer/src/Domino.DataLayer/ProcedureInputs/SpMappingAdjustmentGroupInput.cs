/*
 * Input of a group-period adjustment mapping procedure: FillParameters reads each value from the
 * public property named like the parameter without '@', ignoring case.
 */
using Domino.DataLayer.Contracts;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while adjustments are mapped and calculated in a group period
    /// </summary>
    public class SpMappingAdjustmentGroupInput : IProcedureInputConvertible
    {
        /// <summary>
        /// The lists start empty, so an unset list goes as a table with no rows rather than as
        /// DBNull.
        /// </summary>
        public SpMappingAdjustmentGroupInput()
        {
            EffectedAdjustments = new List<DbIdListModel>();
            EffectedAdjustmentItems = new List<DbIdListModel>();
        }

        public int GroupId { get; set; }
        public int PeriodId { get; set; }
        public string UserId { get; set; }
        public bool JustEffective { get; set; }
        /// <summary>
        /// Each list becomes a DataTable with the single column Id, because Id is the only readable
        /// property of DbIdListModel.
        /// </summary>
        public List<DbIdListModel> EffectedAdjustments { get; set; }
        public List<DbIdListModel> EffectedAdjustmentItems { get; set; }
    }
}
