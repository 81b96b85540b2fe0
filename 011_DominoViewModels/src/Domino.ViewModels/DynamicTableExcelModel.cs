/*
 * Filter for producing table data in Excel form. It names the columns, the source, expense center
 * and calculation tables with their condition strings, and the document settings.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class DynamicTableExcelModel : FilterModel
    {
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public int CompanyId { get; set; }

        public CompanyType CompanyType { get;  set; }
        public List<int> Columns { get; set; }
        public string SourceTableId { get; set; }
        public string SourceTableCondition { get; set; }
        public DynamicDocumentType DynamicDocumentType { get; set; }
        public int DocumentCode { get; set; }
        public int? TreeId { get; set; }
        public List<int> NodeIdList { get; set; }
        public string ExpenseCenterTableId { get; set; }
        public string ExpenseCenterTableCondition { get; set; }
        public string SourceRowId { get; set; }
        /// <summary>
        /// Here the single destination account code and its flow flag are plain settable values,
        /// whereas DynamicTableFilterModel derives them from its list of codes.
        /// </summary>
        public string DestinationAccountCode { get; set; }
        public bool DestinationAccountCodeWithFlow { get; set; }
        public string CalculationTableId { get; set; }
        public string CalculationTableCondition { get; set; }
        /// <summary>
        /// A null SourcePeriodId, CalculationPeriodId or TreeId means that value was not given.
        /// </summary>
        public int? SourcePeriodId { get; set; }
        public int? CalculationPeriodId { get;  set; }
    }
}
