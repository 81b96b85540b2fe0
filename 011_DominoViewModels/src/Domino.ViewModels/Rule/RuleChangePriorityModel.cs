/*
 * Priority change request based on ChangePriorityInPeriodModel<int>, narrowed to one tree and
 * balance sheet.
 */
namespace Domino.ViewModels
{
	public class MappingRuleChangePriorityModel : ChangePriorityInPeriodModel<int>
	{
		public int TreeId { get; set; }
		public int BalanceSheetId { get; set; }
    }
}
