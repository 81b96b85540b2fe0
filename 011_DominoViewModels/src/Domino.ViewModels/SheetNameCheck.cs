/*
 * Name check that also carries a period id.
 */
namespace Domino.ViewModels
{
    public class SheetNameCheck : NameCheckModel
    {
        public int PeriodId { get; set; }
    }
}
