/*
 * State change request for a table, scoped by table id and periods.
 */
namespace Domino.ViewModels
{
	public class DynamicTableChangeStateModel : BaseChangeStateTypeModel<string>
	{
		public string TableId { get; set; }
		public int PeriodId { get; set; }
		public int ReferencePeriodId { get; set; }
	}
}
