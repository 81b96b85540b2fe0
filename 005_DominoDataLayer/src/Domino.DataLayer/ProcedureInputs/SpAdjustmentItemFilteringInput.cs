/*
 * Carries the filter settings for adjustment items as a plain property bag derived from
 * SpPeriodIdTreeIdUserIdCompanyIdTypeInput, with no logic of its own. Its five id lists are
 * created empty in the constructor, so callers can add entries without a null check. The scalar
 * filters keep their type defaults (0, false, null or the enum's zero value) unless a caller sets
 * them.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// for adjustment item filtering
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpAdjustmentItemFilteringInput : SpPeriodIdTreeIdUserIdCompanyIdTypeInput
    {
        /// <summary>
        /// The public setters let a caller replace any list with null after construction, which
        /// removes the empty-list guarantee for later readers.
        /// </summary>
        public SpAdjustmentItemFilteringInput()
        {
            Nodes = new List<DbIdListModel>();
            Companies = new List<DbIdListModel>();
            ForbiddenCodes = new List<DbIdListModel>();
            TagIdList = new List<DbIdListModel>();
            Folders = new List<DbIdListModel>();
        }

        public int AdjustmentId { get; set; }
        /// <summary>
        /// Amount is held as text rather than a number, and no numeric conversion happens in this
        /// class.
        /// </summary>
        public string Amount { get; set; }
        public DisplayType DisplayType { get; set; }
        public bool JustIneffective { get; set; }
        public bool ShowAll { get; set; }
        public int NodeId { get; set; }
        public string SearchKey { get; set; }
        public AccountType AccountType { get; set; }
        public bool RepeatedValue { get; set; }
        public List<DbIdListModel> Nodes { get; set; }
        public List<DbIdListModel> Companies { get; set; }
        public int Code { get; set; }
        public int CodeRangeEnd { get; set; }
        public string CodePattern { get; set; }
        public List<DbIdListModel> ForbiddenCodes { get; set; }
        public int StateType { get; set; }
        public int AdjustmentStateType { get; set; }
        public AmountType AmountType { get; set; }
        public List<DbIdListModel> TagIdList { get; set; }
        public List<DbIdListModel> Folders { get; set; }
    }
}
