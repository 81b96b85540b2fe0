using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// A procedure input used to check possible conflict before account type change
    /// </summary>
    public class SpCheckNodeBeforeAccountTypeChangeInput : SpPeriodIdTreeIdCompanyTypeInput
    {
        /// <summary>
        /// Nodes starts empty after the base constructor, so it is not null unless a caller assigns
        /// null.
        /// </summary>
        public SpCheckNodeBeforeAccountTypeChangeInput() : base()
        {
            Nodes = new List<DbIdListModel>();
        }

        /// <summary>
        /// nodes with account type other than SubmissionSheet
        /// </summary>
        public List<DbIdListModel> Nodes { get; set; }
    }
}
