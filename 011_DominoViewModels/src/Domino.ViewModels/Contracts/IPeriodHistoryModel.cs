/*
 * Extends ICreatedByInfo with an integer PeriodId.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels.Contracts
{
    public interface IPeriodHistoryModel : ICreatedByInfo
    {
        int PeriodId { get; set; }
    }
}
