/*
 * State-type change request for adjustments with integer ids. ConfirmationState is nullable so it
 * can be left unset. It adds the user, company, period and reference-period context.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentChangeStateTypeModel : BaseChangeStateTypeModel<int>
    {
        public ConfirmationState? ConfirmationState { get; set; }
        public CompanyType CompanyType { get; set; }
        public string UserId { get; set; }
        public bool ConsiderConfirmation { get; set; }
        public int CompanyId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
    }
}
