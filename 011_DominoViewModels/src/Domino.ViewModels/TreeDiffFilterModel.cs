/*
 * Filter for comparing a tree's reference side with its current side, with a separate filter type
 * and search key for each side. It also holds the company, period, user and conflict-flag context.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class TreeDiffFilterModel : INameHolder
    {
        public int TreeId { get; set; }
        public MappingTreeFilterType ReferenceFilterType { get; set; }
        public string ReferenceSearchKey { get; set; }
        public MappingTreeFilterType CurrentFilterType { get; set; }
        public string CurrentSearchKey { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int PeriodId { get; set; }
        public string UserId { get; set; }
        public bool IsConflict { get; set; }
        public string Name { get; set; }
    }
}
