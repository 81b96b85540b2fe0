/*
 * Request identifying a mapping rule, tree, balance sheet and period together with a
 * RuleExcelType; NameList starts empty and carries names for the Excel response.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class RuleResultModel : Contracts.IRuleExcelMode, INameListHolder
    {
        public RuleResultModel()
        {
            NameList = new List<string>();
        }

        public int MappingRuleId { get; set; }

        public int TreeId { get; set; }

        public int BalanceSheetId { get; set; }

        public RuleExcelType Type { get; set; }

        public int PeriodId { get; set; }

        #region ExcelResponse
        public List<string> NameList { get; set; }
        #endregion
    }
}
