/*
 * Delete request built on IdCollectionContainerModel<int>, scoped by tree, period and balance
 * sheet, with the Name required by INameHolder.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public  class RuleDeleteModel:IdCollectionContainerModel<int>, INameHolder
    {
        public int TreeId { get; set; }
        public int PeriodId { get; set; }
        public int BalanceSheetId { get; set; }
        public string Name { get; set; }

    }
}
