/*
 * Pairs a report template and chart id with an image source string.
 */
namespace Domino.ViewModels
{
    public class ChartHtmlModel
    {
        public int ReportTemplateId { get; set; }
        public string ChartId { get; set; }
        public string ImageSrc { get; set; }
    }
}
