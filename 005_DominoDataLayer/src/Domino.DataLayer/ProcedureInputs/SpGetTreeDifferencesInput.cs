/*
 * Input for the tree-differences procedure: period, tree, company and user ids, a separate search
 * key, filter type and pattern flag for the reference and current sides, and a conflict flag.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using Domino.CommonResource.Enums;
    using Domino.DataLayer.ProcedureInputs.CommonInputs;

    public class SpGetTreeDifferencesInput : SpPeriodIdTreeIdCompanyIdUserIdInput
    {
        public string RefSearchKey { get; set; }

        public string CurrentSearchKey { get; set; }

        public MappingTreeFilterType RefSearchType { get; set; }

        public MappingTreeFilterType CurrentSearchType { get; set; }

        public bool RefPatternSearch { get; set; }

        public bool CurrentPatternSearch { get; set; }

        public bool Conflict { get; set; }
    }
}
