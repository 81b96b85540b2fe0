/*
 * Identifies one item of an adjustment by adjustment id, item id, period and company type, for
 * fetching its details.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentItemGetInfoModel
    {
        public int AdjustmentId { get; set; }
        public int ItemId { get; set; }
        public int PeriodId { get; set; }
        public CompanyType CompanyType { get; set; }
    }
}
