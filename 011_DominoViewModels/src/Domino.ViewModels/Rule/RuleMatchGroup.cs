/*
 * One rule's matches: its id, priority and destination node, with a DataGroups list that starts
 * empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class RuleMatchGroup
	{
		public RuleMatchGroup()
		{
			DataGroups = new List<RuleBalanceDataGroup>();
		}
		public int Id { get; set; }
		public int Priority { get; set; }
		public int DestinationNodeId { get; set; }
		public List<RuleBalanceDataGroup> DataGroups { get; set; }
	}
}
