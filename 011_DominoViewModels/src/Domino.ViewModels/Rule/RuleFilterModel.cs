/*
 * Filter for rules by balance sheet, tree and period. The NameList required by INameListHolder
 * starts empty, so names can be added without a null check.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class RuleFilterModel : FilterModel, INameListHolder
    {
        public RuleFilterModel()
        {
            NameList = new List<string>();
        }
        public int BalanceSheetId { get; set; }
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public List<string> NameList { get; set; }

    }
}
