/*
 * Filter input for searching nodes of one tree, adding filter type, period, company, company type
 * and a consolidation switch to SearchingModel's fields; Name fulfils INameHolder.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels {
    public class NodeFilterModel : SearchingModel, INameHolder {
        public int TreeId { get; set; }

        public MappingTreeFilterType FilterType { get; set; }

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        public bool ShowConsolidation { get; set; }

        public string Name { get; set; }
    }
}
