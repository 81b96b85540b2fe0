/*
 * Base procedure input carrying a period id and a tree id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.DataLayer.Contracts;

    public class SpPeriodIdTreeIdInput : IProcedureInputConvertible
    {
        public int PeriodId { get; set; }

        public int TreeId { get; set; }
    }
}
