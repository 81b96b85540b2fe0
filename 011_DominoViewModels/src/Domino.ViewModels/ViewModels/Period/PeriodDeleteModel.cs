/*
 * Request to delete a period and the items listed by id. It carries the company, user, reference
 * period and a flag for complete deletion.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodDeleteModel : IdNameHolderModel<int>
    {
        public List<int> Items { get; set; }
        public CompanyType CompanyType { get; set; }
        public int CompanyId { get; set; }
        public bool CompleteDelete { get; set; }
        public string UserId { get; set; }

        public int ReferencePeriod { get; set; }
    }
}
