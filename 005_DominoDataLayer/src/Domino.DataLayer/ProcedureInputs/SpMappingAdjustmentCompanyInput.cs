using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while adjustments are mapped and calculated on a tree of a company period
    /// </summary>
    public class SpMappingAdjustmentCompanyInput : SpPeriodIdTreeIdCompanyIdUserIdInput
    {
        public SpMappingAdjustmentCompanyInput()
        {
            EffectedAdjustments = new List<DbIdListModel>();
            EffectedAdjustmentItems = new List<DbIdListModel>();
        }

        public bool JustEffective { get; set; }
        public List<DbIdListModel> EffectedAdjustments { get; set; }
        public List<DbIdListModel> EffectedAdjustmentItems { get; set; }
    }
}
