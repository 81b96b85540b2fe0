/*
 * Pairs a template's title, paper size, page orientation and Content string with its full grid
 * data in ReportData.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TableTemplateInfoModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public PaperSize PaperSize { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public string Content { get; set; }
        public TableTemplateDataViewModel ReportData { get; set; }
    }
}
