/*
 * Request that adds consolidated periods under one group period. It carries a list of period
 * models, an id list and creator info.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConsolidatedPeriodAddModel : ICreatedByInfo
    {
        public List<ConsolidatedPeriodModel> PeriodList { get; set; }
        public int GroupPeriodId { get; set; }
        public List<int> IdList { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }
    }
}
