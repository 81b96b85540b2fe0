/*
 * Period copy input extended with a string user id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodCopyUserIdInput : SpPeriodCopyInput
    {
        public string UserId { get; set; }
    }
}
