/*
 * Names a source tag and the period its value comes from.
 */
namespace Domino.ViewModels
{
    public class ReportLink
    {
        public string SourceTag { get; set; }
        public int SourcePeriod { get; set; }
    }
}
