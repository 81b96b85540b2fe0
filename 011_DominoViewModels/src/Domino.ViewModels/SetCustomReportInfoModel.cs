/*
 * Submission of caption cell settings: the CustomReportInfoViewModel list, the period, the company
 * name and the creator fields required by ICreatedByInfo.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class SetCustomReportInfoModel : CollectionContainerModel<CustomReportInfoViewModel>, ICreatedByInfo
    {
        public SetCustomReportInfoModel()
        {
            // List starts empty rather than null.
            List = new List<CustomReportInfoViewModel>();
        }

        public int PeriodId { get; set; }
        public string CompanyName { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
    }
}
