/*
 * Filter for searching a mapping tree by tree, sheet, period, company, side and search key. The
 * constructor starts NameList empty.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingTreeFilterModel : INameListHolder
    {
        public MappingTreeFilterModel()
        {
            NameList = new List<string>();
        }

        public int TreeId { get; set; }
        public int SheetId { get; set; }
        public string SearchKey { get; set; }
        public MappingTreeFilterType FilterType { get; set; }
        public MappingSide MappingSide { get; set; }
        public bool ShowMapped { get; set; }
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        /// <summary>
        /// Derived from SheetId: 0 gives ChartOfAccount, and any other value, such as 5, gives
        /// Sheet. It has no setter, so change SheetId to change it.
        /// </summary>
        public MappingType MappingType
        {
            get
            {
                return SheetId == 0 ? MappingType.ChartOfAccount : MappingType.Sheet;
            }
        }
        public int UsingPeriod { get; set; }
        public CompanyType CompanyType { get; set; }
        public string UserId { get; set; }

        public bool ShouldCheckNodeMappings { get; set; }
        public List<string> NameList { get; set; }
    }
}
