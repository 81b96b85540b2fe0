/*
 * Everything a statement PDF job carries: what to render (options, template ids, header, magazine
 * type), where the request came from (process id, site name, request scheme), how to save it, and
 * which pages to include.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.ViewModels;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class StatementPdfRequirements
    {
        /// <summary>
        /// Only PdfPages starts empty; UsedReportTemplates stays null until it is assigned.
        /// </summary>
        public StatementPdfRequirements()
        {
            PdfPages = new List<int>();
        }
        public int Id { get; set; }

        public string Title { get; set; }
        public string Pages { get; set; }
        public List<int> UsedReportTemplates { get; set; }

        public TableTemplatePreviewOptions Options { get; set; }

        public MagazineType MagazineType { get; set; }

        public HeaderSettingModel HeaderSetting { get; set; }
        public string ProcessId { get; set; }
        public string SiteName { get; set; }
        public string RequestScheme { get; set; }
        public PdfSaveState PdfSaveState { get; set; }
        public string SaveTitle { get; set; }

        public string Description { get; set; }

        public MagazinePageSelectionType PageSelectionType { get; set; }
        public string SelectedPages { get; set; }
        public List<int> PdfPages { get; set; }
        public int PageCount { get; set; }
    }
}
