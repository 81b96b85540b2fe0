/*
 * Period and company input extended with a tree id and CompanyType, not derived from the
 * period-and-tree base.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.CommonResource.Enums;

    public class SpPeriodIdTreeIdCompanyIdTypeInput : SpPeriodIdCompanyIdInput
    {
        public int TreeId { get; set; }

        public CompanyType CompanyType { get; set; }
    }
}
