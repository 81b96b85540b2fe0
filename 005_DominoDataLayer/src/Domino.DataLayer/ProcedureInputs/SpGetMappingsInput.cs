using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while searching for nodes in SP_GetMappings procedure
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetMappingsInput : SpPeriodIdTreeIdInput
    {
        /// <summary>
        /// NodeIdList starts empty. BalanceSheetId is an int id, not a flag, and stays zero when
        /// not set.
        /// </summary>
        public SpGetMappingsInput() : base()
        {
            NodeIdList = new List<DbIdListModel>();
        }

        /// <summary>
        /// searching node mappings on a selected balance sheet?
        /// </summary>
        public int BalanceSheetId { get; set; }

        /// <summary>
        /// the list of selected nodes id only for filtering
        /// </summary>
        public List<DbIdListModel> NodeIdList { get; set; }
    }
}
