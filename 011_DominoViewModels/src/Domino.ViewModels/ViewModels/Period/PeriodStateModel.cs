/*
 * Request to set a period's StateType. It holds creator ids as plain fields without the
 * ICreatedByInfo contract.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class PeriodStateModel
    {
        public StateType StateType { get; set; }
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }
        public int PeriodId { get; set; }
    }
}
