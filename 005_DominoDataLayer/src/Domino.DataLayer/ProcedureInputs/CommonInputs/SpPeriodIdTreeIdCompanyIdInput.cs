/*
 * Period and tree input extended with a company id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodIdTreeIdCompanyIdInput : SpPeriodIdTreeIdInput
    {
        public int CompanyId { get; set; }
    }
}
