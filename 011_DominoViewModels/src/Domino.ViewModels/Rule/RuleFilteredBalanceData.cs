/*
 * One balance row with an id, code, title, and decimal creditor and debtor amounts.
 */
namespace Domino.ViewModels
{
	public class RuleFilteredBalanceData
	{
		public int Id { get; set; }
		public string Code { get; set; }
		public string Title { get; set; }
		public decimal Creditor { get; set; }
		public decimal Debtor { get; set; }
	}
}
