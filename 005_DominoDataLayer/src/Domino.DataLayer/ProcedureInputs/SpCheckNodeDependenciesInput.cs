using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while node changes are going to check inter-dependencies
    /// </summary>
    public class SpCheckNodeDependenciesInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        /// <summary>
        /// Nodes starts empty. CheckItem is not set here and holds the zero value of NodeUseType
        /// until a caller assigns the action.
        /// </summary>
        public SpCheckNodeDependenciesInput() : base()
        {
            Nodes = new List<DbIdListModel>();
        }

        /// <summary>
        /// the action going to done on nodes
        /// </summary>
        public NodeUseType CheckItem { get; set; }

        /// <summary>
        /// nodes need to be changed
        /// </summary>
        public List<DbIdListModel> Nodes { get; set; }
    }
}
