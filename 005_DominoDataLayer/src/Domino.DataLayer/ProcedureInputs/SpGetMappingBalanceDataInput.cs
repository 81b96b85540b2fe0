using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// The procedure input used in SP_GetMappingBalanceData procedure
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetMappingBalanceDataInput : SpPeriodIdTreeIdInput
    {
        /// <summary>
        /// ForbiddenKeys starts empty, so by default no node code or id is ignored. SearchKey and
        /// SortBy are left null.
        /// </summary>
        public SpGetMappingBalanceDataInput() : base()
        {
            ForbiddenKeys = new List<DbTextListModel>();
        }

        /// <summary>
        /// selected balance-sheet id
        /// </summary>
        public int SheetId { get; set; }

        /// <summary>
        /// determines is going to search on existed items (mapped)
        /// or not exists (unmapped)
        /// </summary>
        public bool ShowMapped { get; set; }

        /// <summary>
        /// filter key for searching
        /// </summary>
        public string SearchKey { get; set; }

        /// <summary>
        /// list of selected node code and id need to be ignored
        /// </summary>
        public List<DbTextListModel> ForbiddenKeys { get; set; }

        /// <summary>
        /// determines is search key a filter or exact match
        /// </summary>
        public bool PatternSearch { get; set; }
        /// <summary>
        /// Skip and Take start at zero and SortBy stays null unless set. SortDirection and
        /// FilterType hold their enum zero value by default.
        /// </summary>
        public int Skip { get; set; }
        public int Take { get; set; }
        public string SortBy { get; set; }
        public SortDirection SortDirection { get; set; }

        /// <summary>
        /// determine the rule for filtering mapping balance data
        /// </summary>
        public BalanceDataFilterType FilterType { get; set; }
    }
}
