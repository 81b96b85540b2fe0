/*
 * Period and tree input extended with a CompanyType value.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.CommonResource.Enums;

    public class SpPeriodIdTreeIdCompanyTypeInput : SpPeriodIdTreeIdInput
    {
        public CompanyType CompanyType { get; set; }
    }
}
