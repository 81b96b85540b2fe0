/*
 * Period and company input extended with a CompanyType value.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.CommonResource.Enums;
    using Domino.DataLayer.Contracts;

    public class SpPeriodIdCompanyIdTypeInput : SpPeriodIdCompanyIdInput
    {
        public CompanyType CompanyType { get; set; }
    }
}
