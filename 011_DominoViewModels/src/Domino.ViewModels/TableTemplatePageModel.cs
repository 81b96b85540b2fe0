/*
 * A page of table templates, along with the last priority value.
 */
namespace Domino.ViewModels
{
    public class TableTemplatePageModel : PageModel<TableTemplateViewModel>
    {
        public int LastPriority { get; set; }
    }
}
