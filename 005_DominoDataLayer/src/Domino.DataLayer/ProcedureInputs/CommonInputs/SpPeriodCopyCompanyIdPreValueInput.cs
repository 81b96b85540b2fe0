/*
 * Period copy input adding a company id and flags for removing pre values and pre formulas.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodCopyCompanyIdPreValueInput : SpPeriodCopyInput
    {
        public int CompanyId { get; set; }

        public bool RemovePreValues { get; set; }

        public bool RemovePreFormulas { get; set; }
    }
}
