/*
 * Options for previewing a table template. They extend the default preview model with the template
 * id, the current company and period, the template data, and flags that shape the output, such as
 * Excel export, hidden-row removal, cell comparison and hyperlinks. SetDefaults copies the four
 * default display settings from another DefaultTemplatePreviewModel onto this instance.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TableTemplatePreviewOptions : DefaultTemplatePreviewModel, INameHolder, INameListHolder
    {
        public TableTemplatePreviewOptions()
        {
            // UsedNodes starts as an empty dictionary, so lookups and adds work on a new instance
            // without a null check.
            UsedNodes = new Dictionary<int, List<NodeViewModel>>();
        }
        public int TableTemplateId { get; set; }
        public List<int> IdList { get; set; }
        public int CurrentCompanyPeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CurrentCompanyId { get; set; }
        public CompanyType CurrentCompanyType { get; set; }
        public string CurrentCompanyName { get; set; }
        public TableTemplateDataViewModel Data { get; set; }
        public bool JustDynamicValues { get; set; }
        public bool ForExcel { get; set; }
        public bool RemoveHiddens { get; set; }
        public bool TotalCostPreview { get; set; }
        public bool ShouldCompareCells { get; set; }
        public bool NeedReportOfCompareCell { get; set; }
        public bool BeCalculated { get; set; }
        public bool ActiveHyperLinks { get; set; }
        /// <summary>
        /// Nodes used while rendering the preview, keyed by node id.
        /// </summary>
        public Dictionary<int, List<NodeViewModel>> UsedNodes { get; set; }
        public string Name { get; set; }
        public List<string> NameList { get; set; }
        /// <summary>
        /// Copies only AmountType, DisplayType, PageOrientation and ComparativePeriods from
        /// defaultOption, and every other property keeps its current value. A null defaultOption
        /// throws a NullReferenceException at the first copy.
        /// </summary>
        public void SetDefaults(DefaultTemplatePreviewModel defaultOption)
        {
            AmountType = defaultOption.AmountType;
            DisplayType = defaultOption.DisplayType;
            PageOrientation = defaultOption.PageOrientation;
            ComparativePeriods = defaultOption.ComparativePeriods;
        }
    }

}
