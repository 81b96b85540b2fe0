/*
 * Context for applying an adjustment change. It holds the period, user, company and company type,
 * flags for effectiveness and for intergroup effect, lists of company and file ids, the tree, and
 * the reference period.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentChangeEffect
    {
        public int PeriodId { get; set; }
        public string UserId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public bool Effective { get; set; }
        public bool EffectIntergroups { get; set; }
        public List<int> CompanyIdList { get; set; }
        public List<int> FileIdlist { get; set; }
        public int TreeId { get; set; }
        public int ReferencePeriod { get; set; }
    }
}
