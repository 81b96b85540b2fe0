/*
 * Period and tree input extended with a balance sheet id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodIdTreeIdBalanceSheetIdInput : SpPeriodIdTreeIdInput
    {
        public int BalanceSheetId { get; set; }
    }
}
