/*
 * Procedure input carrying only a company id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.DataLayer.Contracts;

    public class SpCompanyIdInput : IProcedureInputConvertible
    {
        public int CompanyId { get; set; }
    }
}
