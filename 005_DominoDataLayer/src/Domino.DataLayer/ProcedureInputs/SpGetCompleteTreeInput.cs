using Domino.CommonResource.Enums;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used to get information of complete tree
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetCompleteTreeInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        /// <summary>
        /// Every flag except BranchSelection starts false, and UsingPeriod starts at zero. Each of
        /// those options must be switched on explicitly.
        /// </summary>
        public SpGetCompleteTreeInput() : base()
        {
            // BranchSelection defaults to true, unlike every other flag here. Filtering by the
            // selection rule stays on unless a caller clears it.
            BranchSelection = true;
            // SearchKey starts as an empty string instead of null, so a caller that sets no key
            // still passes a string.
            SearchKey = string.Empty;
        }

        /// <summary>
        /// filter key for searching
        /// </summary>
        public string SearchKey { get; set; }

        /// <summary>
        /// should nodes be filtered by their access of Id (selection rule)?
        /// </summary>
        public bool BranchSelection { get; set; }

        /// <summary>
        /// telling if the filtering is about code of nodes only
        /// </summary>
        public bool SearchCodeOnly { get; set; }

        /// <summary>
        /// telling if the filtering is about name of nodes only
        /// </summary>
        public bool SearchNameOnly { get; set; }

        /// <summary>
        /// determining should the filtering be pattern or match
        /// </summary>
        public bool PatternSearch { get; set; }

        /// <summary>
        /// should related value be loaded with nodes?
        /// </summary>
        public bool WithValue { get; set; }

        /// <summary>
        /// searching correspondent ancestors of nodes?
        /// </summary>
        public bool WithAncestors { get; set; }

        /// <summary>
        /// searching correspondent descendents of nodes?
        /// </summary>
        public bool WithDescendents { get; set; }

        /// <summary>
        /// used for calculating node formulas
        /// </summary>
        public int UsingPeriod { get; set; }

        /// <summary>
        /// telling if result is used as top-down worksheet tree
        /// </summary>
        public bool ToDisplay { get; set; }

        /// <summary>
        /// should full-consolidated mappings and worksheets be displayed?
        /// </summary>
        public bool WithFullConsolidation { get; set; }

        /// <summary>
        /// used to specify should node mappings be checked or not
        /// </summary>
        public bool ShouldCheckNodeMappings { get; set; }
    }
}
