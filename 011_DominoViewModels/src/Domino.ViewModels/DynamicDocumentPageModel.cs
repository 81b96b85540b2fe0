/*
 * A page of dynamic documents plus the LastPriority value.
 */
namespace Domino.ViewModels
{
	public class DynamicDocumentPageModel : PageModel<DynamicDocumentViewModel>
	{
		public int LastPriority { get; set; }
	}
}
