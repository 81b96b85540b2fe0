/*
 * Base input for period copy procedures, holding source and destination period ids.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.DataLayer.Contracts;

    public class SpPeriodCopyInput : IProcedureInputConvertible
    {
        public int SourcePeriodId { get; set; }

        public int DestinationPeriodId { get; set; }
    }
}
