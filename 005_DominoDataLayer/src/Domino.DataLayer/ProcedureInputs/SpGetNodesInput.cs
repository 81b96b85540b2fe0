using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while SP_GetNodes to filter nodes
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetNodesInput : SpPeriodIdInput
    {
        /// <summary>
        /// All three lists start empty, so an input built without ids, codes or companies carries
        /// empty lists, not null. SingleNode is an int, not a bool, and stays zero.
        /// </summary>
        public SpGetNodesInput() : base()
        {
            NodeIdList = new List<DbIdListModel>();
            NodeCodeList = new List<DbTextListModel>();
            ConsolidateCompanyList = new List<DbIdListModel>();
            // SearchKey starts as an empty string instead of null, matching the empty lists above.
            SearchKey = string.Empty;
        }

        /// <summary>
        /// selected query type to find nodes
        /// </summary>
        public QueryType QueryType { get; set; }

        /// <summary>
        /// searching for single node?
        /// </summary>
        public int SingleNode { get; set; }

        /// <summary>
        /// list of selected nodes id only for filtering
        /// </summary>
        public List<DbIdListModel> NodeIdList { get; set; }

        /// <summary>
        /// list of selected nodes codes
        /// </summary>
        public List<DbTextListModel> NodeCodeList { get; set; }

        /// <summary>
        /// telling if result is used as node value query
        /// </summary>
        public bool WithValue { get; set; }

        /// <summary>
        /// telling if result is used as top-down worksheet tree
        /// </summary>
        public bool ToDisplay { get; set; }

        /// <summary>
        /// search-key to filter node information
        /// </summary>
        public string SearchKey { get; set; }

        /// <summary>
        /// list of id of all companies which consolidation status patterns exist
        /// </summary>
        public List<DbIdListModel> ConsolidateCompanyList { get; set; }
    }
}
