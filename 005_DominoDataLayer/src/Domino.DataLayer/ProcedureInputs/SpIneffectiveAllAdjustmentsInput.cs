using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used while all adjustments of a period (and tree) become ineffective
    /// </summary>
    public class SpIneffectiveAllAdjustmentsInput : SpPeriodIdTreeIdInput
    {
    }
}
