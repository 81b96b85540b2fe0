/*
 * Request to apply rules that builds on IdNameCollectionContainerModel<int>. It is scoped by tree,
 * balance sheet, period, and company id and type, and carries the creator fields required by
 * ICreatedByInfo.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class RuleApplyModel : IdNameCollectionContainerModel<int>, ICreatedByInfo
    {
		public int TreeId { get; set; }

		public int BalanceSheetId { get; set; }

		public int PeriodId { get; set; }

		public int CompanyId { get; set; }

		public CompanyType CompanyType { get; set; }

        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
    }
}
