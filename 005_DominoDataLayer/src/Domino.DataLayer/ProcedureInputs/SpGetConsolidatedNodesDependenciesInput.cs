using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used to get concolidated nodes with their existing dependencies
    /// </summary>
    public class SpGetConsolidatedNodesDependenciesInput : SpPeriodIdInput
    {
        /// <summary>
        /// CompanyIdList starts empty, so it is never null. With no ids added, it carries an empty
        /// list.
        /// </summary>
        public SpGetConsolidatedNodesDependenciesInput() : base()
        {
            CompanyIdList = new List<DbIdListModel>();
        }

        /// <summary>
        /// list of companies id need to be loaded
        /// </summary>
        public List<DbIdListModel> CompanyIdList { get; set; }
    }
}
