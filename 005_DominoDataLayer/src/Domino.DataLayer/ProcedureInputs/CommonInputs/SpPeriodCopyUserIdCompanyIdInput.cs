/*
 * Period copy input with a user id, extended with a company id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodCopyUserIdCompanyIdInput : SpPeriodCopyUserIdInput
    {
        public int CompanyId { get; set; }
    }
}
