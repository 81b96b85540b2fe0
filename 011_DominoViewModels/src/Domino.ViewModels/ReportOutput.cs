/*
 * Adds report type, page orientation, columns and excluded row numbers to the ReportInput fields.
 * No list is created here.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportOutput : ReportInput
    {
        public ReportType ReportType { get; set; }

        public PageOrientation PageOrientation { get; set; }

        public List<ReportColumn> Columns { get; set; }

        public List<int> ExcludedRows { get; set; }
    }
}
