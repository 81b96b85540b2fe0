/*
 * Base procedure input pairing a period id with a CompanyType value.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using Domino.CommonResource.Enums;
    using Domino.DataLayer.Contracts;

    public class SpPeriodIdCompanyTypeInput : IProcedureInputConvertible
    {
        public int PeriodId { get; set; }

        public CompanyType CompanyType { get; set; }
    }
}
