/*
 * Names a table to export by id, code and period.
 */
namespace Domino.ViewModels
{
	public class DynamicTableExportModel
	{
		public string Id { get; set; }
		public int Code { get; set; }
		public int PeriodId { get; set; }
	}
}
