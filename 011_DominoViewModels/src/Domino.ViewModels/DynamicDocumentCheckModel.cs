/*
 * Carries a document's Id, title, priority, code and period.
 */
namespace Domino.ViewModels
{
	public class DynamicDocumentCheckModel
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public int Priority { get; set; }
		public int Code { get; set; }
		public int PeriodId { get; set; }

	}
}
