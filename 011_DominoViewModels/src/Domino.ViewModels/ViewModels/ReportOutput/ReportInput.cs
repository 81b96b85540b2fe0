/*
 * Adds period, company and company type to ObjectReceiver, and builds an adjustment item filter
 * from them.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ReportInput : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }

        /// <summary>
        /// Converts this object's input data into the filter, then overwrites the period, company
        /// and company type. AmountType is set to All only when it came back null.
        /// </summary>
        public AdjustmentItemFilterModel AdjustmentItemInput()
        {
            var filter = this.ConvertInputData<AdjustmentItemFilterModel>();
            filter.PeriodId = PeriodId;
            filter.CurrentCompanyId = CompanyId;
            filter.CompanyType = CompanyType;
            filter.AmountType = filter.AmountType ?? AmountType.All;
            return filter;
        }
    }
}
