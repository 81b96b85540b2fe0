/*
 * Input for updating node values: period and tree ids plus the values as DbSelectItem items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpUpdateNodeValuesInput : SpPeriodIdTreeIdInput
    {
        public SpUpdateNodeValuesInput()
        {
            // Starts empty, so it is never null.
            this.NodeValues = new List<DbSelectItem>();
        }

        public List<DbSelectItem> NodeValues { get; set; }
    }
}
