/*
 * Describes an exported report template: identity, title, table type, paper size, priority,
 * default grid size, an optional account type, its content, the period, and the creator fields
 * required by ICreatedByInfo.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ExportedReportTemplate : ICreatedByInfo
	{
		public int Id { get; set; }
		public int Code { get; set; }
		public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }
        public PaperSize PaperSize { get; set; }
		public int Priority { get; set; }
		public int DefaultRowNumber { get; set; }
		public int DefaultColumnNumber { get; set; }
        /// <summary>
        /// Nullable, so a template may carry no account type.
        /// </summary>
        public AccountType? AccountType { get; set; }
        public ExportedReportContent ReportContent { get; set; }
        public int PeriodId { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
    }
}
