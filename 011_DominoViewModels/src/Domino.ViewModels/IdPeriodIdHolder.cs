/*
 * Pair of an id and a period id.
 */
namespace Domino.ViewModels
{
    public class IdPeriodIdHolder
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
    }
}
