/*
 * Carries a report title with its data as a single string.
 */
namespace Domino.ViewModels
{
    public class ReportTransferModel
    {
        public string Title { get; set; }
        public string Data { get; set; }
    }
}
