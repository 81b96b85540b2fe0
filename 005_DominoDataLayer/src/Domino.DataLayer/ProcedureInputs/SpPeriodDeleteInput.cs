/*
 * Input for period deletion: period id, company type, a complete-delete flag and custom parts as
 * DbTextListModel items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpPeriodDeleteInput : SpPeriodIdCompanyTypeInput
    {
        public SpPeriodDeleteInput()
        {
            // Starts empty rather than null.
            this.CustomParts = new List<DbTextListModel>();
        }

        public bool CompleteDelete { get; set; }

        public List<DbTextListModel> CustomParts { get; set; }
    }
}
