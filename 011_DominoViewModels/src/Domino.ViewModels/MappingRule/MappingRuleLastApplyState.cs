/*
 * Pairs a balance sheet id with its ApplyState value.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class MappingRuleLastApplyState
	{
		public int BalanceSheetId { get; set; }

		public ApplyState ApplyState { get; set; }
	}
}
