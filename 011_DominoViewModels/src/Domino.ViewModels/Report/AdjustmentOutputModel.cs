/*
 * Adds print-header data for an adjustment output to a report preview model: period and company
 * titles, print date, page orientation and page number.
 */
using System;
using Domino.CommonResource.Enums;
using System.Linq.Expressions;

namespace Domino.ViewModels
{
    public class AdjustmentOutputModel: ReportPreviewModel
    {
        public string PeriodTitle { get; set; }
        public string CompanyTitle { get; set; }
        public DateTime PrintDate { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public int PageNumber { get; set; }
    }
}
