/*
 * Upload model for adding a table template: title, table type, optional folder, default grid size,
 * optional account type, priority, paper size, period and creator.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
    /// <summary>
    /// FluentValidation's Validator attribute ties this model to TableTemplateAddValidator.
    /// </summary>
    [Validator(typeof(TableTemplateAddValidator))]
    public class TableTemplateAddModel : UploadFileModel, ICreatedByInfo, ITitleHolder
    {
		public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }
        /// <summary>
        /// Nullable, so a template can be added without a folder.
        /// </summary>
        public int? FolderId { get; set; }
		public int DefaultRowNumber { get; set; }
		public int DefaultColumnNumber { get; set; }
        public AccountType? AccountType { get; set; }
        public int Priority { get; set; }
        public PaperSize PaperSize { get; set; }
        public int PeriodId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public string CreatedByUserId { get; set; }
	}
}
