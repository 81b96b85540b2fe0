/*
 * Procedure input pairing a company id with a period id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.DataLayer.Contracts;

    public class SpPeriodIdCompanyIdInput : IProcedureInputConvertible
    {
        public int CompanyId { get; set; }

        public int PeriodId { get; set; }
    }
}
