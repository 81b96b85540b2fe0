/*
 * Filter for previewing a rule, holding a MappingRuleId and Rule text scoped by tree, balance
 * sheet and period. It also has a ForExcel flag and the Type that IRuleExcelMode requires.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class RulePreviewModel : FilterModel, IRuleExcelMode, INameListHolder
	{
		public RulePreviewModel()
		{
			// NameList, required by INameListHolder, starts empty so callers can add names
			// directly.
			NameList = new List<string>();
		}
		public int MappingRuleId { get; set; }
		public string Rule { get; set; }
		public int TreeId { get; set; }

		public int BalanceSheetId { get; set; }

		public int PeriodId { get; set; }
		public bool ForExcel { get; set; }
		public RuleExcelType Type { get; set; }

		public List<string> NameList { get; set; }
	}
}
