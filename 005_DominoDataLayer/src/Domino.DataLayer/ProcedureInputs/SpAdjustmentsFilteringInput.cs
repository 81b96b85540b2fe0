/*
 * Holds the filter settings for listing adjustments and is built like the item filter: a derived
 * property bag whose three id lists start empty while its scalars keep their type defaults.
 * Instead of node, company and folder lists, it selects a sheet through SheetId and leaves through
 * LeavesIdList.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// for adjustment items filtering
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpAdjustmentsFilteringInput : SpPeriodIdTreeIdUserIdCompanyIdTypeInput
    {
        public SpAdjustmentsFilteringInput()
        {
            LeavesIdList = new List<DbIdListModel>();
            ForbiddenCodes = new List<DbIdListModel>();
            TagIdList = new List<DbIdListModel>();
        }

        public int SheetId { get; set; }
        public bool Empty { get; set; }
        public bool WithVariance { get; set; }
        public DisplayType DisplayType { get; set; }
        public bool JustIneffective { get; set; }
        public bool ShowAll { get; set; }
        public int NodeId { get; set; }
        public string SearchKey { get; set; }
        /// <summary>
        /// IsCreditor is an int rather than a bool, so it can hold more than two values, and it is
        /// 0 when unset.
        /// </summary>
        public int IsCreditor { get; set; }
        public List<DbIdListModel> LeavesIdList { get; set; }
        public int Code { get; set; }
        public int CodeRangeEnd { get; set; }
        public string CodePattern { get; set; }
        public List<DbIdListModel> ForbiddenCodes { get; set; }
        public int StateType { get; set; }
        public List<DbIdListModel> TagIdList { get; set; }
    }
}
