/*
 * Carries the current working context: company id and type, period id and title, reference period,
 * and user id.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface ICurrentData
    {
        int CompanyId { get; set; }
        CompanyType CompanyType { get; set; }
        int PeriodId { get; set; }
        string PeriodTitle { get; set; }
        int ReferencePeriod { get; set; }
        string UserId { get; set; }
    }
}
