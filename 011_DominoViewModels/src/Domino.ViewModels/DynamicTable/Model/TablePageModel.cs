/*
 * A page of table view models plus the LastPriority value that comes with the page.
 */
namespace Domino.ViewModels
{
    public class TablePageModel : PageModel<TableViewModel>
    {
        public int LastPriority { get; set; }
    }
}
