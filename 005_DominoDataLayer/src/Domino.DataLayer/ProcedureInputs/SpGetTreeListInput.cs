namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    /// <summary>
    /// The three type lists start empty.
    /// </summary>
    public class SpGetTreeListInput : SpPeriodIdCompanyIdInput
    {
        public SpGetTreeListInput()
        {
            this.ValueTypes = new List<DbIdListModel>();
            this.AssignmentTypes = new List<DbIdListModel>();
            this.TreeTypes = new List<DbIdListModel>();
            // CompleteOutput is the only flag defaulting to true; JustInherited defaults to false.
            this.CompleteOutput = true;
        }

        public List<DbIdListModel> ValueTypes { get; set; }

        public List<DbIdListModel> AssignmentTypes { get; set; }

        public List<DbIdListModel> TreeTypes { get; set; }

        public bool CompleteOutput { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether trees should be chosen that have been inherited from another company mapping tree(s) or not
        /// </summary>
        public bool JustInherited { get; set; }
    }
}
