/*
 * Request data that names a tree node together with the period, reference period, company, company
 * type, user and root group it applies to; Name meets INameHolder.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class ConsolidationNodeResetModel : INameHolder
    {
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public string UserId { get; set; }
        public int RootGroup { get; set; }
        public string Name { get; set; }
    }
}
