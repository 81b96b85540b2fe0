/*
 * Input for the refreshed-nodes procedure: period, tree and company type, four flags, and two id
 * lists, one for formula-updated nodes.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetRefreshedNodesInput : SpPeriodIdTreeIdCompanyTypeInput
    {
        public SpGetRefreshedNodesInput()
        {
            // Both lists start empty, so unset lists are empty rather than null.
            this.Nodes = new List<DbIdListModel>();
            this.FormulaUpdatedNodes = new List<DbIdListModel>();
        }

        public bool WithAncestors { get; set; }

        public bool WithDescendents { get; set; }

        public bool WithEffecteds { get; set; }

        public bool MasterBranch { get; set; }

        public List<DbIdListModel> Nodes { get; set; }

        public List<DbIdListModel> FormulaUpdatedNodes { get; set; }
    }
}
