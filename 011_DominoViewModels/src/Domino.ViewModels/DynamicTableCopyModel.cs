/*
 * Identifies a table to copy by id and name, with a copy type and periods.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class DynamicTableCopyModel : IdNameHolderModel<string>
	{
		public DynamicTableCopyType CopyType { get; set; }
		public int PeriodId { get; set; }
		public int ReferencePeriodId { get; set; }

	}
}
