/*
 * Period and company input extended with a string user id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodIdCompanyIdUserIdInput : SpPeriodIdCompanyIdInput
    {
        public string UserId { get; set; }
    }
}
