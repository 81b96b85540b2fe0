/*
 * Options for interpreting one report template: template identity and type, amount type, current
 * company, reference period and period set, row and column counts, and boolean switches for output
 * and calculation modes.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ReportInterpretingOptions
    {
        /// <summary>
        /// Only Periods is created here. GroupChildren and ReportInfo start null and
        /// TemplateAccountType is nullable, so readers must check them.
        /// </summary>
        public ReportInterpretingOptions()
        {
            Periods = new PeriodsCollection();
        }
        public int ReportTemplateId { get; set; }
        public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }

        public AccountType? TemplateAccountType { get; set; }

        public AmountType AmountType { get; set; }

        public int CurrentCompanyId { get; set; }
        public CompanyType CurrentCompanyType { get; set; }
        public string CurrentCompanyName { get; set; }

        public int ReferencePeriod { get; set; }

        public PeriodsCollection Periods { get; set; }
        public bool ForExcel { get; set; }
        public bool BeCalculated { get; set; }
        public bool RemoveHiddens { get; set; }
        public bool ForLinkedCell { get; set; }
        public bool JustDynamicValues { get; set; }
        public bool TotalCostPreview { get; set; }
        public string TableId { get; set; }
        public bool ShouldCompareCells { get; set; }
        public bool NeedReportOfCompareCell { get; set; }
        public bool UsePreCalculatedCells { get; set; }
        public List<CompanyWithTypeSelectItem> GroupChildren { get; set; }
        public bool UnsavedData { get; set; }

        public int RowsCount { get; set; }
        public int ColsCount { get; set; }

        public List<CustomReportInfoViewModel> ReportInfo { get; set; }
    }
}
