/*
 * A group of balance rows filtered by a rule, identified by GroupCode and AccountType. It also
 * records the node the group points to, flags for whether that node is built and whether mapping
 * can be set, and a RuleErrorType.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class RuleBalanceDataGroup
	{
		public RuleBalanceDataGroup()
		{
			// BalanceDataList starts empty so rows can be appended while grouping.
			BalanceDataList = new List<RuleFilteredBalanceData>();
		}
		public string GroupCode { get; set; }
		public AccountType AccountType { get; set; }
		public List<RuleFilteredBalanceData> BalanceDataList { get; set; }
		/// <summary>
		/// Destination Node Id Or Mapped Node Id
		/// </summary>
		public int NodeId { get; set; }
		public bool BuiltNode { get; set; }
		public bool CanSetMapping { get; set; }
		public RuleErrorType RuleErrorType { get; set; }
	}
}
