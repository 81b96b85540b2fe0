/*
 * Id and name collection plus an archive flag and period context.
 */
namespace Domino.ViewModels
{
	public class DynamicTableArchiveModel : IdNameCollectionContainerModel<string>
	{
		public bool Archive { get; set; }
		public int PeriodId { get; set; }
		public int ReferencePeriodId { get; set; }

	}
}
