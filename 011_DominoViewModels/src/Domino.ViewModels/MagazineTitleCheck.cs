/*
 * Id, title and period used together for a magazine title check.
 */
namespace Domino.ViewModels
{
    public class MagazineTitleCheck
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int PeriodId { get; set; }
    }
}
