/*
 * Period, tree and company input extended with a string user id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodIdTreeIdCompanyIdUserIdInput : SpPeriodIdTreeIdCompanyIdInput
    {
        public string UserId { get; set; }
    }
}
