/*
 * Base procedure input carrying only a period id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.DataLayer.Contracts;

    public class SpPeriodIdInput : IProcedureInputConvertible
    {
        public int PeriodId { get; set; }
    }
}
